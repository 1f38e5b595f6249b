using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager
{
    // Reads a port number out of a service's config file (my.ini, redis.conf, memcached.conf, *.conf).
    public static class IniParser
    {
        // GetPort(iniFilePath, key): the value of `key` in the file.
        // GetPort(null, relativeConfigPath): the `port` value of the config file at <root>/etc/<relativeConfigPath>.
        // Lines may be `key = value`, `key=value`, `key value` or `-p value`; comments (#, ;) are skipped.
        // In a file with sections, [mysqld]/[mariadb]/[server] win over the others.
        public static int? GetPort(string? iniFilePath, string keyOrRelativePath)
        {
            string filePath;
            string key;
            if (iniFilePath == null)
            {
                filePath = Path.Combine(EtcRoot, keyOrRelativePath);
                key = "port";
            }
            else
            {
                filePath = iniFilePath;
                key = keyOrRelativePath;
            }

            try
            {
                if (!File.Exists(filePath))
                {
                    return null;
                }

                var linePattern = new Regex(@"^\s*(?:--?)?" + Regex.Escape(key) + @"\s*(?:=|:|\s)\s*""?(\d{1,5})""?\s*(?:[#;].*)?$",
                    RegexOptions.IgnoreCase);
                var shortPortPattern = key.Equals("port", StringComparison.OrdinalIgnoreCase)
                    ? new Regex(@"^\s*-p\s+(\d{1,5})\b")
                    : null;

                int? firstMatch = null;
                int? serverSectionMatch = null;
                string section = string.Empty;
                foreach (var rawLine in File.ReadLines(filePath))
                {
                    var line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith('#') || line.StartsWith(';'))
                    {
                        continue;
                    }

                    if (line.StartsWith('[') && line.EndsWith(']'))
                    {
                        section = line[1..^1].Trim().ToLowerInvariant();
                        continue;
                    }

                    var match = linePattern.Match(line);
                    if (!match.Success && shortPortPattern != null)
                    {
                        match = shortPortPattern.Match(line);
                    }
                    if (!match.Success || !int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var port) ||
                        port <= 0 || port > 65535)
                    {
                        continue;
                    }

                    firstMatch ??= port;
                    if (serverSectionMatch == null && section is "mysqld" or "mariadb" or "server" or "mariadbd")
                    {
                        serverSectionMatch = port;
                    }
                }

                return serverSectionMatch ?? firstMatch;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[IniParser] Failed to read '{key}' from {filePath}: {ex.Message}");
                return null;
            }
        }

        // Same root as ServiceConfigData.VelraNoEtcPath: <AppSettings.basePath>/etc, where ConfHelper writes.
        private static string EtcRoot
        {
            get
            {
                return Path.Combine(VelraNo.Services.AppSettings.basePath, VelraNo.Constants.DIR_CONF);
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager
{
    // Command lines of ServiceConfigData's entries that depend on the current settings or config files.
    public partial class ServiceConfigData
    {
        // mysqladmin arguments that shut the server down (root on the loopback, default port).
        private string GetMySQLStopArguments()
        {
            return "--user=root --host=127.0.0.1 shutdown";
        }

        // redis-cli arguments that shut the server down, with the port and password of redis.conf.
        private string GetRedisStopArguments()
        {
            var confPath = Path.Combine(VelraNoEtcPath, "redis", "redis.conf");
            var port = IniParser.GetPort(confPath, "port") ?? 6379;
            var arguments = new StringBuilder($"-h 127.0.0.1 -p {port}");

            try
            {
                if (File.Exists(confPath))
                {
                    var line = File.ReadLines(confPath)
                        .Select(l => l.Trim())
                        .FirstOrDefault(l => l.StartsWith("requirepass ", StringComparison.OrdinalIgnoreCase));
                    if (line != null)
                    {
                        var password = line.Substring("requirepass ".Length).Trim().Trim('"');
                        if (password.Length > 0)
                        {
                            arguments.Append($" -a \"{password}\" --no-auth-warning");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[ServiceConfigData] Cannot read requirepass from {confPath}: {ex.Message}");
            }

            arguments.Append(" shutdown");
            return arguments.ToString();
        }

        // memcached command line from the saved Memcached settings (MemcachedConfigModel), else its defaults.
        internal static string GetMemcachedArguments()
        {
            var model = new MemcachedConfigModel();
            try
            {
                var json = DatabaseHelper.GetSettingByKeyName(VelraNo.Constants.MEMCACHED_SETTING_INDEXER);
                if (!string.IsNullOrEmpty(json))
                {
                    model = JsonSerializer.Deserialize<MemcachedConfigModel>(json) ?? model;
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[ServiceConfigData] Memcached settings not readable, using defaults: {ex.Message}");
            }

            var arguments = $"-m {model.Memory} -p {model.Port} -l {model.Listen} -t {model.Threads} -c {model.Connections}";

            // memcached refuses to run as root without naming the user to switch to.
            if (!OperatingSystem.IsWindows() && ProcessPrivilegeHelper.IsElevated)
            {
                arguments += " -u " + (File.ReadLines("/etc/passwd").Any(l => l.StartsWith("memcache:", StringComparison.Ordinal)) ? "memcache" : "nobody");
            }

            return arguments;
        }
    }
}

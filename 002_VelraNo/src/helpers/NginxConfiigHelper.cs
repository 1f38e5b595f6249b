/*
 * Edits listen ports in one nginx config file and keeps copies of that file in a backup folder.
 * The constructor loads the whole file into memory, and UpdateHttpPort and UpdateHttpsPort rewrite
 * only that in-memory text, so their changes reach disk only when SaveConfig is called.
 * ConfigFileBackup and Rollback copy files on disk directly and do not read or change the
 * in-memory text.
 */
using System.Text;
using System.Text.RegularExpressions;
using VelraNo.Utils;

namespace VelraNo.Helpers;

public class NginxConfiigHelper
{
    private readonly string _backupDir;
    private string _configContent = string.Empty;
    private readonly string _configPath = string.Empty;

    public NginxConfiigHelper(string configPath, string backupDir = @"..\etc\nginx\vhosts\nginx_backups")
    {
        _configContent = File.ReadAllText(configPath);
        _configPath = configPath;
        _backupDir = backupDir;

        if (!Directory.Exists(_backupDir))
        {
            Directory.CreateDirectory(_backupDir);
        }
    }

    public bool UpdateHttpPort(string newPort)
    {
        try
        {
            // 匹配 HTTP 端口 listen [addr1:][port1][dport1];
            string pattern = @"(listen\s+(?:.*:)?)([0-9]+|\$[\w]+)(\s*;)";

            _configContent = Regex.Replace(_configContent, pattern, match =>
            {
                    return match.Groups[1].Value +
                           (match.Groups[2].Value == "80" ? newPort : match.Groups[2].Value) +
                           match.Groups[3].Value;
            }, RegexOptions.IgnoreCase);

            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Http: {ex.Message}");
            return false;
        }
    }

    public bool UpdateHttpsPort(string newPort)
    {
        try
        {
            // 匹配 HTTPS 端口 listen [addr1:][port1][dport1]
            string pattern = @"(listen\s+(?:.*:)?)([0-9]+|\$[\w]+)(\s+ssl\s*;)";

            // Only listen lines ending in ssl and carrying port 443 change; for example, with
            // newPort 8443, "listen [::]:443 ssl;" keeps "listen [::]:" as its prefix and becomes
            // "listen [::]:8443 ssl;".
            _configContent = Regex.Replace(_configContent, pattern, match =>
            {
                return match.Groups[1].Value +
                       (match.Groups[2].Value == "443" ? newPort : match.Groups[2].Value) +
                       match.Groups[3].Value;
            }, RegexOptions.IgnoreCase);

            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Https: {ex.Message}");
            return false;
        }
    }

    public void SaveConfig()
    {
        try
        {
            File.WriteAllText(_configPath, _configContent, Encoding.UTF8);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Save Nginx Config File: {ex.Message}");
        }
    }

    public void ConfigFileBackup(string configName)
    {
        // There is one backup per config name, so a later backup under the same name overwrites
        // the earlier one, and copy errors are not caught here.
        var backupPath = Path.Combine(_backupDir, configName + "_.bak");

        File.Copy(_configPath, backupPath, true);
    }

    public bool Rollback(string backupFileName)
    {
        try
        {
            var backupPath = Path.Combine(_backupDir, backupFileName);

            if (!File.Exists(backupPath))
            {
                return false;
            }

            File.Copy(backupPath, _configPath, true);

            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Rollback: {ex.Message}");
            return false;
        }
    }

    public IEnumerable<string> GetBackups()
    {
        // The *_*.bak filter matches the names ConfigFileBackup produces, and the results are
        // sorted by file name in descending order.
        return Directory.GetFiles(_backupDir, "*_*.bak")
            .Select(Path.GetFileName)
            .OrderDescending();
    }
}

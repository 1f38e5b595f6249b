using System;
using System.Collections.Generic;
using VelraNo.Helpers;

namespace VelraNo.Utils
{
    // Values that the package command scripts need ("Transport:MySQL:Port", "PHPCurrentVersion", …): the
    // setting of that name when one is stored, else the service's stock value.
    public static class SettingFile
    {
        private static readonly Dictionary<string, Func<string>> Defaults = new()
        {
            ["Transport:HTTP:Port"] = () => "80",
            ["Transport:MySQL:Port"] = () => "3306",
            ["Transport:MariaDB:Port"] = () => "3306",
            ["Transport:PostgreSQL:Port"] = () => "5432",
            ["Transport:Redis:Port"] = () => "6379",
            ["Transport:Redis:Password"] = () => string.Empty,
            ["Transport:Memcached:Port"] = () => "11211",
            ["PHPCurrentVersion"] = () => DatabaseHelper.GetSettingValueByName(GlobalConfig.DefaultPHPVersion) ?? string.Empty,
            ["phpInstallPath"] = () => PathConvertor.GetFullPath(VelraNo.Services.AppSettings.PackagesPath, "php"),
        };

        public static string Get(string key)
        {
            try
            {
                var stored = DatabaseHelper.GetSettingByKeyName(key);
                if (!string.IsNullOrEmpty(stored))
                {
                    return stored;
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[SettingFile] Cannot read setting '{key}': {ex.Message}");
            }

            return Defaults.TryGetValue(key, out var value) ? value() : string.Empty;
        }
    }
}

/*
 * Reads the current user's Internet Settings proxy values from the registry into a record. On
 * non-Windows systems, when the key is missing, or on any error, it returns a disabled, empty
 * record, so this implementation never returns null.
 */
using System;
using Microsoft.Win32;

namespace VelraNo.Services.Diagnostics
{
    public sealed record SystemProxySettings(int ProxyEnable, string ProxyServer, string ProxyOverride);

    public sealed class SystemProxyReader : ISystemProxyReader
    {
        private const string Key = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        public SystemProxySettings? Read() {
            if (!OperatingSystem.IsWindows()) {
                return new SystemProxySettings(0, "", "");
            }
            try {
                using var k = Registry.CurrentUser.OpenSubKey(Key);
                if (k is null) return new SystemProxySettings(0, "", "");
                // Missing values default to 0 or an empty string. A value of an unexpected type
                // makes the cast throw, and the catch turns that into the empty record.
                var enable = (int)(k.GetValue("ProxyEnable") ?? 0);
                var server = (string?)(k.GetValue("ProxyServer") ?? "") ?? "";
                var over   = (string?)(k.GetValue("ProxyOverride") ?? "") ?? "";
                return new SystemProxySettings(enable, server, over);
            }
            catch (Exception) { return new SystemProxySettings(0, "", ""); }
        }
    }
}

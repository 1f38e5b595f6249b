using System.IO;
using VelraNo.Services;

namespace VelraNo.Utils.Constants
{
    // Paths of the web-server binaries and configs used by the Nginx/Caddy settings pages; PathConvertor.GetFullPath
    // keeps an absolute path as it is. The installed package's binary, else (Unix) the system's.
    public static class VelraNoPath
    {
        public static string srvNginxBinaryPath => Binary(Path.Combine(AppSettings.basePath, "package", "nginx", "nginx"), "/usr/sbin/nginx");
        public static string srvCaddyBinaryProxyPath => Binary(Path.Combine(AppSettings.basePath, "package", "caddy", "caddy"), "/usr/bin/caddy");
        // appended to AppSettings.basePath
        public const string srvNginxConfWorkerFile = "/etc/nginx/nginx.conf";

        private static string Binary(string package, string system)
        {
            var exe = OperatingSystem.IsWindows() ? package + ".exe" : package;
            return File.Exists(exe) || OperatingSystem.IsWindows() || !File.Exists(system) ? exe : system;
        }
    }
}

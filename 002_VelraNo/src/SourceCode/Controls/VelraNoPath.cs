using System;
using System.Linq;
using VelraNo.ServiceProcessManager;

namespace VelraNo.Utils.Constants
{
    // Paths of the web-server binaries and configs used by the Nginx/Caddy settings pages; PathConvertor.GetFullPath
    // keeps an absolute path as it is. The binaries are the ones ServiceManager starts (the installed package's,
    // else on Unix the system's).
    public static class VelraNoPath
    {
        public static string srvNginxBinaryPath => Binary(VelraNo.Constants.NGINX);
        public static string srvCaddyBinaryProxyPath => Binary(VelraNo.Constants.CADDY);
        // appended to AppSettings.basePath
        public const string srvNginxConfWorkerFile = "/etc/nginx/nginx.conf";

        // of two entries differing only in case the later (platform) one wins, as in ServiceManager
        internal static string Binary(string name) =>
            new ServiceConfigData().ServiceConfigs.Last(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)).ExecutablePath;
    }
}

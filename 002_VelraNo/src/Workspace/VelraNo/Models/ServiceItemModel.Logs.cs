using System.IO;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.Models
{
    public partial class ServiceItemModel
    {
        // A service's log file when no special case names one: nginx writes runtime/nginx_error.log (its main
        // config), the other services <logs>/<service>/<version>/error.log.
        public static string GetDefaultLogPath(string service, string version) =>
            service.Equals("nginx", StringComparison.OrdinalIgnoreCase)
                ? PathConvertor.CreateAndGetFullFilePathForConfig("runtime", "nginx_error.log")
                : Path.Combine(CommonFolderManager.GetInstalledLogFolderPath(), service.ToLowerInvariant(), version, "error.log");
    }
}

using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.PackageManager;

namespace VelraNo.ViewModels
{
    // The default ("current") version of each runtime, as the package installer keeps it.
    // The Settings page itself (SettingViewModel.cs) comes into the build with its own issue.
    public partial class SettingViewModel
    {
        /// <summary>The stored default version when no version of a service is the default.</summary>
        public const string DefaultMajorVersionValue = "";

        /// <summary>Setting name that holds the default version of a service, e.g. default_php_version.</summary>
        public static string GetDefaultVersionNameByServiceName(string serviceName) =>
            $"default_{serviceName.ToLowerInvariant()}_version";

        /// <summary>Makes <paramref name="majorVersion"/> the default version: stores it and points the current link at it.</summary>
        public static async Task UpdateDefaultVersionForService(string serviceName, string majorVersion)
        {
            DatabaseHelper.UpsertSettingByKeyName(GetDefaultVersionNameByServiceName(serviceName), majorVersion);
            await new PackageInstaller(serviceName, majorVersion).CreatePackageCurrentSymbolicLink(true);
        }
    }
}

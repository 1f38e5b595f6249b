using VelraNo.Helpers.Wizard;
using VelraNo.PackageManager;
using VelraNo.Services;

namespace VelraNo.Helpers
{
    /// <summary>Installed packages, as the services table records them.</summary>
    public static class PackageHelper
    {
        /// <summary>One entry per installed service version, with the folder its package was extracted to.</summary>
        public static List<PackageInfo> ScanInstalledPackages()
        {
            return DatabaseHelper.GetAllServices()
                .Where(s => s.IsInstalled)
                .Select(s => new PackageInfo
                {
                    Name = s.ServiceName,
                    Version = s.Version,
                    MajorVersion = s.MajorVersion,
                    DisplayName = s.DisplayName,
                    InstallPath = Path.Combine(AppSettings.basePath, PackageInstaller.GetExtractPath(s.ServiceName, s.MajorVersion)[1]),
                })
                .ToList();
        }
    }
}

/*
 * Uninstalls an installed package, matched by name without regard to case and optionally by major
 * version. It refuses with Running when the package is a service that is currently running. The
 * outcome is described by PackageUninstallResult: NotFound and Running are shared instances, while
 * Ok and Fail build new ones. Removed is true only for Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.PackageManager;
using VelraNo.ServiceProcessManager;

namespace VelraNo.Services
{
    public sealed class PackageUninstallResult
    {
        public PackageUninstallStatus Status { get; init; }
        public bool Removed { get; init; }
        public string Detail { get; init; }

        public static readonly PackageUninstallResult NotFound =
            new() { Status = PackageUninstallStatus.NotFound };

        public static readonly PackageUninstallResult Running =
            new() { Status = PackageUninstallStatus.Running };

        public static PackageUninstallResult Ok() =>
            new() { Status = PackageUninstallStatus.Ok, Removed = true };

        public static PackageUninstallResult Fail(string detail) =>
            new() { Status = PackageUninstallStatus.Failed, Detail = detail };
    }

    public static class PackageUninstallService
    {
        public static async Task<PackageUninstallResult> UninstallAsync(string name, string? majorVersion = null)
        {
            // A null service list is treated as empty, so it ends in NotFound.
            var installed = (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
                .Where(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase) && s.IsInstalled
                            && (majorVersion == null || s.MajorVersion == majorVersion))
                .ToList();

            if (installed.Count == 0)
            {
                return PackageUninstallResult.NotFound;
            }

            // With no major version given and several versions installed, only the first in list
            // order is removed.
            ServiceItemModel target = installed[0];

            // Only entries flagged as services are checked, and the status lookup uses DisplayName
            // rather than ServiceName.
            if (target.IsService &&
                ServiceManager.GetServiceStatus(target.DisplayName) == ServiceStatus.Running)
            {
                return PackageUninstallResult.Running;
            }

            try
            {
                var installer = new PackageInstaller(target.ServiceName, target.MajorVersion, null);
                // The installer is built from the entry's own name and version, not from the
                // caller's arguments, so it gets the stored casing.
                await installer.UnInstallPackage();
                return PackageUninstallResult.Ok();
            }
            catch (Exception ex)
            {
                // Exceptions from the uninstall become a Failed result carrying the exception
                // message.
                return PackageUninstallResult.Fail(ex.Message);
            }
        }
    }
}

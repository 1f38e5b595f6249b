using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.PackageManager;
using VelraNo.Services;

namespace VelraNo.Utils
{
    // Removes command shims (in AppSettings.BatchPath) that no installed service owns any more.
    public static class PathCleaner
    {
        private static readonly string[] ShimExtensions = { ".bat", ".cmd", ".ps1", ".sh" };

        // Set while a package is being installed; the cleanup waits for the install to finish.
        public static bool IsInstallationInProgress { get; set; }

        public static Task CleanupOrphanedShims()
        {
            return Task.Run(() =>
            {
                if (IsInstallationInProgress)
                {
                    DebugLog.Log("[PathCleaner] Installation in progress, shim cleanup skipped");
                    return;
                }

                try
                {
                    var shimsPath = PathConvertor.GetFullPath(AppSettings.BatchPath);
                    if (!Directory.Exists(shimsPath))
                    {
                        return;
                    }

                    var owned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var service in DatabaseHelper.GetAllServices().Where(s => s.IsInstalled))
                    {
                        foreach (var cmd in new ServiceCMDInfo(service.ServiceName, service.MajorVersion).CMDFileInfoList)
                        {
                            owned.Add(Path.GetFileName(cmd.FileName));
                        }
                    }

                    foreach (var file in Directory.EnumerateFiles(shimsPath))
                    {
                        var name = Path.GetFileName(file);
                        if (!ShimExtensions.Contains(Path.GetExtension(name), StringComparer.OrdinalIgnoreCase) || owned.Contains(name))
                        {
                            continue;
                        }

                        try
                        {
                            File.Delete(file);
                            DebugLog.Log($"[PathCleaner] Removed orphaned shim {file}");
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Log($"[PathCleaner] Failed to remove {file}: {ex.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[PathCleaner] Shim cleanup failed: {ex.Message}");
                }
            });
        }
    }
}

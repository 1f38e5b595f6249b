/*
 * Manages shim files for a service: a .cmd file and a matching .exe in the shims directory, which
 * is resolved from Constants.SHIMS_PATH through PathConvertor. Each per-service operation builds a
 * ServiceCMDInfo from the service name and major version and walks its CMDFileInfoList. Creation
 * hands each entry to PackageInstaller.ProcessSingleCMDFileAsync, while removal, listing and
 * validation check the file names directly. Regeneration runs removal and then creation, and full
 * regeneration does this concurrently for every installed service returned by DatabaseHelper.
 * Errors are logged through DebugLog and turned into 0, false or the list built so far instead of
 * being thrown.
 */
using VelraNo.Models;
using VelraNo.PackageManager;
using VelraNo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNo.Helpers
{
    /// <summary>
    /// Manager specifically handling service shim generation and regeneration.
    /// Contains methods for creating, removing, validating, and regenerating service shims.
    /// </summary>
    public static class ShimManager
    {
        /// <summary>
        /// Create shims for a specified service.
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <param name="majorVersion">Service major version</param>
        /// <returns>Number of processed CMD files</returns>
        public static async Task<int> CreateShimForService(string serviceName, string majorVersion = "")
        {
            // Awaiting Task.WhenAll rethrows the first faulted task's exception, so one failing
            // file makes this return 0 even if other files were processed.
            try
            {
                // Get service's CMD file information
                var serviceCMDInfo = new ServiceCMDInfo(serviceName, majorVersion);
                var successCount = 0;

                DebugLog.Log($"Start generating shims for service {serviceName}...");

                // Process all CMD files in parallel
                var tasks = new List<Task>();
                foreach (var cmdInfo in serviceCMDInfo.CMDFileInfoList)
                {
                    // All calls are issued before any is awaited, so the per-file work can overlap
                    // on the same shims directory.
                    tasks.Add(PackageInstaller.ProcessSingleCMDFileAsync(cmdInfo));
                }

                await Task.WhenAll(tasks);
                // The result is the number of list entries, not a count of checked successes, and
                // it is reached only when no task faulted; three entries that all complete give 3.
                successCount = serviceCMDInfo.CMDFileInfoList.Count;

                DebugLog.Log($"Shim generation completed for service {serviceName}, processed {successCount} items");
                return successCount;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Failed to create shims for service {serviceName}: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Remove shims for a specified service.
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <param name="majorVersion">Service major version</param>
        /// <returns>Number of successfully removed shims</returns>
        public static int RemoveShimsForService(string serviceName, string majorVersion = "")
        {
            try
            {
                DebugLog.Log($"Start removing shims for service {serviceName}...");

                // Get shims directory
                var shimsPath = PathConvertor.GetFullPath(Constants.SHIMS_PATH);
                // A missing shims directory returns 0 before ServiceCMDInfo is built, so nothing
                // is looked up.
                if (!Directory.Exists(shimsPath))
                {
                    DebugLog.Log($"Shims directory does not exist: {shimsPath}");
                    return 0;
                }

                // Get service's CMD file information
                var serviceCMDInfo = new ServiceCMDInfo(serviceName, majorVersion);
                var removedCount = 0;

                // Each entry can add up to two removals, one .cmd and one .exe, so two entries
                // whose files all exist return 4.
                foreach (var cmdInfo in serviceCMDInfo.CMDFileInfoList)
                {
                    // Remove .cmd file
                    var cmdFilePath = Path.Combine(shimsPath, cmdInfo.FileName);
                    if (File.Exists(cmdFilePath))
                    {
                        // The per-file try keeps one failing delete from stopping the rest; a
                        // failed file is logged and not counted.
                        try
                        {
                            File.Delete(cmdFilePath);
                            DebugLog.Log($"Removed shim: {cmdInfo.FileName}");
                            removedCount++;
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Log($"Failed to remove {cmdInfo.FileName}: {ex.Message}");
                        }
                    }

                    // Remove .exe file
                    var exeFileName = Path.ChangeExtension(cmdInfo.FileName, ".exe");
                    var exeFilePath = Path.Combine(shimsPath, exeFileName);
                    if (File.Exists(exeFilePath))
                    {
                        try
                        {
                            File.Delete(exeFilePath);
                            DebugLog.Log($"Removed shim: {exeFileName}");
                            removedCount++;
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Log($"Failed to remove {exeFileName}: {ex.Message}");
                        }
                    }
                }

                DebugLog.Log($"Shim removal completed for service {serviceName}, removed {removedCount} items");
                return removedCount;
            }
            catch (Exception ex)
            {
                // Reached for errors outside the per-file deletes, such as path resolution or
                // building ServiceCMDInfo; files removed before the error are not reported.
                DebugLog.Log($"Failed to remove {serviceName}: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Get list of shims for a specified service.
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <param name="majorVersion">Service major version</param>
        /// <returns>List of shim file paths</returns>
        public static List<string> ListShimsForService(string serviceName, string majorVersion = "")
        {
            // The list is created before the try, so an exception returns whatever paths were
            // added up to that point.
            var shimsList = new List<string>();

            try
            {
                var shimsPath = PathConvertor.GetFullPath(Constants.SHIMS_PATH);
                if (!Directory.Exists(shimsPath))
                {
                    // A missing directory gives an empty list, never null.
                    return shimsList;
                }

                var serviceCMDInfo = new ServiceCMDInfo(serviceName, majorVersion);
                
                foreach (var cmdInfo in serviceCMDInfo.CMDFileInfoList)
                {
                    // Check .cmd file
                    var cmdFilePath = Path.Combine(shimsPath, cmdInfo.FileName);
                    if (File.Exists(cmdFilePath))
                    {
                        // Full paths are added in CMDFileInfoList order, with each entry's .cmd
                        // path before its .exe path.
                        shimsList.Add(cmdFilePath);
                    }

                    // Check .exe file
                    var exeFileName = Path.ChangeExtension(cmdInfo.FileName, ".exe");
                    var exeFilePath = Path.Combine(shimsPath, exeFileName);
                    if (File.Exists(exeFilePath))
                    {
                        shimsList.Add(exeFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Failed to get shims list for service {serviceName}: {ex.Message}");
            }

            return shimsList;
        }

        /// <summary>
        /// Validate the validity of service shims.
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <param name="majorVersion">Service major version</param>
        /// <returns>Whether shims are valid</returns>
        public static bool ValidateShimsForService(string serviceName, string majorVersion = "")
        {
            try
            {
                var shimsPath = PathConvertor.GetFullPath(Constants.SHIMS_PATH);
                if (!Directory.Exists(shimsPath))
                {
                    DebugLog.Log("Shims directory does not exist");
                    return false;
                }

                var serviceCMDInfo = new ServiceCMDInfo(serviceName, majorVersion);
                // Starting at true means an empty CMDFileInfoList counts as valid as long as the
                // directory exists.
                var isValid = true;

                // Only .cmd files are checked, so a missing .exe does not affect the result, and
                // the loop keeps going after a failure so every problem gets logged.
                foreach (var cmdInfo in serviceCMDInfo.CMDFileInfoList)
                {
                    var cmdFilePath = Path.Combine(shimsPath, cmdInfo.FileName);
                    
                    // Check if file exists
                    if (!File.Exists(cmdFilePath))
                    {
                        DebugLog.Log($"Shim file does not exist: {cmdInfo.FileName}");
                        isValid = false;
                        // Skipping to the next entry avoids reading FileInfo.Length on a missing
                        // file, which would throw FileNotFoundException and land in the catch.
                        continue;
                    }

                    // Check if file is empty
                    var fileInfo = new FileInfo(cmdFilePath);
                    // Length is in bytes, so only a zero-byte file is treated as empty.
                    if (fileInfo.Length == 0)
                    {
                        DebugLog.Log($"Shim file is empty: {cmdInfo.FileName}");
                        isValid = false;
                    }
                }

                return isValid;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Failed to validate shims for service {serviceName}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Regenerate shims for specified service (delete first then create).
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <param name="majorVersion">Service major version</param>
        /// <returns>Number of successfully created shims</returns>
        public static async Task<int> RegenerateShimsForService(string serviceName, string majorVersion = "")
        {
            try
            {
                // The removal count is discarded, and removal failures are logged inside
                // RemoveShimsForService without stopping recreation. Both called methods catch
                // their own exceptions, so a result of 0 can mean either nothing to create or a
                // failure.
                DebugLog.Log($"Start regenerating shims for service {serviceName}...");

                // Remove existing shims
                RemoveShimsForService(serviceName, majorVersion);

                // Recreate shims
                var result = await CreateShimForService(serviceName, majorVersion);
                
                // The logged count is the number of CMD entries processed by creation, not the
                // number of files removed.
                DebugLog.Log($"Shim regeneration completed, created {result} items");
                return result;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Failed to regenerate shims for service {serviceName}: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Regenerate all service shims.
        /// </summary>
        /// <returns>Number of services whose shims were regenerated</returns>
        public static async Task<int> RegenerateAllShims()
        {
            // Only services whose IsInstalled flag is set are regenerated; an error while loading
            // them from DatabaseHelper lands in the catch and returns 0.
            try
            {
                DebugLog.Log("Start regenerating all service shims...");

                // Get all installed services
                var services = DatabaseHelper.GetAllServices()
                    .Where(s => s.IsInstalled)
                    .ToList();

                var totalCount = 0;

                // Process all services in parallel
                var tasks = new List<Task>();
                foreach (var service in services)
                {
                    // Task.Run puts each service's regeneration on the thread pool so services
                    // proceed concurrently; the foreach variable is fresh on each pass, so each
                    // lambda uses its own service.
                    tasks.Add(Task.Run(async () =>
                    {
                        await RegenerateShimsForService(service.ServiceName, service.MajorVersion);
                    }));
                    // The count is of scheduled services, not successful ones; because
                    // RegenerateShimsForService returns 0 instead of throwing, four installed
                    // services give 4 even if some fail.
                    totalCount++;
                }

                // Waiting here means the final log and the returned count come only after every
                // regeneration has ended.
                await Task.WhenAll(tasks);

                DebugLog.Log($"All shim regeneration completed, involved {totalCount} services");
                return totalCount;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Failed to regenerate all shims: {ex.Message}");
                return 0;
            }
        }
    }
}

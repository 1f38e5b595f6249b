/*
 * Ensures the folders a PHP service needs exist before it starts, and reports success at every
 * other lifecycle stage. PreStartSetupAsync creates a versioned folder under Software, keyed by
 * the lower-cased ServiceType, plus a shared www folder. It converts any exception into a failed
 * result. The remaining hooks do no work.
 */
#pragma warning disable CS1591

using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager.LifecycleHandlers
{
    public class PhpLifecycleHandler : IServiceLifecycleHandler
    {
        private const string LogCategory = "ServiceProcessManager";
        private const string LogPrefix = "PhpHandler";

        public string ServiceNameMatcher => "php";

        public Task<ServiceOperationResult> PreStartSetupAsync(ServiceConfig config, string velraNoRootPath)
        {
            DebugLog.Log($"[{LogPrefix}] Pre-start setup for PHP: {config.Name}", LogCategory, LogPrefix);
            try
            {
                string serviceBaseType = config.ServiceType.ToLowerInvariant();
                // Only a null Version falls back to "8.3". With ServiceType "PHP" and no version
                // the path becomes R/Software/php/8.3, while Version "8.2" gives
                // R/Software/php/8.2.
                string phpVersionForSofwarePath = config.Version ?? "8.3";

                string softwareConfPath = Path.Combine(velraNoRootPath, "Software", serviceBaseType, phpVersionForSofwarePath);
                // Creating the deepest folder also creates its missing parents, and an existing
                // folder is left as is.
                Directory.CreateDirectory(softwareConfPath);
                DebugLog.Log($"[{LogPrefix}] Ensured PHP software conf directory: {softwareConfPath}", LogCategory, LogPrefix);

                // This is the same path the Nginx handler ensures, so both handlers share one web
                // root.
                string wwwRootDir = Path.Combine(velraNoRootPath, "Software", "www");
                Directory.CreateDirectory(wwwRootDir);
                DebugLog.Log($"[{LogPrefix}] Ensured global PHP www root directory: {wwwRootDir}", LogCategory, LogPrefix);

                return Task.FromResult(ServiceOperationResult.Ok());
            }
            catch (Exception ex)
            {
                // Exceptions, such as one from a null ServiceType or an invalid path, come back as
                // a failure message carrying the full exception text.
                return Task.FromResult(ServiceOperationResult.Fail($"[{LogPrefix}] Exception during PHP pre-start setup for {config.Name}: {ex}"));
            }
        }

        public Task<ServiceOperationResult> PostStartVerifyAsync(ServiceConfig config, Process process)
        {
            // The started process is not inspected, so this check always passes.
            return Task.FromResult(ServiceOperationResult.Ok());
        }

        public Task PreStopAsync(ServiceConfig config)
        {
            return Task.CompletedTask;
        }

        public Task PostStopAsync(ServiceConfig config)
        {
            return Task.CompletedTask;
        }

        public Task<bool> IsServiceInitializedAsync(ServiceConfig config, string velraNoRootPath)
        {
            // Always true, so the service never counts as uninitialized.
            return Task.FromResult(true);
        }

        public Task<bool> IsDatabaseServiceInitializedAsync(ServiceConfig config, string velraNoRootPath, string specificDataPath)
        {
            return Task.FromResult(true);
        }
    }
}

/*
 * Prepares the directory layout an Nginx service needs before it starts, and reports success at
 * every other lifecycle stage. PreStartSetupAsync builds paths under the supplied root from the
 * config's lower-cased ServiceType. It creates the install folder with its fixed subfolders, a
 * matching SSL folder and a shared www folder. Any exception raised there becomes a failed result
 * instead of being thrown. The remaining hooks do no work and return completed tasks, Ok results
 * or true.
 */
#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager.LifecycleHandlers
{
    public class NginxLifecycleHandler : IServiceLifecycleHandler
    {
        private const string LogCategory = "ServiceProcessManager";
        private const string LogPrefix = "NginxHandler";

        public string ServiceNameMatcher => "nginx";

        public Task<ServiceOperationResult> PreStartSetupAsync(ServiceConfig config, string velraNoRootPath)
        {
            DebugLog.Log($"[{LogPrefix}] Pre-start setup for Nginx: {config.Name}", LogCategory, LogPrefix);
            try
            {
                // With root R and ServiceType "Nginx" this gives R/Software/nginx, so differences
                // in casing never produce separate folders; a null ServiceType throws here and
                // lands in the catch below.
                string softwareInstallDir = Path.Combine(velraNoRootPath, "Software", config.ServiceType.ToLowerInvariant());
                var subDirsToEnsure = new List<string> { "conf", "conf.d", "sites", "logs", "temp" };

                // CreateDirectory also creates missing parents and does nothing when the folder
                // already exists, so running setup again on every start is harmless.
                Directory.CreateDirectory(softwareInstallDir);
                DebugLog.Log($"[{LogPrefix}] Ensured base conf directory: {softwareInstallDir}", LogCategory, LogPrefix);

                foreach (var subDirName in subDirsToEnsure)
                {
                    string dirPath = Path.Combine(softwareInstallDir, subDirName);
                    Directory.CreateDirectory(dirPath);
                    DebugLog.Log($"[{LogPrefix}] Ensured conf subdirectory: {dirPath}", LogCategory, LogPrefix);
                }

                // SSL material lives beside Software rather than inside it, for example
                // R/SSL/nginx.
                string sslDir = Path.Combine(velraNoRootPath, "SSL", config.ServiceType.ToLowerInvariant());
                Directory.CreateDirectory(sslDir);
                DebugLog.Log($"[{LogPrefix}] Ensured SSL directory: {sslDir}", LogCategory, LogPrefix);

                // This path does not depend on ServiceType, so it is the same web root the PHP
                // handler creates.
                string wwwRootDir = Path.Combine(velraNoRootPath, "Software", "www");
                Directory.CreateDirectory(wwwRootDir);
                DebugLog.Log($"[{LogPrefix}] Ensured Nginx www directory: {wwwRootDir}", LogCategory, LogPrefix);

                return Task.FromResult(ServiceOperationResult.Ok());
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, goes into the failure
                // message rather than propagating to the caller.
                return Task.FromResult(ServiceOperationResult.Fail($"[{LogPrefix}] Exception during Nginx pre-start setup for {config.Name}: {ex}"));
            }
        }

        public Task<ServiceOperationResult> PostStartVerifyAsync(ServiceConfig config, Process process)
        {
            // No post-start check is made: the process argument is ignored and the start always
            // counts as successful.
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
            // Both initialization checks always answer true, so this service is never treated as
            // needing first-time initialization.
            return Task.FromResult(true);
        }

        public Task<bool> IsDatabaseServiceInitializedAsync(ServiceConfig config, string velraNoRootPath, string specificDataPath)
        {
            return Task.FromResult(true);
        }
    }
}

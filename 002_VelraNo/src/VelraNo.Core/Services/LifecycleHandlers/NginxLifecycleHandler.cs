/*
 * Builds the folder layout that the service matched by this handler needs before it starts, and
 * treats every other lifecycle step as an immediate success. PreStartSetupAsync creates a folder
 * named after the service type under the config service root, with five subfolders inside it. It
 * then creates a log folder for that type and the shared PHP runtime folder. Any exception during
 * setup is returned as a failed result instead of being thrown. The remaining methods do no work
 * and return success or true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;

namespace VelraNo.Services.LifecycleHandlers
{
    public class NginxLifecycleHandler : IServiceLifecycleHandler
    {
        public string ServiceNameMatcher => BKK.NginxName;

        /// <summary>
        /// Although declared async, this method contains no await and runs synchronously. Every
        /// path starts from velraNoRootPath, so a root that cannot be combined or created ends up
        /// as a failed result through the catch.
        /// </summary>
        public async Task<ServiceOperationResult> PreStartSetupAsync(ServiceConfig config, string velraNoRootPath)
        {
            DebugLog.Log($"{BKK.NginxLifecycleHandlerPreStartSetup}{config.Name}", BKK.InfoCategory, BKK.GenericServiceNameForNginx);
            try
            {
                // Lower-casing the type gives one folder name whatever case is configured, so a
                // type of "Nginx" maps to a folder named "nginx". A null ServiceType throws here
                // and is reported through the catch.
                string nginxVhostsPath = Path.Combine(velraNoRootPath, BKK.ConfigService, config.ServiceType.ToLowerInvariant());
                var vhostSubDirs = new List<string>
                {
                    BKK.NginxRewrite,
                    BKK.NginxStream,
                    BKK.NginxVhosts,
                    BKK.NginxStreamVhosts,
                    BKK.NginxRoot
                };

                // CreateDirectory also succeeds when the folder already exists, so this setup can
                // run on every start without clearing earlier content.
                Directory.CreateDirectory(nginxVhostsPath);
                DebugLog.Log($"{BKK.NginxLifecycleHandlerCreatedVhostsPath}{nginxVhostsPath}", BKK.InfoCategory, BKK.GenericServiceNameForNginx);

                foreach (var subDir in vhostSubDirs)
                {
                    string fullSubDirPath = Path.Combine(nginxVhostsPath, subDir);
                    Directory.CreateDirectory(fullSubDirPath);
                    DebugLog.Log($"{BKK.NginxLifecycleHandlerCreatedSubdirPath}{fullSubDirPath}", BKK.InfoCategory, BKK.GenericServiceNameForNginx);
                }

                string logDir = Path.Combine(velraNoRootPath, BKK.ConfigLog, config.ServiceType.ToLowerInvariant());
                Directory.CreateDirectory(logDir);
                DebugLog.Log($"{BKK.NginxLifecycleHandlerCreatedLogDirPath}{logDir}", BKK.InfoCategory, BKK.GenericServiceNameForNginx);

                // The PHP handler creates this same runtime path, so whichever of the two services
                // prepares first, the folder is present for the other.
                string phpDir = Path.Combine(velraNoRootPath, BKK.ConfigService, BKK.PhpRuntimeDir);
                Directory.CreateDirectory(phpDir);
                DebugLog.Log($"{BKK.NginxLifecycleHandlerCreatedPhpDirPath}{phpDir}", BKK.InfoCategory, BKK.GenericServiceNameForNginx);

                return ServiceOperationResult.Ok();
            }
            catch (Exception ex)
            {
                // The full exception text, including its stack trace, is placed in the failure
                // message after the service name and separator.
                return ServiceOperationResult.Fail($"{BKK.NginxLifecycleHandlerPreStartSetupFailed}{config.Name}{BKK.CommonColon}{ex.ToString()}");
            }
        }

        public Task<ServiceOperationResult> PostStartVerifyAsync(ServiceConfig config, Process process)
        {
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

        /// <summary>
        /// Both checks return true without inspecting any files, so this handler never reports the
        /// service as uninitialized.
        /// </summary>
        public Task<bool> IsServiceInitializedAsync(ServiceConfig config, string velraNoRootPath) => Task.FromResult(true);
        public Task<bool> IsDatabaseServiceInitializedAsync(ServiceConfig config, string velraNoRootPath, string specificDataPath) => Task.FromResult(true);
    }
}

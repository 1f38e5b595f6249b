/*
 * Builds the folders that the service matched by this handler needs before it starts, and reports
 * success for every other lifecycle step without doing work. PreStartSetupAsync creates a log
 * folder keyed by both service type and version, then the shared PHP runtime folder under the
 * config service root. Any exception during setup becomes a failed result instead of propagating.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;

namespace VelraNo.Services.LifecycleHandlers
{
    public class PhpLifecycleHandler : IServiceLifecycleHandler
    {
        public string ServiceNameMatcher => BKK.PhpName;

        public async Task<ServiceOperationResult> PreStartSetupAsync(ServiceConfig config, string velraNoRootPath)
        {
            DebugLog.Log($"{BKK.PhpLifecycleHandlerPreStartSetup}{config.Name}", BKK.InfoCategory, BKK.GenericServiceNameForPhp);
            try
            {
                // A null Version falls back to the default version constant, so each version logs
                // to its own folder. For example, type "PHP" with version "8.2" gives
                // root/ConfigLog/php/8.2.
                string versionLogDir = Path.Combine(velraNoRootPath, BKK.ConfigLog, config.ServiceType.ToLowerInvariant(), config.Version ?? BKK.DefaultPhpVersion);
                Directory.CreateDirectory(versionLogDir);
                DebugLog.Log($"{BKK.PhpLifecycleHandlerCreatedPhpIniDir}{versionLogDir}", BKK.InfoCategory, BKK.GenericServiceNameForPhp);

                // This is the same runtime path the nginx handler creates, and CreateDirectory
                // leaves it unchanged if it already exists.
                string phpDir = Path.Combine(velraNoRootPath, BKK.ConfigService, BKK.PhpRuntimeDir);
                Directory.CreateDirectory(phpDir);
                DebugLog.Log($"{BKK.PhpLifecycleHandlerCreatedLogDir}{phpDir}", BKK.InfoCategory, BKK.GenericServiceNameForPhp);

                return ServiceOperationResult.Ok();
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is carried in the failure
                // message.
                return ServiceOperationResult.Fail($"{BKK.PhpLifecycleHandlerPreStartSetupFailed}{config.Name}{BKK.CommonColon}{ex.ToString()}");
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
        /// Both checks return true unconditionally and read nothing from disk.
        /// </summary>
        public Task<bool> IsServiceInitializedAsync(ServiceConfig config, string velraNoRootPath) => Task.FromResult(true);
        public Task<bool> IsDatabaseServiceInitializedAsync(ServiceConfig config, string velraNoRootPath, string specificDataPath) => Task.FromResult(true);
    }
}

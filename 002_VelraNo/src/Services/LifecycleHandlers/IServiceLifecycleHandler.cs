/*
 * Declares a contract for hooks around starting and stopping a service process, plus checks for
 * whether a service or its database is initialized; every member takes the service's
 * ServiceConfig.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using VelraNo.ServiceProcessManager;

namespace VelraNo.ServiceProcessManager.LifecycleHandlers
{
    public interface IServiceLifecycleHandler
    {
        string ServiceNameMatcher { get; }
        Task<ServiceOperationResult> PreStartSetupAsync(ServiceConfig config, string velraNoRootPath);
        Task<ServiceOperationResult> PostStartVerifyAsync(ServiceConfig config, Process process);
        Task PreStopAsync(ServiceConfig config);
        Task PostStopAsync(ServiceConfig config);
        Task<bool> IsServiceInitializedAsync(ServiceConfig config, string velraNoRootPath);
        /// <summary>
        /// Takes a specificDataPath besides the root path, so the caller supplies the data location
        /// to check.
        /// </summary>
        Task<bool> IsDatabaseServiceInitializedAsync(ServiceConfig config, string velraNoRootPath, string specificDataPath);
    }
}

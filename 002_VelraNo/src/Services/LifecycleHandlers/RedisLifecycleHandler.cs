/*
 * Prepares the folders a Redis service needs before it starts, and treats every later lifecycle
 * step as needing no work. PreStartSetupAsync builds data, log and temp directories under the
 * application base path and turns any exception into a failed result instead of throwing. The
 * remaining hooks return completed or successful tasks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager.LifecycleHandlers;

public class RedisLifecycleHandler : IServiceLifecycleHandler
{
    public string ServiceNameMatcher => "Redis"; 

    public async Task<ServiceOperationResult> PreStartSetupAsync(ServiceConfig config, string velraNoRootPath)
    {
        DebugLog.Log($"[{ServiceNameMatcher}] Performing pre-start setup for {config.Name}", "RedisLifecycleHandler", "PreStartSetupAsync");
        try
        {
            string serviceTypeLower = config.ServiceType.ToLowerInvariant();
            // The caller's root path is replaced here, so every directory below is created under
            // AppSettings.basePath whatever argument was passed.
            velraNoRootPath = VelraNo.Services.AppSettings.basePath; // where redis.conf (ConfHelper) puts dir, pidfile and logfile
            // With DataDir null and ServiceType "Redis", this gives "data/redis", so the folder
            // becomes basePath/data/redis. CreateDirectory does nothing if the folder already
            // exists.
            string dataDirRelative = Path.Combine(config.DataDir ?? "data", serviceTypeLower); 
            string dataDirAbsolute = Path.Combine(velraNoRootPath, dataDirRelative);
            Directory.CreateDirectory(dataDirAbsolute);
            DebugLog.Log($"[{ServiceNameMatcher}] Ensured data dir exists: {dataDirAbsolute}", "RedisLifecycleHandler", "PreStartSetupAsync");

            string logDirRelative = Path.Combine(config.LogDir ?? "logs", serviceTypeLower);
            string logDirAbsolute = Path.Combine(velraNoRootPath, logDirRelative);
            Directory.CreateDirectory(logDirAbsolute);
            DebugLog.Log($"[{ServiceNameMatcher}] Ensured log dir exists: {logDirAbsolute}", "RedisLifecycleHandler", "PreStartSetupAsync");

            // The temp folder is fixed at tmp/redis and does not follow ServiceType.
            string tmpDirRelative = Path.Combine("tmp", "redis");
            string tmpDirAbsolute = Path.Combine(velraNoRootPath, tmpDirRelative);
            Directory.CreateDirectory(tmpDirAbsolute);
            DebugLog.Log($"[{ServiceNameMatcher}] Ensured tmp dir exists: {tmpDirAbsolute}", "RedisLifecycleHandler", "PreStartSetupAsync");
            
            return ServiceOperationResult.Ok();
        }
        catch (Exception ex)
        {
            // Any file-system error comes back as a failure that carries the full exception text.
            return ServiceOperationResult.Fail($"[{ServiceNameMatcher}] Error during pre-start setup for '{config.Name}': {ex.ToString()}", null); 
        }
    }

    /// <summary>
    /// Start is reported as verified without inspecting the process, even when it is null.
    /// </summary>
    public Task<ServiceOperationResult> PostStartVerifyAsync(ServiceConfig config, Process? process)
    {
        return Task.FromResult(ServiceOperationResult.Ok());
    }

    public Task PreStopAsync(ServiceConfig config) => Task.CompletedTask;
    public Task PostStopAsync(ServiceConfig config) => Task.CompletedTask;
    /// <summary>
    /// Both initialization checks always report true, so callers never run any first-time setup for
    /// Redis.
    /// </summary>
    public Task<bool> IsServiceInitializedAsync(ServiceConfig config, string velraNoRootPath)
    {
        return Task.FromResult(true);
    }
    public Task<bool> IsDatabaseServiceInitializedAsync(ServiceConfig config, string velraNoRootPath, string? specificDataPath)
    {
        return Task.FromResult(true);
    }
}

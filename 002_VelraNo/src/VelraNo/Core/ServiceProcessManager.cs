/*
 * Runs and tracks the locally managed service processes. Starting runs pre-flight checks, then
 * either spawns the executable directly with its output redirected or goes through an unprivileged
 * launcher. Stopping tries, in turn, a shutdown event, the service's stop executable, a kill by
 * tracked PID and a kill by process name. Status checks try the tracked PID, then a search by
 * name, then a probe of the service port. A per-service pid file in the app's tmp "pids" folder is
 * the state the calls share, mirrored in a case-insensitive cache: start writes it, stop and stale
 * checks remove it, and status re-records any owned process it finds. A process counts as the
 * service's own only if its kernel name, and where configured its executable path, match the
 * service config.
 */
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Text;
using CommunityToolkit.Mvvm.Messaging;

using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ReferenceMessages;
using VelraNo.ServiceProcessManager.LifecycleHandlers;
using VelraNo.Utils;
using System.Net.Sockets;

namespace VelraNo.ServiceProcessManager
{
    // Starts, stops and tracks the locally managed service processes, keeping one pid
    // file per service so that state survives restarts of the manager.
    public class ServiceProcessManager : IDisposable
    {
        /// <summary>
        /// Service configs keyed by Name without regard to case. Start, stop and status look the
        /// service up here first: an unknown name makes start and stop fail and makes status return
        /// Unknown.
        /// </summary>
        private readonly Dictionary<string, ServiceConfig> _configs;
        /// <summary>
        /// Directory holding one "&lt;name&gt;.pid" file per service. The constructor creates it,
        /// so later writes don't hit a missing folder.
        /// </summary>
        private readonly string _tmpPath;
        /// <summary>
        /// Optional root directory. When a config has no ActualExecutablePath, ownership checks
        /// require the process's executable to lie under this root.
        /// </summary>
        private readonly string? _velraNoRootPath;
        /// <summary>
        /// In-memory mirror of the pid files, where null means no tracked process. It uses the same
        /// case-insensitive comparer as _configs, so "Nginx" and "nginx" share one entry. The
        /// constructor adds an entry for every configured service.
        /// </summary>
        private readonly Dictionary<string, int?> _pidCache;
        /// <summary>
        /// Handlers that hook into startup: PreStartSetupAsync runs before the spawn and
        /// PostStartVerifyAsync runs after it. At most one handler is chosen per service.
        /// </summary>
        private readonly IEnumerable<IServiceLifecycleHandler> _lifecycleHandlers;

        /// <summary>
        /// The order of steps matters: configs are loaded and the pid folder is created before the
        /// cache is seeded from disk, because seeding reads pid files and looks up each service's
        /// process-name matcher.
        /// </summary>
        public ServiceProcessManager(IEnumerable<ServiceConfig> configs, string appTmpPath, string? velraNoRootPath, IEnumerable<IServiceLifecycleHandler> lifecycleHandlers)
        {
            // Callers name a service by its row's display name ("Nginx") or by the web-server setting ("nginx"):
            // look names up without case; of two entries differing only in case the later (platform) one wins.
            _configs = new Dictionary<string, ServiceConfig>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in configs) _configs[c.Name] = c;
            _tmpPath = Path.Combine(appTmpPath, "pids");
            // CreateDirectory does nothing when the folder already exists, so constructing the
            // manager twice on the same tmp path is harmless.
            Directory.CreateDirectory(_tmpPath);

            _pidCache = new Dictionary<string, int?>(StringComparer.OrdinalIgnoreCase);

            // This runs before _velraNoRootPath and _lifecycleHandlers are assigned. That works
            // because ReadPidFromFile checks only liveness and kernel name, never the executable
            // path or any handler.
            InitializePidCache();

            _velraNoRootPath = velraNoRootPath;
            // A null handler sequence becomes an empty one, so FindLifecycleHandler can enumerate
            // without a null check.
            _lifecycleHandlers = lifecycleHandlers ?? Enumerable.Empty<IServiceLifecycleHandler>();

            LogPidFilePlatform();
        }

        // Record the active platform at service-manager construction. PID file mechanics
        // themselves are platform-neutral; only the process-inspecting helpers branch.
        private void LogPidFilePlatform()
        {
            // Logs the platform only for diagnostics. GetPlatformTag changes nothing about how the
            // manager behaves.
            string platformTag = GetPlatformTag();
            DebugLog.Log($"[ServiceManager] Service manager initialised on platform: {platformTag}");

            if (!OperatingSystem.IsWindows())
            {
                DebugLog.Log($"[ServiceManager] Notes: {platformTag} filesystem is typically case-insensitive for binary lookups; PID file names are always lowercase, so robust to this.");
            }
        }

        /// <summary>
        /// Returns "unknown" for any operating system other than the three tested here.
        /// </summary>
        private static string GetPlatformTag()
        {
            if (OperatingSystem.IsWindows()) return "windows";
            if (OperatingSystem.IsMacOS()) return "macos";
            if (OperatingSystem.IsLinux()) return "linux";
            return "unknown";
        }

        // by the service's name, or by its type (the AI gateway's handler names the type Constants.AIGATEWAY, the row is "AI Gateway")
        private IServiceLifecycleHandler? FindLifecycleHandler(string serviceName, ServiceConfig config)
        {
            // The first handler in registration order wins. Matching on the name is a
            // case-insensitive prefix test: a matcher "PHP" would match a service named
            // "php_fcgi". Matching on the type is a case-insensitive whole-string comparison.
            return _lifecycleHandlers.FirstOrDefault(h => serviceName.StartsWith(h.ServiceNameMatcher, StringComparison.OrdinalIgnoreCase)
                || config.ServiceType.Equals(h.ServiceNameMatcher, StringComparison.OrdinalIgnoreCase));
        }

        private void InitializePidCache()
        {
            // Each configured service gets an entry: its validated PID, or null when there is no
            // file, the file is stale, or reading it failed.
            foreach (var serviceName in _configs.Keys)
            {
                _pidCache[serviceName] = ReadPidFromFile(serviceName);
            }
        }

        // Reads the pid file of a service and returns the PID when it still belongs to a
        // live process of that service; stale pid files are removed.
        private int? ReadPidFromFile(string serviceName)
        {
            // Any path that doesn't confirm a live, correctly named process returns null. The file
            // is deleted only when the PID is known to be gone or reused. Read errors and
            // inspection errors leave it on disk.
            var pidFilePath = GetPidFilePath(serviceName);
            if (File.Exists(pidFilePath))
            {
                var content = TryReadPidFile(pidFilePath);
                // Empty or non-numeric content gives null but keeps the file. A file containing
                // "abc", for example, stays until something overwrites or removes it.
                if (!string.IsNullOrEmpty(content) && int.TryParse(content, out int pid))
                {
                    try
                    {
                        // GetProcessById throws ArgumentException when no process has that id,
                        // which the catch below treats as "process gone".
                        var process = Process.GetProcessById(pid);
                        // The name check guards against PID reuse: after the service exits, the OS
                        // may give the same number to an unrelated process. A service name missing
                        // from _configs throws here, and the general catch turns that into null.
                        if (!process.HasExited && NameOf(process).Equals(_configs[serviceName].ProcessNameMatcher, StringComparison.OrdinalIgnoreCase))
                        {
                            DebugLog.Log($"[PidFile] PID {pid} for '{serviceName}' read from pid file is valid");
                            return pid;
                        }

                        DebugLog.Log($"[PidFile] PID {pid} for '{serviceName}' belongs to another process or has exited, removing stale pid file");
                        TryDeletePidFile(pidFilePath);
                    }
                    catch (ArgumentException)
                    {
                        DebugLog.Log($"[PidFile] PID {pid} for '{serviceName}' no longer exists, removing stale pid file");
                        TryDeletePidFile(pidFilePath);
                    }
                    catch (Exception ex)
                    {
                        // Errors other than "no such process", such as denied access, return null
                        // but leave the pid file for a later check.
                        DebugLog.Log($"[PidFile] Error checking PID {pid} for '{serviceName}': {ex.Message}");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This is the single entry point for starting on every platform. Pass
        /// skipPortConflictCheck as true to start even when another process holds one of the
        /// service's ports.
        /// </summary>
        public async Task<ServiceOperationResult> StartServiceAsync(string serviceName, bool skipPortConflictCheck = false)
        {
            return await StartWindowsServiceAsync(serviceName, skipPortConflictCheck);
        }

        /// <summary>
        /// Pre-flight steps run in a fixed order, and any of them can end the start: config lookup,
        /// the already-running check, certificate healing for web servers, the port check, config
        /// generation, the package-path check and the handler's pre-start step. Only then is the
        /// process spawned, either through the unprivileged launcher or directly.
        /// </summary>
        private async Task<ServiceOperationResult> StartWindowsServiceAsync(string serviceName, bool skipPortConflictCheck = false)
        {
            if (!_configs.TryGetValue(serviceName, out var config))
            {
                DebugLog.Log($"[StartService] Service '{serviceName}' not found in configs");
				return ServiceOperationResult.Fail($"{LanguageManager.GetTranslatedText("Service")} '{serviceName}' {LanguageManager.GetTranslatedText("Not found")}");
            }

            // The status check can itself record a PID when it finds an untracked owned process. A
            // service that is already running therefore returns Ok with its PID now tracked, and
            // no second copy is spawned.
            var currentStatus = GetServiceStatus(serviceName);
            if (currentStatus == ServiceStatus.Running)
            {
                DebugLog.Log($"[StartService] Service '{serviceName}' is already running");
                return ServiceOperationResult.Ok();
            }

            // Before a web server starts, heal any corrupt issued certificate files.
            if (CertificateHealthService.IsWebServerService(config.ServiceType) ||
                CertificateHealthService.IsWebServerService(config.Name))
            {
                await CertificateHealthService.HealAsync(verbose: true);
            }

            // The first port that returns a foreign process id aborts the start, and the message
            // names only that port.
            if (!skipPortConflictCheck)
            {
                var allPorts = config.GetAllEffectivePorts();
                foreach (var port in allPorts)
                {
                    var foreignProcessId = ProcessManager.GetForeignProcessIdByPort(port);
                    if (foreignProcessId.HasValue)
                    {
                        DebugLog.Log($"[StartService] Port in use by a foreign process: {port}");
						return ServiceOperationResult.Fail($"{LanguageManager.GetTranslatedText("Port is occupied by another process and cannot be started")} {port}");
                    }
                }
            }

            // Generation is tried only when a config path is set but the file is missing. A
            // generation error is only logged, and the existence check below makes the final
            // decision.
            if (!string.IsNullOrEmpty(config.ConfigFilePath) && !File.Exists(config.ConfigFilePath))
            {
                DebugLog.Log($"[StartService] Config file not found for '{serviceName}': {config.ConfigFilePath}");

                // Check if this service uses a processor that can generate the config
                if (TryGetConfigProcessor(config, out string serviceKey, out string serviceVersion))
                {
                    try
                    {
                        DebugLog.Log($"[StartService] Generating config for '{serviceName}' using processor for service key '{serviceKey}', version {serviceVersion}");
                        // Called with the key and version from TryGetConfigProcessor, e.g. key
                        // Constants.APACHE for a service of type "httpd".
                        await ConfigHelper.ConfHelper.GenerateConfForService(serviceKey, serviceVersion);
                    }
					catch (Exception ex)
					{
						DebugLog.Log($"[StartService] Failed to generate config for '{serviceName}': {ex.Message}");
					}
				}

                // Checked again because the generator can finish without error yet not write this
                // exact path.
                if (!File.Exists(config.ConfigFilePath))
                {
					return ServiceOperationResult.Fail($"Service '{serviceName}' failed to start, configuration file could not be generated: {config.ConfigFilePath}\nPlease check if the service is installed correctly");
                }

                DebugLog.Log($"[StartService] Config file generated successfully for '{serviceName}': {config.ConfigFilePath}");
            }

            // Fail fast if the service references a package path that no longer exists;
            // otherwise the spawned binary exits immediately with an opaque exit code.
            var missingPackagePath = ServiceStartupValidator.FindMissingPackagePath(config);
            // A non-null result is the missing path itself, which fills the {1} slot of the
            // translated message.
            if (missingPackagePath != null)
            {
                DebugLog.Log($"[StartService] Pre-flight validation failed for '{serviceName}': {missingPackagePath}");
				return ServiceOperationResult.Fail(string.Format(LanguageManager.GetTranslatedText("Service '{0}' cannot start: required file not found at '{1}'. If this is a Homebrew package, the versioned path may be stale — try reinstalling the affected formula."), serviceName, missingPackagePath));
            }

            // Look up any lifecycle handler that was registered via DI for this service
            var lifecycleHandler = FindLifecycleHandler(serviceName, config);
            if (lifecycleHandler != null)
            {
                DebugLog.Log($"[StartService] Executing PreStartSetupAsync for '{serviceName}' via {lifecycleHandler.GetType().Name}");
                // The null-forgiving operator only silences the compiler. When no root path was
                // configured, the handler receives null.
                var preStartResult = await lifecycleHandler.PreStartSetupAsync(config, _velraNoRootPath!);
                if (!preStartResult.Success)
                {
                    DebugLog.Log($"[StartService] PreStart check failed for '{serviceName}', reason: {preStartResult.ErrorMessage}");
                    // The handler's failure result goes back to the caller unchanged, and nothing
                    // has been spawned at this point.
                    return preStartResult;
                }
            }

            // The unprivileged route is taken on Windows, or on another OS when the manager is
            // elevated. A manager that is not elevated on macOS or Linux falls through to the
            // direct spawn, which already runs under its own unprivileged account.
            if (config.RunUnprivileged && (OperatingSystem.IsWindows() || ProcessPrivilegeHelper.IsElevated))
            {
                return await StartServiceUnprivilegedAsync(serviceName, config, lifecycleHandler);
            }

            DebugLog.Log($"[StartService] Starting service '{serviceName}' via fallback process start (elevated)");

            // UseShellExecute must be false for output redirection and for EnvironmentVariables to
            // take effect, because .NET rejects redirection through the shell.
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                FileName = config.ExecutablePath,
                Arguments = config.Arguments,
                WorkingDirectory = config.WorkingDirectory,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            // Configured variables override any inherited variable with the same key. Values are
            // masked in the log because they may hold credentials.
            if (config.EnvironmentVariables is not null && config.EnvironmentVariables.Any())
            {
                DebugLog.Log($"[StartService] Setting {config.EnvironmentVariables.Count} environment variables for '{serviceName}'");
                foreach (var env in config.EnvironmentVariables)
                {
                    startInfo.EnvironmentVariables[env.Key] = env.Value;
                    DebugLog.Log($"[StartService] Environment variable: {env.Key}=***");
                }
            }

            // tempProcess is disposed in the finally block on every path except a successful
            // long-running start, which sets it to null to hand the Process off.
            Process? tempProcess = null;
            // Starts as the configured matcher. The actual ProcessName replaces it if the child is
            // still alive when it is read, and this name is later used to find a hand-off process.
            var startWindowsProcessName = config.ProcessNameMatcher;
            // Despite its name, this builder collects only standard-error lines, because the
            // stdout handler just logs. Its text becomes the error detail when the process exits
            // early.
            var stdOut = new StringBuilder();
            // Completed when the stderr stream ends. RunContinuationsAsynchronously keeps the
            // awaiting code from running inline on the process's event thread.
            var stdOutTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                tempProcess = new Process() { StartInfo = startInfo };
                // Standard-output lines are only logged and are not kept for error reporting.
                tempProcess.OutputDataReceived += (sender, args) =>
                {
                    if (args.Data is not null)
                    {
                        DebugLog.Log($"{serviceName} StandardOut: {args.Data}");
                    }
                };
                // Each non-null line is appended. A null Data value is .NET's end-of-stream signal
                // for a redirected stream, and it completes stdOutTcs.
                tempProcess.ErrorDataReceived += (sender, args) =>
                {
                    if (args.Data is not null)
                    {
                        stdOut.AppendLine(args.Data);
                        DebugLog.Log($"{serviceName} StandardError: {args.Data}");
                    }
                    else
                    {
                        // TrySetResult tolerates a second call, so a duplicate end signal is
                        // harmless.
                        stdOutTcs.TrySetResult(true);
                    }
                };

                // With UseShellExecute false, a missing or non-executable file makes Start throw
                // rather than return false, and the outer catch handles that.
                if (tempProcess.Start())
                {
                    var tempId = tempProcess.Id;
                    startWindowsProcessName = config.ProcessNameMatcher;

                    // Reading ProcessName after the process exits throws
                    // InvalidOperationException, so the live name is read only while HasExited is
                    // still false.
                    if (!tempProcess.HasExited)
                    {
                        startWindowsProcessName = tempProcess.ProcessName;
                    }

                    DebugLog.Log($"[StartService] Started {startWindowsProcessName}, PID: {tempId}");

                    // Asynchronous reading begins only after Start, as .NET requires. Draining
                    // both pipes keeps a chatty server from blocking on a full pipe buffer.
                    tempProcess.BeginOutputReadLine();
                    tempProcess.BeginErrorReadLine();

                    // A 1.5 s window separates the two outcomes. A launcher that forks and exits
                    // within it, say after 200 ms, takes this branch. A server still running at
                    // 1.5 s skips to the long-running path below.
                    if (tempProcess.WaitForExit(1500) && tempProcess.HasExited)
                    {
                        string errorMessage = string.Empty;
                        try
                        {
                            // Waits up to 2 s for stderr to reach end of stream so errorMessage
                            // holds every line. If time runs out, the partial text is used.
                            var completedTask = await Task.WhenAny(stdOutTcs.Task, Task.Delay(2000));
                            if (completedTask == stdOutTcs.Task && stdOutTcs.Task.Result)
                            {
                                DebugLog.Log($"[StartService] Process exited for '{serviceName}' and the stdout closed");
                            }
                            else
                            {
                                DebugLog.Log($"[StartService] Process exited for '{serviceName}' but no the stdout closed");
                            }
                            // When the exit code is non-zero, this text becomes the detail of the
                            // failure result.
                            errorMessage = stdOut.ToString();
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Log($"[StartService] Process exited for '{serviceName}' and error occurs: {ex.Message}");
                            errorMessage = stdOut.ToString();
                        }

                        DebugLog.Log($"[StartService] Process exited quickly for '{serviceName}' with exit code: {tempProcess.ExitCode}");

                        // The comparison with "php_fcgi" is case-sensitive. Output from that
                        // service is logged only when it contains the bind failure text; for every
                        // other service, any non-blank output is logged.
                        if (!String.IsNullOrWhiteSpace(errorMessage) &&
                            (serviceName != "php_fcgi" ||
                                (serviceName == "php_fcgi" && errorMessage.Contains("cannot bind/listen to address"))))
                        {
                            DebugLog.Log($"[StartService] Process exit output for '{serviceName}': {errorMessage}");
                        }
                        else
                        {
                            DebugLog.Log($"[StartService] Process exited quickly for '{serviceName}' has no any output");
                        }

                        // Exit code 0 means the launcher succeeded, and the real server is taken
                        // to be a separate process that is still running.
                        if (tempProcess.ExitCode == 0)
                        {
                            // For some Windows services, the started process will be continued by another process;
                            // here we find the corresponding process and write it to the pid file.
                            DebugLog.Log($"[StartService] Process {config.ExecutablePath} was successfully started for '{serviceName}', searching related process...");
                            // Returns the first process with that name. If the launcher was alive
                            // at the earlier ProcessName read, the search uses its live name;
                            // otherwise it uses the configured matcher.
                            var foundPid = GetPidsByProcessName(startWindowsProcessName);
                            // -1 marks "not found", and in that case nothing is written, so the
                            // cache keeps whatever it held before.
                            int writedPid = foundPid ?? -1;
                            if (writedPid != -1)
                            {
                                WritePidToFile(serviceName, writedPid);
                            }

                            // Call PostStartVerifyAsync on the lifecycle handler
                            if (lifecycleHandler != null)
                            {
                                DebugLog.Log($"[StartService] Executing PostStartVerifyAsync for '{serviceName}' via {lifecycleHandler.GetType().Name}");

                                // The exited launcher's Process is passed to the handler, so its
                                // verification can't rely on that process still running.
                                var verifyResult = await lifecycleHandler.PostStartVerifyAsync(config, tempProcess);
                                if (!verifyResult.Success)
                                {
                                    DebugLog.Log($"[StartService] Post-Config verification failed for '{serviceName}': {verifyResult.ErrorMessage}");
                                    await StopServiceAsync(serviceName, forceKill: true);
                                    return verifyResult;
                                }

                                // Re-reads the pid file, which the handler or the name lookup
                                // above may have written. GetValueOrDefault yields 0 when no valid
                                // PID remains, and that 0 is what Ok receives.
                                var delayWritedPid = ReadPidFromFile(serviceName).GetValueOrDefault();
                                DebugLog.Log($"[DelayCheck] Successfully started service '{serviceName}'!");
                                return ServiceOperationResult.Ok(delayWritedPid);
                            }

                            DebugLog.Log($"[StartService] Service '{serviceName}' has no lifecycle handler, checking the handed-over process");
                            // These two names are written even when the lookup finds nothing, in
                            // which case the file holds -1. GetProcessById(-1) fails in later
                            // reads, so that record is cleared as stale.
                            if ("php-cgi".Equals(startWindowsProcessName))
                            {
                                var phpRealPid = GetPidsByProcessName(config.ProcessNameMatcher);
                                WritePidToFile(serviceName, phpRealPid ?? -1);
                            }
                            else if (startWindowsProcessName.Equals("caddy"))
                            {
                                var caddyPid = GetPidsByProcessName(startWindowsProcessName);
                                WritePidToFile(serviceName, caddyPid ?? -1);
                            }

                            return ServiceOperationResult.Ok();
                        }
                        else
                        {
							// The stderr text travels as the second argument, separate from the
							// summary message.
							return ServiceOperationResult.Fail($"Service '{serviceName}' failed to start. Process exit code: {tempProcess.ExitCode}", errorMessage);
                        }
                    }

                    // The process is still running after 1.5 s, so its own PID is tracked. The
                    // exception is php-cgi, whose PID is replaced by a name lookup on the
                    // configured matcher and may end up as -1.
                    var tempProcessId = tempProcess.Id;
                    if ("php-cgi".Equals(tempProcess.ProcessName))
                    {
                        var phpRealPid = GetPidsByProcessName(config.ProcessNameMatcher);
                        tempProcessId = phpRealPid ?? -1;
                    }

                    // The PID is written before verification so that StopServiceAsync on the
                    // failure path below finds the process through the cache.
                    WritePidToFile(serviceName, tempProcessId);

                    // Call PostStartVerifyAsync on the lifecycle handler
                    if (lifecycleHandler != null)
                    {
                        DebugLog.Log($"[StartService] Executing PostStartVerifyAsync for '{serviceName}' via {lifecycleHandler.GetType().Name}");
                        var verifyResult = await lifecycleHandler.PostStartVerifyAsync(config, tempProcess);
                        if (!verifyResult.Success)
                        {
                            DebugLog.Log($"[StartService] Post-Config verification failed for '{serviceName}': {verifyResult.ErrorMessage}, stopping the service");
                            await StopServiceAsync(serviceName, forceKill: true);
                            return verifyResult;
                        }
                    }

                    DebugLog.Log($"[StartService] Successfully started service '{serviceName}' with new process ID: {tempProcess.Id}");
                    // The server runs on and keeps writing to its redirected output: its Process goes on reading those
                    // pipes, so it is not disposed (that would close them under the server).
                    var startedProcess = tempProcess;
                    // Setting the local to null is what keeps the finally block from disposing the
                    // running server's Process.
                    tempProcess = null;
					return ServiceOperationResult.Ok(((int?)startedProcess.Id));
                }
                else
                {
                    DebugLog.Log($"[StartService] Failed to start process for service '{serviceName}'");
					return ServiceOperationResult.Fail($"{LanguageManager.GetTranslatedText("Failed to start service")} '{serviceName}'");
                }
            }
            catch (Exception ex)
            {
                // Faults the stderr completion source. TrySetException does nothing if that source
                // already completed.
                stdOutTcs.TrySetException(ex);
                DebugLog.Log($"[StartService] Exception occurred while starting service '{serviceName}': {ex.ToString()}");
				return ServiceOperationResult.Fail($"[StartService] Exception occurred while starting service '{serviceName}': {ex.Message}\n{stdOut.ToString()}");
            }
			finally
			{
                // Runs on every path. It disposes the child only when the child wasn't handed off
                // above.
                tempProcess?.Dispose();
			}
        }

        // Start a service in an unprivileged user context.
        //
        // The actual spawn goes through `ProcessPrivilegeHelper.RunUnprivilegedAndWait`, which
        // launches the process with a non-elevated token and waits for the launcher within a
        // bounded window. As no direct Process object remains, the long-running server process
        // is located by its process name afterwards.
        private async Task<ServiceOperationResult> StartServiceUnprivilegedAsync(string serviceName, ServiceConfig config, IServiceLifecycleHandler? lifecycleHandler)
        {
            // No pid is written until the launcher returns and a process name lookup succeeds.
            DebugLog.Log($"[StartService] Starting service '{serviceName}' via unprivileged user launch");

            // An empty dictionary becomes null, so the helper receives "no overrides" instead of
            // an empty set.
            var envOverrides = (config.EnvironmentVariables != null && config.EnvironmentVariables.Count > 0)
                ? config.EnvironmentVariables
                : null;

            // Task.Run moves the blocking wait, which can last up to 30 s, off the caller's
            // thread.
            var launchResult = await Task.Run(() => ProcessPrivilegeHelper.RunUnprivilegedAndWait(
                config.ExecutablePath,
                config.Arguments,
                config.WorkingDirectory,
                envOverrides,
                30_000 // 30s cap — covers all registered services' startup windows.
            ));

            if (!launchResult.success)
            {
                DebugLog.Log($"[StartService] Unprivileged launch failed for '{serviceName}' (exit={launchResult.exitCode}): {launchResult.errorMessage}");
                return ServiceOperationResult.Fail($"{LanguageManager.GetTranslatedText("Failed to start service")} '{serviceName}': {launchResult.errorMessage}", launchResult.errorMessage);
            }

            // The helper is a launcher and short-lived; the actual server lives under
            // the child PID and survives the helper's exit. Look it up by process
            // name so downstream service-manager bookkeeping is correct.
            var discoveredPid = GetPidsByProcessName(config.ProcessNameMatcher);
            // The first process found with the matcher name becomes the tracked PID. With several
            // matches, which one is found depends on the platform lookup.
            var effectivePid = discoveredPid ?? -1;
            if (effectivePid != -1)
            {
                WritePidToFile(serviceName, effectivePid);
            }
            else
            {
                DebugLog.Log($"[StartService] Warning: unprivileged '{serviceName}' process '{config.ProcessNameMatcher}' not discoverable by process name after launch.");
            }

            DebugLog.Log($"[StartService] Successfully started service '{serviceName}' via unprivileged user launch; effective PID: {effectivePid}, output: {launchResult.Item3}");
            // The launch counts as a success even when no PID could be found, and the result then
            // carries null instead of -1.
            return ServiceOperationResult.Ok(effectivePid != -1 ? effectivePid : null);
        }

        // Polls until the process has exited or the timeout has elapsed.
        internal static async Task<bool> WaitExitAsync(int processId, TimeSpan timeout)
        {
            // Returns true as soon as the process has exited or no longer exists. It returns false
            // on timeout or on any other error.
            Stopwatch sw = Stopwatch.StartNew();
            // The test hooks replace the clock and the delay. With neither set, a 30 s timeout and
            // 250 ms pauses give about 120 polls.
            TimeSpan Elapsed() => ElapsedProvider?.Invoke() ?? sw.Elapsed;

            while (Elapsed() < timeout)
            {
                try
                {
                    // A fresh handle on each pass, disposed each time, reflects the current state
                    // rather than a cached snapshot.
                    using var p = Process.GetProcessById(processId);
                    if (p.HasExited)
                    {
                        return true;
                    }
                }
                catch (ArgumentException)
                {
                    // An id that no longer exists counts as exited.
                    return true;
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[ProcessWait] Exception while waiting for process {processId} to exit: {ex.Message}");
                    return false;
                }

                // A test's DelayProvider can return a completed task to run the loop without real
                // waiting.
                await (DelayProvider?.Invoke() ?? Task.Delay(250));
            }

            return false;
        }

        // These fields make the wait loop overridable by unit test cases.
        internal static Func<TimeSpan>? ElapsedProvider;
        /// <summary>
        /// Both fields are static, so a test that sets them affects every caller in the process
        /// until it resets them to null.
        /// </summary>
        internal static Func<Task>? DelayProvider;

        // Writes current service process ID to the pid file.
        public void WritePidToFile(string serviceName, int pid)
        {
            // The cache is updated whether or not the write succeeds. A failed write keeps
            // tracking for this session only, and the PID is lost once the manager restarts.
            var pidFilePath = GetPidFilePath(serviceName);
            if (TryWritePidFile(pidFilePath, pid.ToString()))
            {
                _pidCache[serviceName] = pid;
                DebugLog.Log($"[PidFile] Wrote PID {pid} to pid file for '{serviceName}'");
                return;
            }

            DebugLog.Log($"[PidFile] Failed to write PID {pid} to pid file for '{serviceName}'");
            // Don't fail the operation, the process might still be running even without PID file
            _pidCache[serviceName] = pid;
        }

        private void RemovePidFile(string serviceName)
        {
            // The cache entry is cleared even if the delete fails. GetProcessIdForService still
            // reads any leftover file and validates it.
            var pidFilePath = GetPidFilePath(serviceName);
            if (File.Exists(pidFilePath))
            {
                bool deleted = TryDeletePidFile(pidFilePath);
                if (!deleted)
                {
                    DebugLog.Log($"[PidFile] Failed to delete pid file for '{serviceName}'");
                }
            }
            _pidCache[serviceName] = null;

            DebugLog.Log($"[PidFile] Removed pid file for '{serviceName}'");
        }

        /// <summary>
        /// Goes through stop, waits for the service to stop running, then starts it again.
        /// </summary>
        public Task<ServiceOperationResult> RestartServiceAsync(string serviceName) => RestartWindowsServiceAsync(serviceName);

        private async Task<ServiceOperationResult> RestartWindowsServiceAsync(string serviceName)
        {
            DebugLog.Log($"[RestartService] Restarting service '{serviceName}'");

            // A graceful stop comes first. Only if it fails is a forced kill tried. A failed kill
            // is logged, and the restart still continues.
            var stopResult = await StopServiceAsync(serviceName, false);
            if (!stopResult.Success)
            {
                DebugLog.Log($"[RestartService] Stop operation failed for '{serviceName}', reason: {stopResult.ErrorMessage}. Trying to kill process...");
                var killResult = await StopServiceAsync(serviceName, true);
                if (!killResult.Success)
                {
                    DebugLog.Log($"[RestartService] Kill process operation for '{serviceName}' failed, reason: {killResult.ErrorMessage}");
                }
            }

            // Polls once a second for up to 10 s. A service that exits at 2.5 s is seen as stopped
            // on the third check. If it still reports Running after ten checks, the start is
            // attempted anyway.
            for (int i = 0; i < 10; i++)
            {
                await Task.Delay(1000);
                var status = GetServiceStatus(serviceName);
                if (status != ServiceStatus.Running)
                {
                    DebugLog.Log($"[RestartService] Process '{serviceName}' exited after stopped, validation attempt {i + 1}");
                    break;
                }
                DebugLog.Log($"[RestartService] Service '{serviceName}' is still in Running state, attempt {i + 1}/10");
            }

            // The port-conflict check stays on here, so a server still holding its port makes the
            // restart fail with "port is occupied".
            var startResult = await StartServiceAsync(serviceName, false);
            return startResult;
        }

        public void KillService(string serviceName)
        {
            // Fire-and-forget: the method returns before the kill completes, and the result and
            // any exception are discarded.
            _ = StopServiceAsync(serviceName, forceKill: true);
        }

        // Stop the service
        public Task<ServiceOperationResult> StopServiceAsync(string serviceName, bool forceKill = false) => StopWindowsServiceAsync(serviceName, forceKill);

        #pragma warning disable CA1416
        private async Task<ServiceOperationResult> StopWindowsServiceAsync(string serviceName, bool forceKill = false)
        {
            if (!_configs.TryGetValue(serviceName, out var config))
            {
                DebugLog.Log($"[StopService] Service '{serviceName}' not found in configs");
				return ServiceOperationResult.Fail($"{LanguageManager.GetTranslatedText("Service")} '{serviceName}' {LanguageManager.GetTranslatedText("Not found")}");
            }

            DebugLog.Log($"[StopService] Stopping service '{serviceName}' (forceKill: {forceKill})");

            // A cache entry that exists is used as is, even when it holds null. The pid file is
            // read only when the cache has no entry for the name.
            var windowsProcessId = _pidCache.TryGetValue(serviceName, out var cachedId) ? cachedId : ReadPidFromFile(serviceName);
	
            // This flag is shared by the shutdown-event wait and the three strategies. Only a true
            // value removes the pid file and returns Ok.
            bool stopped = false;

            // Graceful shutdown handoff for MySQL-family servers: signal the shutdown event
            // of the hosting executable and wait (bounded at 30s) for it to exit on its own,
            // so the database is closed cleanly before any forced termination.
            if (!forceKill && windowsProcessId is not null &&
                (MySqlShutdownEvent.IsMySqlFamily(config.ServiceType) || MySqlShutdownEvent.IsMySqlFamily(config.Name)))
            {
                // Attempted only for a graceful stop with a known PID. If the event can't be
                // signalled, control goes straight to the stop executable.
                var sig = MySqlShutdownEvent.TrySignal(windowsProcessId.Value);
                if (sig.Signaled)
                {
                    DebugLog.Log($"[StopService] Signaled {sig.EventName} for MySQL-family service '{serviceName}'. Waiting up to 30s for the exe's own shutdown path to run.");
                    // Waits up to 30 s for the server's own shutdown. A timeout leaves stopped
                    // false, so the later strategies still run.
                    stopped = await WaitExitAsync(windowsProcessId.Value, TimeSpan.FromSeconds(30));
                    if (!stopped)
                    {
                        DebugLog.Log($"[StopService] {serviceName} did not exit within 30s of shutdown event; falling back to stop executable / SIGKILL.");
                    }
                }
            }

            // Strategy 1: Call its stop executable
            if (!stopped && !forceKill && !String.IsNullOrEmpty(config.StopExecutablePath))
            {
                // Use the resolver if available (deferred from startup), otherwise fall back to eager value
                var stopArgs = config.StopArgumentsResolver?.Invoke() ?? config.StopArguments;

                // Skipped when forceKill is true or no stop executable is configured.
                DebugLog.Log($"[StopService] Stopping service '{serviceName}' via stop process");

                // A server that was launched unprivileged by an elevated manager on macOS or Linux
                // is stopped as the same user. For example, the stop executable runs as: runuser
                // -u <user> -- "<stop path>" <stop args>.
                bool stopAsUser = config.RunUnprivileged && !OperatingSystem.IsWindows() && ProcessPrivilegeHelper.IsElevated;
                // The stop working directory defaults to the service's working directory.
                var stopExeStartInfo = new ProcessStartInfo()
                {
                    FileName = stopAsUser ? "runuser" : config.StopExecutablePath,
                    Arguments = stopAsUser ? $"-u {ProcessPrivilegeHelper.UnprivilegedUser} -- \"{config.StopExecutablePath}\" {stopArgs}" : stopArgs,
                    WorkingDirectory = config.StopWorkingDirectory ?? config.WorkingDirectory,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };

                try
                {
                    using Process? exitProcess = Process.Start(stopExeStartInfo);
                    // Process.Start can return null without throwing. In that case nothing is
                    // waited on, and stopped stays false.
                    if (exitProcess is not null)
                    {
                        // The stop executable gets 15 s. The wait runs on a pool thread so the
                        // caller isn't blocked.
                        await Task.Run(() => exitProcess.WaitForExit(15000));
                        if (exitProcess.HasExited)
                        {
                            DebugLog.Log($"[StopService] Stop executable for '{serviceName}' exited with code: {exitProcess.ExitCode}");

                            // The service's process may be continued by another process, so after the
                            // stop executable exits we check the target process by its process id.
                            if (windowsProcessId is not null)
                            {
                                try
                                {
                                    // Counts as stopped only if the tracked PID has exited or no
                                    // longer exists. A stop executable that exits cleanly while
                                    // the server keeps running leaves stopped false, which hands
                                    // over to Strategy 2.
                                    var expectedProcess = Process.GetProcessById(windowsProcessId.Value);
                                    if (expectedProcess.HasExited)
                                    {
                                        stopped = true;
                                    }
                                }
                                catch (ArgumentException)
                                {
                                    // Process no exists
                                    stopped = true;
                                }
                            }
                            // Without a known process id, no remaining process with the service's
                            // name means the service is stopped.
                            else if (!Process.GetProcessesByName(config.ProcessNameMatcher).Any())
                            {
                                stopped = true;
                            }
                        }
                        else
                        {
                            DebugLog.Log($"[StopService] Stop executable for '{serviceName}' did not exit (timed out), killing...");
                            // This kills only the hung stop executable, not the service. stopped
                            // stays false.
                            exitProcess.Kill();
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[StopService] Error executing stop process for '{serviceName}': {ex.Message}");
                }
            }

            // Strategy 2: Kill the process by process ID
            if (!stopped && windowsProcessId is not null)
            {
                try
                {
                    // Kills the tracked PID directly. Unlike Strategy 3, no name or path check
                    // happens here.
                    var process = Process.GetProcessById(windowsProcessId.Value);
                    if (!process.HasExited)
                    {
                        // MySQL-family servers reaching this point get a logged warning, because a
                        // hard kill skips the server's own shutdown.
                        if (MySqlShutdownEvent.IsMySqlFamily(config.ServiceType) || MySqlShutdownEvent.IsMySqlFamily(config.Name))
                        {
                            DebugLog.Log($"[StopService] WARNING: Force-terminating '{serviceName}' via Kill(entireProcessTree=true). The MySQL-family exe's own shutdown path did NOT run (either the event was absent or the exe wedged). If any InnoDB tables are in use at this moment, recovery will be required on next start. Please report repeatability at https://tracker.example/issues.");
                        }

                        DebugLog.Log($"[StopService] Killing process '{process.ProcessName}' (PID: {windowsProcessId}) for service '{serviceName}'");
                        // Kill(true) ends the process together with its child processes. It then
                        // waits up to 5 s, and stopped reflects whether the process has actually
                        // exited.
                        process.Kill(true);
                        process.WaitForExit(5000);
                        stopped = process.HasExited;
                    }
                    else
                    {
                        DebugLog.Log($"[StopService] Process with PID {windowsProcessId} for '{serviceName}' has already exited");
                        stopped = true;
                    }
                }
                catch (ArgumentException)
                {
                    DebugLog.Log($"[StopService] Process with PID {windowsProcessId} for '{serviceName}' not found (already terminated)");
                    stopped = true;
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[StopService] Error terminating process with PID {windowsProcessId} for '{serviceName}': {ex.Message}");
                }
            }

            // Strategy 3: Force kill by process name if still not stopped
            if (!stopped && forceKill)
            {
                // Runs only when forceKill is true and the earlier strategies failed. It targets
                // every process with the matcher name, so it also covers a hand-off process the
                // pid file never recorded.
                DebugLog.Log($"[StopService] Force killing service '{serviceName}' by process name '{config.ProcessNameMatcher}'");

                // An empty result counts as already stopped.
                var processes = Process.GetProcessesByName(config.ProcessNameMatcher);
                if (!processes.Any())
                {
                    DebugLog.Log($"[StopService] No processes found by name '{config.ProcessNameMatcher}'! Service '{serviceName}' has already exited");
                    stopped = true;
                }
                else
                {
                    foreach (var process in processes)
                    {
                        try
                        {
                            // Skips same-named processes that fail the ownership check, such as a
                            // copy of the server installed outside the root path.
                            if (!IsVelraNoProcess(process, config))
                            {
                                DebugLog.Log($"[StopService] Skipping process {process.Id} named '{config.ProcessNameMatcher}', not owned by service '{serviceName}'");
                                continue;
                            }

                            DebugLog.Log($"[StopService] Killing process {process.ProcessName} (PID: {process.Id}) with name matching '{config.ProcessNameMatcher}'");
                            process.Kill(true);
                            process.WaitForExit(2000);
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Log($"[StopService] Error force killing process {process.Id} with process name matching '{config.ProcessNameMatcher}': {ex.Message}");
                        }
                        finally
                        {
                            process.Dispose();
                        }
                    }

                    // The final check counts only owned processes. Same-named foreign processes
                    // that survive don't stop this from counting as success.
                    stopped = !Process.GetProcessesByName(config.ProcessNameMatcher).Any(p => IsVelraNoProcess(p, config));
                }
            }

            // On success the pid file and the cache entry are cleared. On failure both stay, so a
            // later stop can try again with the same PID.
            if (stopped)
            {
                RemovePidFile(serviceName);
                DebugLog.Log($"[StopService] Successfully stopped service '{serviceName}'");
                return ServiceOperationResult.Ok();
            }

			DebugLog.Log($"[StopService] Failed to stop service '{serviceName}'");
			return ServiceOperationResult.Fail($"{LanguageManager.GetTranslatedText("Failed to stop service")} '{serviceName}'\n{LanguageManager.GetTranslatedText("Please try manually killing the process")}");
		}
        #pragma warning restore CA1416

        // Get the current status of the service
        public ServiceStatus GetServiceStatus(string serviceName)
        {
            // Unknown is returned only for an unconfigured name. Every other path ends in Running
            // or Stopped.
            if (!_configs.TryGetValue(serviceName, out var config))
            {
                DebugLog.Log($"[ServiceStatus] Service '{serviceName}' not found in configs");
                return ServiceStatus.Unknown;
            }

            // 1. Check the tracked PID
            var trackedPid = _pidCache.TryGetValue(serviceName, out var cachedId) ? cachedId : ReadPidFromFile(serviceName);
            // A tracked PID decides the result directly when it can be inspected. A name mismatch
            // or a missing process yields Stopped without trying the other methods.
            if (trackedPid.HasValue)
            {
                try
                {
                    var process = Process.GetProcessById(trackedPid.Value);
                    // A live process with the wrong kernel name means the PID was reused, so the
                    // stale record is removed and the service reports Stopped.
                    if (!process.HasExited && NameOf(process).Equals(config.ProcessNameMatcher, StringComparison.OrdinalIgnoreCase))
                    {
                        return ServiceStatus.Running;
                    }

                    DebugLog.Log($"[ServiceStatus] PID {trackedPid.Value} for '{serviceName}' belongs to '{process.ProcessName}', expected '{config.ProcessNameMatcher}', clearing stale state");
                    RemovePidFile(serviceName);
                    return ServiceStatus.Stopped;
                }
                catch (ArgumentException)
                {
                    DebugLog.Log($"[ServiceStatus] PID {trackedPid.Value} for '{serviceName}' no longer exists");
                    RemovePidFile(serviceName);
                    return ServiceStatus.Stopped;
                }
                catch (Exception ex)
                {
                    // Other errors, such as denied access, fall through to the search by name
                    // instead of deciding the status.
                    DebugLog.Log($"[ServiceStatus] Error checking PID {trackedPid.Value} for '{serviceName}': {ex.Message}, falling back to process lookup");
                }
            }

            // 2. Look for an owned process by name
            var processes = Process.GetProcessesByName(config.ProcessNameMatcher);
            // The first live owned process wins, and every inspected handle is disposed in the
            // finally block.
            bool found = false;
            int? foundPid = null;
            foreach (var process in processes)
            {
                try
                {
                    if (!process.HasExited)
                    {
                        // The ownership check keeps a same-named server from another installation
                        // from being reported as this service.
                        if (IsVelraNoProcess(process, config))
                        {
                            found = true;
                            foundPid = process.Id;
                            DebugLog.Log($"[ServiceStatus] Service '{serviceName}' found running with PID: {process.Id}");
                            break;
                        }

                        DebugLog.Log($"[ServiceStatus] Process {process.Id} named '{config.ProcessNameMatcher}' is not owned by service '{serviceName}'");
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[ServiceStatus] Error inspecting process {process.Id} for '{config.ProcessNameMatcher}': {ex.Message}");
                }
                finally
                {
                    process.Dispose();
                }
            }

            // An owned but untracked process is written to the pid file so that the next status or
            // stop call finds it directly.
            if (found && foundPid.HasValue)
            {
                DebugLog.Log($"[ServiceStatus] Service '{serviceName}' is running but was not tracked, recording PID {foundPid.Value} to pid file");
                WritePidToFile(serviceName, foundPid.Value);
                return ServiceStatus.Running;
            }

            // 3. Probe the service port
            var port = config.GetEffectivePort();
            // With no port configured, reaching this point means Stopped.
            if (port.HasValue)
            {
                try
                {
                    using var client = new TcpClient();
                    // A 200 ms connect attempt to localhost. A refused connection throws and is
                    // swallowed, and a timeout skips this block; both end in Stopped.
                    var connectResult = client.BeginConnect("127.0.0.1", port.Value, null, null);
                    // An open port alone doesn't make the service Running. It still needs an owned
                    // process, found either as the port's owner or by name.
                    if (connectResult.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(200)))
                    {
                        client.EndConnect(connectResult);
                        DebugLog.Log($"[ServiceStatus] Service '{serviceName}' port {port.Value} is open");

                        // If the port owner is found and alive, it decides the result. An owner
                        // that has exited falls through to the search by name.
                        var portPid = ProcessManager.GetProcessIdByPort(port.Value);
                        if (portPid.HasValue)
                        {
                            try
                            {
                                var portProcess = Process.GetProcessById(portPid.Value);
                                // An owner process that doesn't pass the ownership check makes the
                                // service report Stopped even though the port is open.
                                if (!portProcess.HasExited)
                                {
                                    if (IsVelraNoProcess(portProcess, config))
                                    {
                                        DebugLog.Log($"[ServiceStatus] Service '{serviceName}' port owner PID {portPid.Value} verified, recording to pid file");
                                        WritePidToFile(serviceName, portPid.Value);
                                        return ServiceStatus.Running;
                                    }

                                    DebugLog.Log($"[ServiceStatus] Service '{serviceName}' port {port.Value} is held by PID {portPid.Value}, which does not belong to service '{serviceName}'");
                                    return ServiceStatus.Stopped;
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLog.Log($"[ServiceStatus] Error checking port owner PID {portPid.Value} for '{serviceName}': {ex.Message}");
                            }
                        }

                        // This second search by name uses the platform-specific lookup, which can
                        // find processes that GetProcessesByName missed above.
                        var namePid = GetPidsByProcessName(config.ProcessNameMatcher);
                        if (namePid.HasValue)
                        {
                            try
                            {
                                var nameProcess = Process.GetProcessById(namePid.Value);
                                if (!nameProcess.HasExited && IsVelraNoProcess(nameProcess, config))
                                {
                                    DebugLog.Log($"[ServiceStatus] Service '{serviceName}' verified by process name lookup, recording PID {namePid.Value} to pid file");
                                    WritePidToFile(serviceName, namePid.Value);
                                    return ServiceStatus.Running;
                                }
                            }
                            catch (Exception ex)
                            {
                                DebugLog.Log($"[ServiceStatus] Error checking process by name for '{serviceName}': {ex.Message}");
                            }
                        }

                        // An open port with no owned process counts as Stopped, so the port
                        // belongs to something else.
                        DebugLog.Log($"[ServiceStatus] Port {port.Value} is open but no process owned by '{serviceName}' was found");
                        return ServiceStatus.Stopped;
                    }
                }
                catch
                {
                }
            }

            // Reached when the tracked PID couldn't be inspected, no owned process was found, and
            // the port was closed, timed out or not configured.
            return ServiceStatus.Stopped;
        }

        // Get detailed status of the service, return ProcessId if service is bound, otherwise return null.
        public int? GetProcessIdForService(string serviceName)
        {
            // 1. First check cache
            if (_pidCache.TryGetValue(serviceName, out var cachedId) && cachedId.HasValue)
            {
                // The cached PID is trusted only while its process is alive and its kernel name
                // matches. An unconfigured service name fails this test and its cache entry is
                // cleared.
                try
                {
                    var process = Process.GetProcessById(cachedId.Value);
                    if (!process.HasExited && _configs.TryGetValue(serviceName, out var serviceConfig) &&
                        NameOf(process).Equals(serviceConfig.ProcessNameMatcher, StringComparison.OrdinalIgnoreCase))
                    {
                        DebugLog.Log($"[GetPID] Found PID {cachedId.Value} from cache for service '{serviceName}'");
                        return cachedId.Value;
                    }
                    else
                    {
                        // Clearing only the cache here lets the file check below reconsider the
                        // PID. ReadPidFromFile deletes the file if the PID is stale.
                        DebugLog.Log($"[GetPID] Cached PID {cachedId.Value} for '{serviceName}' no longer valid, clearing cache");
                        _pidCache[serviceName] = null;
                    }
                }
                catch (ArgumentException)
                {
                    DebugLog.Log($"[GetPID] Cached PID {cachedId.Value} for '{serviceName}' no longer exists");
                    _pidCache[serviceName] = null;
                }
                catch (Exception ex)
                {
                    // Other errors keep the cached value, and control moves on to the pid file.
                    DebugLog.Log($"[GetPID] Error checking cached PID {cachedId.Value} for '{serviceName}': {ex.Message}");
                }
            }

            // 2. Second check PID file
            var filePid = ReadPidFromFile(serviceName);
            // A PID that passes validation in the file is copied back into the cache.
            if (filePid.HasValue)
            {
                DebugLog.Log($"[GetPID] Found PID {filePid.Value} from pid file for service '{serviceName}'");
                _pidCache[serviceName] = filePid.Value;
                return filePid.Value;
            }

            DebugLog.Log($"[GetPID] No PID found for service '{serviceName}'");
            // Records the absence of a PID, so later cache reads see an explicit null.
            _pidCache[serviceName] = null;
            return null;
        }

        // Refresh the status of the services bound to velraNo.
        public Task RefreshAllServiceStatusAsync()
        {
            // With no service list the refresh returns at once, leaving the running flag and the
            // row states unchanged.
            if (AppSettings.Instance.AllServices == null)
            {
                DebugLog.Log("[RefreshServiceStatus] No services found in AllServices");
                return Task.CompletedTask;
            }

            // The flag is reset first and set again only when a row is found running, so it ends
            // true only if at least one service is running.
            AppSettings.Instance.IsServiceRunning = false;

            try
            {
                DebugLog.Log($"[RefreshServiceStatus] Refreshing status for {AppSettings.Instance.AllServices.Count} system service(s)");

                // Collects the rows that are written to the database in one batch.
                var changedServices = new List<VelraNo.Models.ServiceItemModel>();

                foreach (var service in AppSettings.Instance.AllServices)
                {
                    // Rows that aren't services keep their state and are never written back.
                    if (!service.IsService)
                    {
                        continue;
                    }

                    // Rows that are uninstalled or disabled are forced to Stopped/N/A. They are
                    // queued for writing only when a field actually changes.
                    if (!service.IsInstalled || !service.IsEnabled)
                    {
                        if (service.State != "Stopped" || service.Pid != "N/A")
                        {
                            service.Pid = "N/A";
                            service.State = "Stopped";
                            changedServices.Add(service);
                            DebugLog.Log($"[RefreshServiceStatus] Service '{service.DisplayName ?? service.ServiceName}' is not installed or disabled, set to Stopped state");
                        }
                        continue;
                    }

                    // Only process services that are installed
                    if (string.IsNullOrEmpty(service.DisplayName))
                    {
                        // Rows without a display name are skipped, because status lookups go by
                        // display name.
                        DebugLog.Log($"[RefreshServiceStatus] Service '{service.ServiceName}' has no service manager name, Service ID: {service.Version}, verifying just is a version mapping name");
                        continue;
                    }

                    // Both the status lookup and the PID lookup use the row's display name as the
                    // service name.
                    if (ServiceManager.GetServiceStatus(service.DisplayName) == ServiceStatus.Running)
                    {
                        var pidResult = ServiceManager.GetProcessIdForService(service.DisplayName);
                        service.Pid = pidResult.HasValue ? pidResult.Value.ToString() : "N/A";
                        service.State = "Running";

                        AppSettings.Instance.IsServiceRunning = true;
                    }
                    else
                    {
                        service.Pid = "N/A";
                        service.State = "Stopped";
                    }
                    // Every installed, enabled row with a display name is queued here, whether or
                    // not its state changed.
                    changedServices.Add(service);
                }

                // Only update services that are changed to database
                if (changedServices.Count > 0)
                {
                    try
                    {
                        DebugLog.Log($"[RefreshServiceStatus] Batch updating {changedServices.Count} changed service(s) to database");
                        // A failed database write is only logged. The refresh still completes and
                        // the message below is still sent.
                        DatabaseHelper.BatchUpdateServiceStatus(changedServices);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"[RefreshServiceStatus] Failed to batch update changed services: {ex.Message}");
                    }
                }

                DebugLog.Log("[RefreshServiceStatus] Successfully completed service status refresh");
                
                // Sent after the rows and the database have been updated. The sender is held
                // through a WeakReference, so receivers that keep the message don't keep this
                // manager alive.
                WeakReferenceMessenger.Default.Send(new ServiceRefreshChangedMessage
                {
                    Sender = new WeakReference(this),
                });
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[RefreshServiceStatus] Error refreshing service status: {ex.ToString()}");
            }

            // All the work is synchronous, so a completed task is returned.
            return Task.CompletedTask;
        }

        private static bool TryGetConfigProcessor(ServiceConfig config, out string serviceKey, out string serviceVersion)
        {
            // Both out values start as defaults, so a false result still leaves them set: an empty
            // key and the config's version, or "" when it has none.
            serviceKey = "";
            serviceVersion = config.Version ?? "";

            // The type is normalised, so " HTTPD " becomes "httpd", which maps to key
            // Constants.APACHE.
            var serviceType = config.ServiceType?.Trim().ToLowerInvariant() ?? "";

            // Map service type to service key for registered config processors
            if (serviceType == "caddy" || serviceType == "frankenphp" ||
                serviceType == "httpd" || serviceType == "nginx" || serviceType == "mysql" ||
                serviceType == "mariadb" || serviceType == "postgresql" || serviceType == "php")
            {
                // Types in this list need a non-empty version. "mysql" with no version yields
                // false, and no config is generated.
                serviceKey = serviceType == "httpd" ? VelraNo.Constants.APACHE : serviceType;
                return !string.IsNullOrEmpty(serviceVersion);
            }

            // the AI gateway's conf file (its ports), written by AiGatewayConfHelper
            if (serviceType == VelraNo.Constants.AIGATEWAY)
            {
                // The AI gateway type succeeds without a version.
                serviceKey = serviceType;
                return true;
            }

            // Fallback: try to detect by service name
            var serviceName = config.Name.Trim().ToLowerInvariant();
            // The match on the name succeeds for these four names even when the version is empty.
            switch (serviceName)
            {
                case "caddy":
                    serviceKey = "caddy";
                    return true;
                case "nginx":
                    serviceKey = "nginx";
                    return true;
                case "redis":
                    serviceKey = "redis";
                    return true;
                case "ollama":
                    serviceKey = "ollama";
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Releases nothing; it only logs. Process objects handed off after a start aren't tracked
        /// here.
        /// </summary>
        public void Dispose()
        {
            DebugLog.Log("[ServiceManager] Service manager disposing");
        }

        // Verify if the given process is actually part of VelraNo by checking:
        // 1. Executable path equals the configured actual executable path
        // 2. Executable path lies under the VelraNo root directory
        private bool IsVelraNoProcess(Process process, ServiceConfig config)
        {
            // Any unexpected error means "not owned", so a process that can't be inspected is
            // never killed in Strategy 3 or recorded by status checks.
            try
            {
                // The kernel name must match first. Only then do the path checks apply.
                if (!NameOf(process).Equals(config.ProcessNameMatcher, StringComparison.OrdinalIgnoreCase))
                {
                    DebugLog.Log($"[ProcessVerify] Process '{process.ProcessName}' does not match expected name '{config.ProcessNameMatcher}'");
                    return false;
                }

                string? executablePath = null;
                try
                {
                    // Reading MainModule can throw for a process the manager may not inspect. That
                    // counts as not owned.
                    executablePath = process.MainModule?.FileName;
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[ProcessVerify] Cannot get main module for process {process.Id}: {ex.Message}");
                    return false;
                }

                if (string.IsNullOrEmpty(executablePath))
                {
                    DebugLog.Log($"[ProcessVerify] Main module is not set for process {process.Id}");
                    // Only on Linux does an empty main module reject the process. On other systems
                    // such a process is accepted without a path check.
                    return !OperatingSystem.IsLinux(); // on Linux: a process that has exited (zombie), no row's server
                }

                if (!string.IsNullOrEmpty(config.ActualExecutablePath))
                {
                    // When an exact executable path is configured, it is the only test used, and
                    // the root-path rule is not consulted.
                    bool exactMatch = executablePath.Equals(config.ActualExecutablePath, StringComparison.OrdinalIgnoreCase);
                    if (exactMatch)
                    {
                        DebugLog.Log($"[ProcessVerify] Process verified by ActualExecutablePath: {executablePath}");
                        return true;
                    }
                    else
                    {
                        DebugLog.Log($"[ProcessVerify] Process path '{executablePath}' does not match ActualExecutablePath '{config.ActualExecutablePath}'");
                        return false;
                    }
                }

                if (!string.IsNullOrEmpty(_velraNoRootPath))
                {
                    // A case-insensitive string prefix test on the full executable path.
                    bool pathMatch = executablePath.StartsWith(_velraNoRootPath, StringComparison.OrdinalIgnoreCase);
                    if (pathMatch)
                    {
                        DebugLog.Log($"[ProcessVerify] Process verified by VelraNo root path: {executablePath}");
                        return true;
                    }
                    else
                    {
                        DebugLog.Log($"[ProcessVerify] Process path '{executablePath}' not under VelraNo root '{_velraNoRootPath}'");
                        return false;
                    }
                }

                // With neither an exact path nor a root configured, a matching name is enough.
                DebugLog.Log("[ProcessVerify] No ActualExecutablePath or VelraNo root configured, accepting process");
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[ProcessVerify] Error verifying process: {ex.Message}");
                return false;
            }
        }

        // The process's name as the kernel knows it: on Linux /proc/<pid>/comm (what pgrep -x matches), since
        // ProcessName comes from the command line, which servers such as nginx rewrite ("nginx: master process …").
        private static string NameOf(Process process)
        {
            // Only IOException, such as reading comm after the process has exited, falls back to
            // ProcessName. Other exceptions reach the caller.
            try
            {
                if (OperatingSystem.IsLinux())
                {
                    // The kernel caps comm at 15 characters, so a longer matcher is compared
                    // against the truncated name.
                    return File.ReadAllText($"/proc/{process.Id}/comm").Trim();
                }
            }
            catch (IOException)
            {
            }

            // On Windows and macOS the name always comes from Process.ProcessName.
            return process.ProcessName;
        }

        // Get the process id of the specified process name.
        public static int? GetPidsByProcessName(string processName)
        {
            // A null or blank name returns null without any process lookup.
            if (string.IsNullOrWhiteSpace(processName))
            {
                DebugLog.Log($"[Process By Name] Process name is empty or null");
                return null;
            }

            try
            {
                // Each platform branch returns a single PID, the first match it finds, or null.
                // Errors below this point are logged and turned into null.
                if (OperatingSystem.IsWindows())
                {
                    return FindWindowsProcessByName(processName);
                }
                else if (OperatingSystem.IsMacOS())
                {
                    return FindMacOSProcessByName(processName);
                }
                else if (OperatingSystem.IsLinux())
                {
                    return FindLinuxProcessByName(processName);
                }
                else
                {
                    DebugLog.Log($"[Process By Name] Unsupported platform, using generic method");
                    return FindGenericProcessByName(processName);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[Process By Name] Error finding process '{processName}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Returns the first element of GetProcessesByName, whose order .NET doesn't define, and
        /// disposes every handle.
        /// </summary>
        private static int? FindWindowsProcessByName(string processName)
        {
            // GetProcessesByName expects a name without the extension, so "php-cgi.exe" becomes
            // "php-cgi". Replace removes ".exe" wherever it occurs.
            processName = processName.Replace(".exe", "", StringComparison.OrdinalIgnoreCase);

            try
            {
                var processes = Process.GetProcessesByName(processName);
                if (processes.Length > 0)
                {
                    // The id is read before disposal because a disposed Process no longer exposes
                    // it.
                    var targetProcess = processes[0];
                    var pid = targetProcess.Id;

                    foreach (var process in processes)
                    {
                        process.Dispose();
                    }

                    DebugLog.Log($"[Windows Process By Name] Found process '{processName}' with PID: {pid} ({processes.Length} matching processes)");
                    return pid;
                }
                else
                {
                    DebugLog.Log($"[Windows Process By Name] Process '{processName}' not found using Process.GetProcessesByName");
                    return null;
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[Windows Process By Name] Error finding process '{processName}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Tries pgrep first, then a parse of ps output. An exception falls back to the generic
        /// .NET lookup.
        /// </summary>
        private static int? FindMacOSProcessByName(string processName)
        {
            try
            {
                var processInfo = new ProcessStartInfo
                {
                    FileName = "/usr/bin/pgrep",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                // -x requires the whole process name to match, so "php" doesn't match "php-fpm".
                processInfo.ArgumentList.Add("-x");
                processInfo.ArgumentList.Add(processName);

                using (var process = Process.Start(processInfo))
                {
                    if (process != null)
                    {
                        // Reading to the end before waiting keeps pgrep from blocking on a full
                        // output pipe.
                        var output = process.StandardOutput.ReadToEnd().Trim();
                        process.WaitForExit(1000);

                        // With several matches pgrep prints one PID per line, TryParse on the
                        // whole output fails, and the ps fallback below runs instead.
                        if (process.ExitCode == 0 && int.TryParse(output, out int pid))
                        {
                            DebugLog.Log($"[macOS Process By Name] Found process '{processName}' with PID: {pid}");
                            return pid;
                        }
                    }
                }

                DebugLog.Log($"[macOS Process By Name] Process '{processName}' not found");
                // Reached both when nothing matched and when several did.
                return FindMacOSProcessByNameFallback(processName);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[macOS Process By Name] Error finding process '{processName}': {ex.Message}");
                return FindGenericProcessByName(processName);
            }
        }

        /// <summary>
        /// Scans "pid comm" lines from ps and returns the first line whose command file name
        /// matches.
        /// </summary>
        private static int? FindMacOSProcessByNameFallback(string processName)
        {
            try
            {
                var processInfo = new ProcessStartInfo
                {
                    FileName = "/bin/ps",
                    Arguments = "-axo pid,comm",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(processInfo))
                {
                    if (process != null)
                    {
                        var output = process.StandardOutput.ReadToEnd();
                        process.WaitForExit(2000);

                        // The header line "PID COMM" can't produce a result because its first
                        // field is not a number.
                        var lines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                        foreach (var line in lines)
                        {
                            // For example, "  812 /usr/local/bin/nginx" splits into "812" and
                            // "/usr/local/bin/nginx".
                            var parts = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length >= 2)
                            {
                                // The path is reduced to its file name before comparison. It is
                                // compared both with the requested name and with that name minus
                                // its extension, so "nginx" matches a request for "nginx.exe".
                                var fileName = Path.GetFileName(parts[1]);
                                if (fileName.Equals(processName, StringComparison.OrdinalIgnoreCase) ||
                                    fileName.Equals(Path.GetFileNameWithoutExtension(processName), StringComparison.OrdinalIgnoreCase))
                                {
                                    if (int.TryParse(parts[0], out int pid))
                                    {
                                        DebugLog.Log($"[macOS Fallback] Found process '{processName}' with PID: {pid}");
                                        return pid;
                                    }
                                }
                            }
                        }
                    }
                }

                DebugLog.Log($"[macOS Fallback] Process '{processName}' not found");
                return null;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[macOS Fallback] Error finding process '{processName}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// pgrep -x matches the kernel comm name, the same name NameOf reads on Linux. Only the
        /// first PID listed is used.
        /// </summary>
        private static int? FindLinuxProcessByName(string processName)
        {
            try
            {
                var processInfo = new ProcessStartInfo
                {
                    FileName = "/usr/bin/pgrep",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                // -x requires an exact name match, not a substring.
                processInfo.ArgumentList.Add("-x");
                processInfo.ArgumentList.Add(processName);

                using (var process = Process.Start(processInfo))
                {
                    if (process != null)
                    {
                        var output = process.StandardOutput.ReadToEnd().Trim();
                        process.WaitForExit(1000);

                        // With several matches, only the first line is parsed. "1203\n1207" yields
                        // 1203.
                        if (process.ExitCode == 0 && int.TryParse(output.Split('\n')[0].Trim(), out int pid))
                        {
                            DebugLog.Log($"[Linux Process By Name] Found process '{processName}' with PID: {pid}");
                            return pid;
                        }
                    }
                }

                DebugLog.Log($"[Linux Process By Name] Process '{processName}' not found with pgrep");
                // pidof is tried only when pgrep finds nothing or doesn't exit with code 0.
                return FindLinuxProcessByNameFallback(processName);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[Linux Process By Name] Error finding process '{processName}': {ex.Message}");
                return FindGenericProcessByName(processName);
            }
        }

        /// <summary>
        /// Found through PATH, unlike the absolute path used for pgrep. A failure to start it is
        /// caught and returns null.
        /// </summary>
        private static int? FindLinuxProcessByNameFallback(string processName)
        {
            try
            {
                var processInfo = new ProcessStartInfo
                {
                    FileName = "pidof",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                // -s makes pidof print a single PID, so the whole output parses as one number.
                processInfo.ArgumentList.Add("-s");
                processInfo.ArgumentList.Add(processName);

                using (var process = Process.Start(processInfo))
                {
                    if (process != null)
                    {
                        var output = process.StandardOutput.ReadToEnd().Trim();
                        process.WaitForExit(1000);

                        if (process.ExitCode == 0 && int.TryParse(output, out int pid))
                        {
                            DebugLog.Log($"[Linux Process By Name] Found process '{processName}' with PID: {pid} using pidof");
                            return pid;
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[Linux Fallback] Error finding process '{processName}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Uses only .NET APIs, so it also serves as the fallback after the macOS and Linux tool
        /// lookups throw.
        /// </summary>
        private static int? FindGenericProcessByName(string processName)
        {
            // Removes ".exe" so a name written for Windows can still match a name without the
            // extension.
            var processNameWithoutExt = processName.Replace(".exe", "", StringComparison.OrdinalIgnoreCase);

            try
            {
                // A failure of this lookup is ignored, and the full scan below is tried instead.
                var processes = Process.GetProcessesByName(processNameWithoutExt);
                if (processes.Length > 0)
                {
                    var pid = processes[0].Id;

                    foreach (var process in processes)
                    {
                        process.Dispose();
                    }

                    DebugLog.Log($"[Generic Process By Name] Found process '{processNameWithoutExt}' with PID: {pid}");
                    return pid;
                }
            }
            catch
            {
            }

            try
            {
                // Compares ProcessName for every process in the system. Per-process errors, such
                // as one exiting mid-scan, are skipped.
                var allProcesses = Process.GetProcesses();
                foreach (var process in allProcesses)
                {
                    try
                    {
                        if (process.ProcessName.Equals(processNameWithoutExt, StringComparison.OrdinalIgnoreCase))
                        {
                            var pid = process.Id;

                            // Every handle from the scan is disposed before returning the match,
                            // and the id was copied out first.
                            foreach (var p in allProcesses)
                            {
                                p.Dispose();
                            }

                            DebugLog.Log($"[Generic Process By Name] Found process '{processNameWithoutExt}' with PID: {pid} by iterating");
                            return pid;
                        }
                    }
                    catch
                    {
                    }
                }

                foreach (var process in allProcesses)
                {
                    process.Dispose();
                }

                DebugLog.Log($"[Generic Process By Name] Process '{processNameWithoutExt}' not found");
                return null;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[Generic Process By Name] Error finding process '{processName}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Underscores become hyphens and the name is lowercased, so "PHP_FCGI" maps to
        /// "php-fcgi.pid". Names that differ only in that way share one file.
        /// </summary>
        private string GetPidFilePath(string serviceName) => Path.Combine(_tmpPath, serviceName.Replace("_", "-").ToLower() + ".pid");

        // Retries file read/write operations to reduce error noise while still ensuring
        // critical file access works when available.
        private string? TryReadPidFile(string pidFilePath, int maxRetries = 3, int delayMs = 100)
        {
            // Up to three attempts 100 ms apart, and only IOException is retried. With the
            // defaults, an IOException on the third attempt fails the filter and falls to the
            // general catch, returning null.
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                try
                {
                    // Returns the raw text. ReadPidFromFile's int.TryParse tolerates surrounding
                    // whitespace such as a trailing newline.
                    return File.ReadAllText(pidFilePath);
                }
                catch (IOException ex) when (attempt < maxRetries - 1)
                {
                    DebugLog.Log($"[PidFile] File access failed (attempt {attempt + 1}/{maxRetries}): {pidFilePath} - {ex.Message}");
                    // Thread.Sleep blocks the calling thread, for at most 200 ms in total with the
                    // defaults.
                    Thread.Sleep(delayMs);
                    continue;
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[PidFile] Unexpected error reading pid file {pidFilePath}: {ex.Message}");
                    return null;
                }
            }

            // Reached only when maxRetries is zero or less, so the loop body never runs.
            DebugLog.Log($"[PidFile] Failed to read pid file {pidFilePath} after {maxRetries} attempts");
            return null;
        }

        /// <summary>
        /// Same retry rules as the read: three attempts, 100 ms apart. File.WriteAllText replaces
        /// any earlier content completely.
        /// </summary>
        private bool TryWritePidFile(string pidFilePath, string content, int maxRetries = 3, int delayMs = 100)
        {
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                try
                {
                    // The PID is written as plain decimal text with no newline, which is the form
                    // ReadPidFromFile parses.
                    File.WriteAllText(pidFilePath, content);
                    return true;
                }
                catch (IOException ex) when (attempt < maxRetries - 1)
                {
                    DebugLog.Log($"[PidFile] Write failed (attempt {attempt + 1}/{maxRetries}): {pidFilePath} - {ex.Message}");
                    Thread.Sleep(delayMs);
                    continue;
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[PidFile] Unexpected error writing pid file {pidFilePath}: {ex.Message}");
                    return false;
                }
            }

            DebugLog.Log($"[PidFile] Failed to write pid file {pidFilePath} after {maxRetries} attempts");
            return false;
        }

        /// <summary>
        /// Retries IOException like the read and the write. A file that is already gone counts as
        /// success.
        /// </summary>
        private bool TryDeletePidFile(string pidFilePath, int maxRetries = 3, int delayMs = 100)
        {
            for (int attempt = 0; attempt < maxRetries; attempt++)
            {
                try
                {
                    // File.Delete doesn't throw when the file doesn't exist, so deleting twice
                    // returns true both times.
                    File.Delete(pidFilePath);
                    return true;
                }
                catch (IOException ex) when (attempt < maxRetries - 1)
                {
                    DebugLog.Log($"[PidFile] Delete failed (attempt {attempt + 1}/{maxRetries}): {pidFilePath} - {ex.Message}");
                    Thread.Sleep(delayMs);
                    continue;
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[PidFile] Unexpected error deleting pid file {pidFilePath}: {ex.Message}");
                    return false;
                }
            }

            DebugLog.Log($"[PidFile] Failed to delete pid file {pidFilePath} after {maxRetries} attempts");
            return false;
        }
    }
}

/*
 * Prepares a MySQL data directory before the service starts and builds a new one when the
 * directory does not look initialized. PreStartSetupAsync creates the folders it needs, puts back
 * any config backup left pending, and checks the data directory. If the check fails, it calls
 * InitDatabaseAsync. That method edits my.ini for the run, moves any existing data directory
 * aside, and creates or copies a fresh one. It then starts the service, sets the root password,
 * revokes a privilege, stops the service and writes a marker file. Its finally block always ends
 * the process it started and restores the config.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VelraNo.Dialog;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager.LifecycleHandlers;

/// <summary>
/// The start, verify and stop hooks other than PreStartSetupAsync do nothing and report success.
/// </summary>
public class MySqlLifecycleHandler : IServiceLifecycleHandler
{
    /// <summary>
    /// The name this handler is matched against.
    /// </summary>
    public string ServiceNameMatcher => "mysql";
    /// <summary>
    /// Returns Ok when the data directory already looks initialized or is built successfully here.
    /// Any exception becomes a Fail that carries the full exception text.
    /// </summary>
    public async Task<ServiceOperationResult> PreStartSetupAsync(ServiceConfig config, string velraNoRootPath)
    {
        DebugLog.Log($"Executing PreStartSetupAsync for MySQL service: {config.Name}");

        try
        {
            string serviceType = config.ServiceType.ToLowerInvariant();
            // A null version only affects the folder names here. InitDatabaseAsync still fails on
            // a null or empty version.
            string version = config.Version ?? "default";
            string logPath = Path.Combine(velraNoRootPath, "logs", serviceType);
            string dataRootPath = Path.Combine(velraNoRootPath, ".data", serviceType);
            string specificDataPath = Path.Combine(velraNoRootPath, ".data", serviceType, version);
            string packagePath = Path.Combine(velraNoRootPath, "package", serviceType, version);
            // The config lives under the application base path rather than velraNoRootPath, so it
            // can be in a different tree from the data and package folders.
            string mysqlConfigPath = Path.Combine(VelraNo.Services.AppSettings.basePath, VelraNo.Constants.DIR_CONF, serviceType, version, "my.ini");

            Directory.CreateDirectory(dataRootPath);
            // Because this always creates specificDataPath, the existence check in
            // InitDatabaseAsync is always true when called from here. Even an empty directory is
            // therefore renamed aside there.
            Directory.CreateDirectory(specificDataPath);
            Directory.CreateDirectory(logPath);
            string tmpPath = Path.Combine(velraNoRootPath, "tmp", "mysql");
            Directory.CreateDirectory(tmpPath);
            DebugLog.Log($"Ensured temporary directory exists: {tmpPath}");

            // Runs before any init attempt. InitDatabaseAsync pairs Save with Discard and holds
            // SuppressRestore while it works, so only a backup that was not discarded is affected
            // here.
            DatabaseConfigBackup.RestoreIfPending(mysqlConfigPath);

            if (!await IsDatabaseServiceInitializedAsync(config, velraNoRootPath, specificDataPath))
            {
                DebugLog.Log($"Initializing MySQL database for service: {config.Name}...");
                string? backupPath = null;
                // The callback captures the renamed data directory only after a successful move.
                // backupPath stays null if nothing was moved or the move failed.
                ServiceOperationResult initResult = await InitDatabaseAsync(config, velraNoRootPath, specificDataPath, packagePath, mysqlConfigPath, path => backupPath = path);
                if (!initResult.Success)
                {
                    // Passes the new data path, the possible backup path and the original failure
                    // to the cleanup helper, which builds the returned result.
                    return DatabaseInitFailureHandler.CleanupAndBuildResult(config.Name, specificDataPath, backupPath, initResult);
                }
            }

            return ServiceOperationResult.Ok();
        }
        catch (Exception ex)
        {
            return ServiceOperationResult.Fail(
                $"Failed to prepare MySQL service '{config.Name}': {ex.ToString()}");
        }
    }

    /// <summary>
    /// Performs no check of the started process; it only logs the PID and reports success.
    /// </summary>
    public Task<ServiceOperationResult> PostStartVerifyAsync(ServiceConfig config, Process process)
    {
        DebugLog.Log($"Executing PostStartVerifyAsync for MySQL service: {config.Name} (PID: {process.Id})");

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
    /// Always reports true. The real readiness check that PreStartSetupAsync uses is
    /// IsDatabaseServiceInitializedAsync.
    /// </summary>
    public Task<bool> IsServiceInitializedAsync(ServiceConfig config, string velraNoRootPath)
    {
        return Task.FromResult(true);
    }

    public Task<bool> IsDatabaseServiceInitializedAsync(ServiceConfig config, string velraNoRootPath, string specificDataPath)
    {
        // The file and directory existence checks are passed in as delegates, so the inspector
        // gets all its filesystem access through them.
        return Task.FromResult(DataDirectoryInspector.IsMySqlFamilyInitialized(specificDataPath, File.Exists, Directory.Exists));
    }

    /// <summary>
    /// Copies recursively and overwrites existing files of the same name. Files already present in
    /// the target that the source does not have are left in place.
    /// </summary>
    private static void CopyDirectory(string sourceDir, string targetDir)
    {
        Directory.CreateDirectory(targetDir);

        foreach (string filePath in Directory.GetFiles(sourceDir))
        {
            string targetFilePath = Path.Combine(targetDir, Path.GetFileName(filePath));
            File.Copy(filePath, targetFilePath, true);
        }

        foreach (string subDirPath in Directory.GetDirectories(sourceDir))
        {
            string targetSubDir = Path.Combine(targetDir, Path.GetFileName(subDirPath));
            CopyDirectory(subDirPath, targetSubDir);
        }
    }

    /// <summary>
    /// Runs an executable with no window and collects stdout and stderr line by line. Success means
    /// it exited within the timeout with code 0. A timeout or an exception (for example, the file
    /// cannot be started) returns false, with a message placed in the stderr slot.
    /// </summary>
    private async Task<(bool Success, string StdOut, string StdErr)> RunCommandAsync(string executablePath,
        string arguments, string workingDirectory, int timeoutMs = 30000)
    {
        using Process process = new Process();

        StringBuilder outputBuilder = new StringBuilder();
        StringBuilder errorBuilder = new StringBuilder();

        try
        {
            process.StartInfo.FileName = executablePath;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.WorkingDirectory = workingDirectory;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;

            // Handlers run on other threads as lines arrive. Null Data marks the end of a stream
            // and is skipped.
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null) outputBuilder.AppendLine(e.Data);
            };
            process.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data != null) errorBuilder.AppendLine(e.Data);
            };

            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // WaitForExit with a timeout blocks, so it runs on the thread pool to keep the caller
            // asynchronous.
            bool exited = await Task.Run(() => process.WaitForExit(timeoutMs));

            if (!exited)
            {
                // The whole tree is killed so child processes do not outlive the timeout.
                process.Kill(entireProcessTree: true);
                DebugLog.Log("Command timed out.\tstderr: " + errorBuilder.ToString(), "MySQLCommand");
                return (false, outputBuilder.ToString(), "Command timed out.\tstderr: " + errorBuilder.ToString());
            }

            // WaitForExit with a timeout does not wait for the asynchronous output readers to
            // finish. The short delay gives the last lines a chance to reach the builders before
            // they are read.
            await Task.Delay(200);

            DebugLog.Log(
                $"Command '{executablePath}' exited with code {process.ExitCode}", "MySQLCommand");

            if (process.ExitCode != 0)
            {
                DebugLog.Log("\tstderr: " + errorBuilder.ToString(), "MySQLCommand");
                DebugLog.Log("\tstdout: " + outputBuilder.ToString(), "MySQLCommand");
            }

            return (process.ExitCode == 0, outputBuilder.ToString(), errorBuilder.ToString());
        }
        catch (Exception ex)
        {
            DebugLog.Log(
                "Command execution failed: " + ex.Message + "\tstderr: " + errorBuilder.ToString(), "MySQLCommand");
            return (false, outputBuilder.ToString(), "Command execution failed: " + ex.Message + "\tstderr: " + errorBuilder.ToString());
        }
    }

    /// <summary>
    /// The steps are: validate the version and binaries, rewrite the config, move the old data
    /// directory aside, and create data (via mysqld --initialize-insecure, or by copying a prepared
    /// tree for 5.1/5.5/5.6). Then it starts the service, sets the password, revokes system_user,
    /// stops the service and writes the marker. Every early return still passes through the finally
    /// block.
    /// </summary>
    private async Task<ServiceOperationResult> InitDatabaseAsync(ServiceConfig config, string velraNoRootPath,
        string specificDataPath, string packagePath, string mysqlConfigPathForInit,
        Action<string>? onDataDirectoryBackedUp = null)
    {
        DebugLog.Log($"Initializing MySQL database for service: {config.Name}...");
        // Disposed when the method exits, after the finally block has restored the config.
        using var restoreSuppression = DatabaseConfigBackup.SuppressRestore();

        bool triggeredInitialization = false;
        int? startedProcessId = null;
        System.Version? mysqlBinaryVersion = null;
        if (!string.IsNullOrEmpty(config.Version))
        {
            // Version.TryParse needs at least major.minor. For example, "8.0.36" parses, but "8"
            // or "latest" fails here.
            if (!System.Version.TryParse(config.Version, out mysqlBinaryVersion))
            {
                return ServiceOperationResult.Fail(
                    $"Failed to parse MySQL version from config: {config.Version}");
            }
        }

        if (mysqlBinaryVersion == null)
        {
            return ServiceOperationResult.Fail(
                "Failed to determine MySQL version from config, it won't initialize MySQL service.");
        }

        string mysqldPath = Path.Combine(packagePath, "bin", "mysqld");
        string mysqlPath = Path.Combine(packagePath, "bin", "mysql");
        string mysqladminPath = Path.Combine(packagePath, "bin", "mysqladmin");

        // All three binaries must exist, even on the legacy path, which never runs mysqld directly
        // here.
        if (!File.Exists(mysqldPath))
        {
            return ServiceOperationResult.Fail($"MySQLd executable not found at {mysqldPath}.");
        }
        if (!File.Exists(mysqlPath))
        {
            return ServiceOperationResult.Fail($"MySQL client executable not found at {mysqlPath}.");
        }
        if (!File.Exists(mysqladminPath))
        {
            return ServiceOperationResult.Fail($"MySQL admin executable not found at {mysqladminPath}.");
        }

        string? originalConfigContent = null;
        // Written into the config as a relative datadir and used as the name in the SHOW DATABASES
        // probe. The command line overrides it with the absolute --datadir.
        string initialDataDir = "data";

        try
        {
            // originalConfigContent is set whenever the file exists, so the finally block rewrites
            // it even when no datadir line was found and nothing was changed.
            if (File.Exists(mysqlConfigPathForInit))
            {
                originalConfigContent = await File.ReadAllTextAsync(mysqlConfigPathForInit);

                string backupedConfigContent = originalConfigContent;

                var dataRegex = new Regex(@"^\s*datadir\s*=\s*.*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                var match = dataRegex.Match(backupedConfigContent);
                if (match.Success)
                {
                    // The backup is saved before the file is modified, so an interruption after
                    // the write still leaves a pending copy for RestoreIfPending.
                    DatabaseConfigBackup.Save(mysqlConfigPathForInit, backupedConfigContent);
                    // Multiline anchors make ^ and $ match each line, so every datadir line
                    // becomes "datadir = data".
                    string updatedConfigContent = dataRegex.Replace(backupedConfigContent, $"datadir = " + initialDataDir);

                    // With no ^ anchor, "#$0" puts "#" just before the matched key. For example, "
                    // log-error = x.log" becomes "  #log-error = x.log".
                    updatedConfigContent = Regex.Replace(updatedConfigContent, @"(log-error|pid-file|slow_query_log_file|relay-log)\s*=\s*.*$", "#$0", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    updatedConfigContent += "\n#Updated autatomically by VelraNo.\n\n# Defaults \nverbose=1\n";

                    await File.WriteAllTextAsync(mysqlConfigPathForInit, updatedConfigContent);
                    DebugLog.Log($"Temporarily set MySQL datadir to '{initialDataDir}' in {mysqlConfigPathForInit}");
                }
                else {
                     DebugLog.Log($"Warning: No datadir line found in config file '{mysqlConfigPathForInit}'. Cannot configure custom initial data path.");
                }
            }
            else
            {
                // Returning inside the try still runs the finally block, but originalConfigContent
                // is null there, so no restore happens.
                return ServiceOperationResult.Fail($"MySQL config file does not exist: {mysqlConfigPathForInit}.");
            }


            DebugLog.Log("Checking destination directory for initial database.");
            if (Directory.Exists(specificDataPath))
            {
                // Produces a name like "<data>.backup.yyyyMMdd_HHmmss.ab12". The four random
                // characters avoid collisions between two runs in the same second.
                string backupPath = $"{specificDataPath}.backup.{DateTime.Now:yyyyMMdd_HHmmss}.{Path.GetRandomFileName().Substring(0, 4)}";
                DebugLog.Log($"Existing data directory found. Renaming to: {backupPath}");
                try
                {
                    Directory.Move(specificDataPath, backupPath);
                }
                catch (Exception moveEx)
                {
                    return ServiceOperationResult.Fail(
                        $"Failed to rename existing data directory: {moveEx.Message}");
                }
                // Reported only after the move succeeds, so the caller's cleanup never sees a path
                // that was not created.
                onDataDirectoryBackedUp?.Invoke(backupPath);
            }

            Directory.CreateDirectory(specificDataPath);
            // Each path is wrapped in quotes so that spaces in the folder names survive argument
            // parsing.
            string destArg = $"--defaults-file=\"{mysqlConfigPathForInit}\"";
            string destArg1 = $"--datadir=\"{specificDataPath}\"";
            string destArg2 = $"--basedir=\"{packagePath}\"";
            string destArg3 = $"--tmpdir=\"{Path.Combine(velraNoRootPath, "tmp")}\"";

            (bool Success, string StdOut, string StdErr) initResult;
            // Version routing: 5.7 and later, or any major of 8 or more, uses
            // --initialize-insecure. For example, 8.0 goes this way, and so does 10.4. 5.1, 5.5
            // and 5.6 copy a template tree. Anything else, such as 5.0 or 6.x, fails.
            if ((mysqlBinaryVersion.Major == 5 && mysqlBinaryVersion.Minor >= 7) || mysqlBinaryVersion.Major >= 8)
            {
                string initializeArguments = $"{destArg} {destArg1} {destArg2} {destArg3} --initialize-insecure";
                DebugLog.Log($"Executing MySQL initialization command: {mysqldPath} {initializeArguments}");

                initResult = await RunCommandAsync(mysqldPath, initializeArguments, Path.GetDirectoryName(mysqldPath) ?? string.Empty, 30000);
            }
            else if (mysqlBinaryVersion.Major == 5 && (mysqlBinaryVersion.Minor == 1 || mysqlBinaryVersion.Minor == 5 || mysqlBinaryVersion.Minor == 6))
            {
                // Legacy versions cannot build a data directory with this method, so a prepared
                // tree at this fixed location is copied in instead.
                string baseInstallDir = Path.Combine(velraNoRootPath, "h.data", "services", "mysql");
                if (!Directory.Exists(baseInstallDir))
                {
                    return ServiceOperationResult.Fail($"MySQL {config.Version} is too old to initialize a data directory can not found maria-server at {baseInstallDir}");
                }

                try
                {
                    DebugLog.Log($"Migrating legacy MySQL {config.Version} data directory from '{baseInstallDir}' to '{specificDataPath}'");
                    CopyDirectory(baseInstallDir, specificDataPath);
                    initResult = (true, $"Migrated from {baseInstallDir}", string.Empty);
                }
                catch (Exception migrateEx)
                {
                    initResult = (false, string.Empty, $"Failed to migrate legacy MySQL data directory from '{baseInstallDir}': {migrateEx.Message}");
                }
            }
            else
            {
                return ServiceOperationResult.Fail($"Invalid MySQL version: {config.Version}");
            }

            // Both streams go into the message, and stderr is also passed separately as the
            // service error output.
            if (!initResult.Success)
            {
                string failureMsg = $"MySQL database initialization failed: {initResult.StdOut} {initResult.StdErr}";
                return ServiceOperationResult.Fail(failureMsg, initResult.StdErr);
            }

            DebugLog.Log($"Temporary dbinit completed successfully. Removing initial service.");

            string serviceName = $"{config.Name}";
            DebugLog.Log($"Starting MySQL service '{serviceName}' with datadir '{initialDataDir}' for config updates.");
            // The service is started with the data directory that was just created so the client
            // tools can connect. triggeredInitialization and the PID tell the finally block what
            // to shut down.
            var startResult = await ServiceManager.Instance.StartServiceAsync(config.Name, true);
            triggeredInitialization = startResult.Success;
            // A missing or non-numeric Pid parses to 0 and is stored as null, so the finally block
            // then skips the process cleanup.
            int.TryParse(startResult.Pid, out int capturedProcessId);
            startedProcessId = capturedProcessId > 0 ? capturedProcessId : null;
            if (!startResult.Success)
            {
                return ServiceOperationResult.Fail(
                    $"MySQL database initialization succeeded, but failed to start service: {startResult.ErrorMessage}",
                    startResult.ServiceStandardError);
            }

            // A fixed wait for the server to accept connections. If startup takes longer, the
            // client commands below can fail.
            await Task.Delay(5000);
            DebugLog.Log($"Successfully started MySQL service.");


            string defaultPassword = "";
            string adminUserCommand = $"-uroot -e \"SHOW DATABASES LIKE '{initialDataDir}';\"";
            // Legacy servers get their password set through mysqladmin. Newer ones use ALTER USER
            // through the mysql client, placed after the SHOW DATABASES probe in the same call.
            if ((mysqlBinaryVersion.Major == 5 && (mysqlBinaryVersion.Minor == 1 || mysqlBinaryVersion.Minor == 5 || mysqlBinaryVersion.Minor == 6)))
            {
                (bool passSuccess, string passStdOutput, string passStdError) = await RunCommandAsync(mysqladminPath, "-uroot password \"" + defaultPassword + "\"", Path.GetDirectoryName(mysqladminPath) ?? string.Empty, 30000);
                if (!passSuccess)
                {
                    return ServiceOperationResult.Fail($"Initialized failed: {passStdError}");
                }
            }
            else
            {
                (bool passSuccess, string passStdOutput, string passStdError) = await RunCommandAsync(mysqlPath, adminUserCommand + " -e \"ALTER USER 'root'@'localhost' IDENTIFIED BY '" + defaultPassword + "';\"", Path.GetDirectoryName(mysqlPath) ?? string.Empty, 30000);
                if (!passSuccess)
                {
                    return ServiceOperationResult.Fail($"Initialized failed: {passStdError}");
                }
            }
            DebugLog.Log("Default root password set for MySQL service.");

            // The later calls pass --password explicitly, because the password has now been set.
            adminUserCommand = $"-uroot --password={defaultPassword} -e \"SHOW DATABASES LIKE '{initialDataDir}';\"";
            // The revoke is tried for each listed host form of root. A host with no matching
            // account just logs a warning.
            var hostsToRevoke = new List<string> { "::1", "127.0.0.1:3306", "127.0.0.1:3307", "127.0.0.1", "localhost" };
            foreach (var host in hostsToRevoke)
            {
                (bool revokeSuccess, string revokeStdOutput, string revokeStdError) = await RunCommandAsync(mysqlPath, adminUserCommand + $" -e \"revoke system_user on *.* from 'root'@'{host}';\"", Path.GetDirectoryName(mysqlPath) ?? string.Empty, 30000);
                if (!revokeSuccess)
                {
                    DebugLog.Log($"Warning: Failed to revoke system_user privilege from 'root'@'{host}'.\nStdErr: {revokeStdError}\nStdOut: {revokeStdOutput}");
                }
            }

            DebugLog.Log("Finished revoking system_user privileges.");
            DebugLog.Log("Shutting down MySQL service after initialization.");
            // A failed stop is only logged. The finally block still signals and, if needed, kills
            // the process that this method started.
            var stopResult = await ServiceManager.ManageServiceAsync(config.Name, "stop", true);

            if (!stopResult.Success)
            {
                DebugLog.Log($"Warning: Failed to shutdown MySQL service: {stopResult.ErrorMessage}");
            }

            // Written only after every step above succeeds, so its presence marks a data directory
            // that finished the whole sequence.
            string finalInitFlagPath = Path.Combine(specificDataPath, ".velrano_init");

            // The line labelled mysql_version holds config.Name, not the parsed version.
            await File.WriteAllTextAsync(
                finalInitFlagPath,
                $"# VelraNo database initialized at {DateTime.UtcNow}\nmysql_version:{config.Name}"
            );
            DebugLog.Log($"'{config.Name}' database successfully initialized and config updated.");

            // Shown only on success, after the service has been asked to stop.
            var dialogService = new DialogService();
            dialogService.ShowInfo(
                $"MySQL database initialized. Default root password: {defaultPassword}",
                "Done."
            );
            return ServiceOperationResult.Ok();

        }
        catch (Exception ex)
        {
            // Any exception, including from the marker write or the dialog, turns into Fail. The
            // finally block still cleans up.
            return ServiceOperationResult.Fail(
                $"Unexpected exception while setting up MySQL database and config: {ex.ToString()}");
        }
        finally
        {
            // Runs only when this method started the service and got a PID. Processes started
            // elsewhere are not touched.
            if (triggeredInitialization && startedProcessId.HasValue)
            {
                try
                {
                    using Process startedProcess = Process.GetProcessById(startedProcessId.Value);
                    if (!startedProcess.HasExited)
                    {
                        // The process is first asked to shut down through the event. It is killed
                        // only if it has not exited within 15 seconds.
                        MySqlShutdownEvent.TrySignal(startedProcessId.Value);
                        if (!startedProcess.WaitForExit(15000))
                        {
                            startedProcess.Kill(entireProcessTree: true);
                        }
                    }
                }
                catch (ArgumentException)
                {
                    // The started process already exited; nothing to clean up.
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Error while cleaning up MySQL initialization process: {ex.Message}");
                }
            }

            // The original text is written back and the saved backup is discarded only after that
            // write succeeds. If the write fails, the backup stays pending for the next
            // PreStartSetupAsync.
            if (originalConfigContent != null && File.Exists(mysqlConfigPathForInit))
            {
                try
                {
                    await File.WriteAllTextAsync(mysqlConfigPathForInit, originalConfigContent);
                    DebugLog.Log($"Restored original MySQL config file: {mysqlConfigPathForInit}");
                    DatabaseConfigBackup.Discard(mysqlConfigPathForInit);
                }
                catch (Exception restoreEx)
                {
                    DebugLog.Log($"Error restoring original MySQL config file during cleanup: {restoreEx.Message}");
                }
            }
        }
    }
}

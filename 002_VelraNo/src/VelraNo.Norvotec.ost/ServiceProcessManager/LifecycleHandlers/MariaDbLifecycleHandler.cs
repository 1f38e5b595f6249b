/*
 * Prepares a MariaDB-family service before launch by creating its log, data and temp folders,
 * bringing back a pending my.ini copy, adding a time zone to my.ini and, when the versioned data
 * directory is not yet initialized, running a one-time initialization. Initialization moves any
 * existing data directory aside, runs the install tool, starts the service through ServiceManager,
 * sets a root password and removes default accounts with the client tool, then stops the server
 * and writes a server.lock file. A finally block reaps the temporarily started process by PID and
 * writes back the my.ini text read before editing. External tools run through
 * RunCommandWithTimeoutAsync, which captures both output streams and kills the process tree on
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager.LifecycleHandlers
{
    // Handles MariaDB lifecycle.
    public class MariaDbLifecycleHandler : IServiceLifecycleHandler
    {
        /// <summary>
        /// Builds a new configuration handler on every read and returns its matcher, so this
        /// handler and the configuration handler always match the same service names.
        /// </summary>
        public string ServiceNameMatcher => new MariaDbServiceConfigurationHandler().ServiceNameMatcher;

        /// <summary>
        /// Any exception thrown during setup is turned into a Fail result that carries the full
        /// exception text, so callers receive a result instead of an exception. Logs go under the
        /// root path passed in, while data and conf go under AppSettings.basePath, keyed by the
        /// lowercased service type and then the version.
        /// </summary>
        public async Task<ServiceOperationResult> PreStartSetupAsync(ServiceConfig config, string velraNoRootPath)
        {
            DebugLog.Log($"[PreStartSetup] Preparing MariaDB service {config.Name}", "MariaDbLifecycle");
            try
            {
                string serviceType = config.ServiceType.ToLowerInvariant();
                // The fallback to DefaultVersion only shapes the paths below;
                // PerformDatabaseInitializationAsync reads config.Version itself and fails when it
                // is null or empty.
                string version = config.Version ?? VelraNoConfiguration.DefaultVersion;

                string dbLogDir = Path.Combine(velraNoRootPath, "logs", serviceType);
                string dbDataBaseDir = Path.Combine(VelraNo.Services.AppSettings.basePath, "data", serviceType);
                // For service type "MariaDB" and version "10.11" this gives
                // basePath/data/mariadb/10.11.
                string dbDataDir = Path.Combine(VelraNo.Services.AppSettings.basePath, "data", serviceType, version); // my.ini's datadir
                // Goes up two levels from the stop executable, so .../<package>/bin/mariadb-admin
                // yields <package>, which is used below to find the bin tools.
                string dbPackageDir = Path.GetDirectoryName(Path.GetDirectoryName(config.StopExecutablePath))!; // <package>/bin/mariadb-admin, or Debian's /usr
                string configFileToUsePath = Path.Combine(VelraNo.Services.AppSettings.basePath, VelraNo.Constants.DIR_CONF, serviceType, version, "my.ini");

                // Only the base data folder is created here, not the versioned one, so the
                // initialization check still sees a fresh version's data directory as absent.
                Directory.CreateDirectory(dbDataBaseDir);
                Directory.CreateDirectory(dbLogDir);
                string tmpDir = Path.Combine(velraNoRootPath, "tmp", "mysql");
                Directory.CreateDirectory(tmpDir);
                DebugLog.Log($"[PreStartSetup] Created temp dir: {tmpDir}", "MariaDbLifecycle");

                // If a previous init attempt crashed before restoring the
                // pristine my.ini, bring it back now.
                DatabaseConfigBackup.RestoreIfPending(configFileToUsePath);

                // Augment my.ini with a `default-time-zone` before the server reads it.
                await VelraNo.Helpers.MySqlTimeZoneConfigurator.EnsureMyIniDefaultTimeZoneAsync(configFileToUsePath);

                // The inspector receives File.Exists and Directory.Exists as delegates, so it
                // probes the real file system through the functions passed here.
                if (!await IsDatabaseServiceInitializedAsync(config, velraNoRootPath, dbDataDir))
                {
                    DebugLog.Log($"[DatabaseInit] Suppressing dev-snapshot restore for the duration of {config.Name} init.", "MariaDbLifecycle");
                    string? backedUpPath = null;
                    // The callback records the renamed data directory as soon as the move
                    // succeeds, so the path is still known here when a later init step fails.
                    var initResult = await PerformDatabaseInitializationAsync(
                        config,
                        velraNoRootPath,
                        dbDataDir,
                        dbPackageDir,
                        configFileToUsePath,
                        onDataDirectoryBackedUp: path => backedUpPath = path
                    );
                    if (!initResult.Success)
                    {
                        // Passes the data path, the backup path (null when no existing directory
                        // was moved) and the failed init result, and returns whatever result the
                        // handler builds.
                        return DatabaseInitFailureHandler.CleanupAndBuildResult(
                            config.Name,
                            dbDataDir,
                            backedUpPath,
                            initResult
                        );
                    }
                }

                return ServiceOperationResult.Ok();
            }
            catch (Exception ex)
            {
                return ServiceOperationResult.Fail($"[PreStartSetup] Failed for {config.Name}: {ex.ToString()}");
            }
        }

        /// <summary>
        /// Only logs the PID and reports success without checking the process.
        /// </summary>
        public Task<ServiceOperationResult> PostStartVerifyAsync(ServiceConfig config, Process process)
        {
            DebugLog.Log($"[PostStartVerify] Verifying MariaDB service {config.Name} (PID: {process.Id})...", "MariaDbLifecycle");
            return Task.FromResult(ServiceOperationResult.Ok());
        }

        public Task PreStopAsync(ServiceConfig config) => Task.CompletedTask;
        public Task PostStopAsync(ServiceConfig config) => Task.CompletedTask;

        /// <summary>
        /// Always reports true; the data-directory check lives in
        /// IsDatabaseServiceInitializedAsync, which takes the specific data path.
        /// </summary>
        public Task<bool> IsServiceInitializedAsync(ServiceConfig config, string velraNoRootPath)
        {
            DebugLog.Log($"[IsServiceInitialized] Checking initialization for service {config.Name}...", "MariaDbLifecycle");
            return Task.FromResult(true);
        }

        public Task<bool> IsDatabaseServiceInitializedAsync(ServiceConfig config, string velraNoRootPath, string specificDataPath)
            => Task.FromResult(DataDirectoryInspector.IsMySqlFamilyInitialized(specificDataPath, File.Exists, Directory.Exists));

        // Kills the process if it doesn't exit within the timeout.
        // Used for maintenance tasks that should not run indefinitely.
        private async Task<(bool success, string stdOut, string stdErr)> RunCommandWithTimeoutAsync(string filePath, string arguments, string workingDirectory, int timeoutMs = 30000)
        {
            // The Process is disposed when the method returns on any path, including the timeout
            // and exception branches.
            using var process = new Process();
            process.StartInfo.FileName = filePath;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.WorkingDirectory = workingDirectory;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;

            var stdOutBuilder = new StringBuilder();
            var stdErrBuilder = new StringBuilder();

            // These handlers run on background threads as lines arrive; a null Data value marks
            // the end of the stream and is not appended.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) stdOutBuilder.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) stdErrBuilder.AppendLine(e.Data); };

            try
            {
                // The asynchronous reads must begin after Start; reading both pipes at once keeps
                // the child from blocking when one pipe's buffer fills.
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // WaitForExit with a timeout blocks, so it runs on the thread pool; it returns
                // false once timeoutMs (30 s by default) elapses.
                bool exited = await Task.Run(() => process.WaitForExit(timeoutMs));
                
                // Give it a bit of time to flush remaining output buffers after exit
                if (exited)
                {
                    // This short pause lets late output callbacks reach the builders before they
                    // are read.
                    await Task.Delay(200);
                    DebugLog.Log($"[RunCommandWithTimeout] Command '{filePath}' exited with code {process.ExitCode}", "MariaDbLifecycle");
                    if (process.ExitCode != 0)
                    {
                        DebugLog.Log($"[RunCommandWithTimeout] StdErr: {stdErrBuilder.ToString()}", "MariaDbLifecycle");
                        DebugLog.Log($"[RunCommandWithTimeout] StdOut: {stdOutBuilder.ToString()}", "MariaDbLifecycle");
                    }
                    // Success means exit code 0; a tool exiting with 1 returns false, and both
                    // streams are logged above.
                    return (process.ExitCode == 0, stdOutBuilder.ToString(), stdErrBuilder.ToString());
                }
                else
                {
                    try
                    {
                        if (!process.HasExited)
                        {
                            // Kill(true) ends the whole process tree; an
                            // InvalidOperationException, raised when the process exits between the
                            // check and the kill, is swallowed.
                            process.Kill(true);
                        }
                    }
                    catch (InvalidOperationException) { }

                    // The "Timeout." prefix lets callers tell a hang from a failing exit code in
                    // the error text.
                    return (false, stdOutBuilder.ToString(), $"Timeout. StdErr: {stdErrBuilder.ToString()}");
                }
            }
            catch (Exception ex)
            {
                // Reached when Start itself throws, for example when filePath does not exist; the
                // output gathered so far is still returned.
                return (false, stdOutBuilder.ToString(), $"Exception: {ex.Message}. StdErr: {stdErrBuilder.ToString()}");
            }
        }

        /// <summary>
        /// Each step depends on the one before: version parsing and executable checks happen before
        /// any file is touched, my.ini is backed up before it is edited, and the data directory is
        /// moved aside before the install tool runs. Then come the temporary start, the account
        /// setup and the stop, while the finally block reaps the process and restores my.ini.
        /// </summary>
        private async Task<ServiceOperationResult> PerformDatabaseInitializationAsync(
            ServiceConfig config,
            string velraNoRootPath,
            string dataDirPath,
            string packageDir,
            string configFilePath,
            Action<string>? onDataDirectoryBackedUp = null)
        {
            // Suppress the per-launch restore-from-backup snapshot
            // creation for the whole init flow.
            DebugLog.Log($"[DatabaseInit] Suppressing dev-snapshot restore for the duration of {config.Name} init.", "MariaDbLifecycle");
            // Declared at method scope, so the suppression is disposed only after the inner try
            // and finally have both finished, and it covers the cleanup as well.
            using var suppressRestore = DatabaseConfigBackup.SuppressRestore();

            // Set once the temporary start succeeds; the finally block reaps the server only when
            // both are set.
            bool isLaunched = false;
            int pid = 0;

            // Strict parsing first; if that fails, coerce the label down to
            // its first two segments and re-parse.
            System.Version? version = null;
            if (!string.IsNullOrEmpty(config.Version))
            {
                // "10.11.6" parses directly and "10.6-lts" parses as 10.6 after the dash split.
                // "10.11.6.1.2" has five parts and fails, then is coerced to 10.11. "10" has a
                // single part and fails both ways.
                if (!System.Version.TryParse(config.Version.Split('-')[0], out version))
                {
                    var segs = config.Version.Split('.');
                    if (segs.Length >= 2 && System.Version.TryParse($"{segs[0]}.{segs[1]}", out var coerced))
                    {
                        version = coerced;
                    }
                    else
                    {
                        return ServiceOperationResult.Fail($"Invalid version format: {config.Version}");
                    }
                }
            }
            // Reached when config.Version is null or empty, because the parse block above was
            // skipped.
            if (version == null)
            {
                return ServiceOperationResult.Fail("Version not specified.");
            }

            string dbServerExec = config.ExecutablePath;
            // The client and admin tools are looked up by their mysql names under <package>/bin.
            string dbClientExec = Path.Combine(packageDir, "bin", "mysql");
            string dbAdminExec = Path.Combine(packageDir, "bin", "mysqladmin");
            string installToolName = "mariadb-install-db";
            string dbInstallExec = Path.Combine(packageDir, "bin", installToolName);
            // Prefers mariadb-install-db and falls back to mysql_install_db; the name finally
            // chosen appears in the error message below.
            if (!File.Exists(dbInstallExec))
            {
                installToolName = "mysql_install_db";
                dbInstallExec = Path.Combine(packageDir, "bin", installToolName);
            }

            // All four checks run before my.ini or the data directory is touched, so a missing
            // binary leaves both unchanged.
            if (!File.Exists(dbServerExec))
            {
                return ServiceOperationResult.Fail($"Database server executable not found at {dbServerExec}");
            }
            if (!File.Exists(dbClientExec))
            {
                return ServiceOperationResult.Fail($"Database client executable not found at {dbClientExec}");
            }
            if (!File.Exists(dbAdminExec))
            {
                return ServiceOperationResult.Fail($"Database admin executable not found at {dbAdminExec}");
            }
            if (!File.Exists(dbInstallExec))
            {
                return ServiceOperationResult.Fail($"{installToolName} not found (Path: {Path.Combine(packageDir, "bin")}).");
            }

            // A non-null originalConfigContent tells the finally block to write my.ini back;
            // initPort stays 3306 when my.ini has no port= line.
            string? originalConfigContent = null;
            string initPort = "3306";
            try
            {
                try
                {
                    DebugLog.Log($"[DatabaseInit] Initialization started, loading config file {configFilePath} to modify...", "MariaDbLifecycle");
                    if (File.Exists(configFilePath))
                    {
                        originalConfigContent = await File.ReadAllTextAsync(configFilePath);
                        // Multiline lets ^ and $ match at each line, and the first match wins.
                        // Because $ sits before \n, a CRLF file leaves \r in the capture, which
                        // the Trim below removes, so "port = 3307\r" yields "3307".
                        var portRegex = new Regex(@"^\s*port\s*=\s*(.+)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                        var match = portRegex.Match(originalConfigContent);
                        if (match.Success)
                        {
                            // Persist the pristine bytes onto disk before we
                            // touch the file, so a crash mid-init can hand us
                            // back a clean my.ini on the next start.
                            DatabaseConfigBackup.Save(configFilePath, originalConfigContent);
                            initPort = match.Groups[1].Value.Trim(); // the init runs on the configured port
                            // Every port= line in the file, in any section, is rewritten to the
                            // first captured value in the form "port=3307".
                            string configContent = portRegex.Replace(originalConfigContent, $"port={initPort}");
                            // Only skip-external-locking lines written with "=" are forced to 1; a
                            // bare skip-external-locking line does not match and stays as it is.
                            configContent = Regex.Replace(configContent, @"^\s*skip-external-locking\s*=.*$", @"skip-external-locking=1", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                            configContent += "\r\n";
                            await File.WriteAllTextAsync(configFilePath, configContent);
                            DebugLog.Log($"[DatabaseInit] Set port to {initPort} in {configFilePath}", "MariaDbLifecycle");
                        }
                        else
                        {
                            // With no port line the file is neither backed up nor edited, and the
                            // client calls later connect on 3306.
                            DebugLog.Log($"[DatabaseInit] {configFilePath} is missing port= entry, skipping update.", "MariaDbLifecycle");
                        }
                    }
                    else
                    {
                        // Returning here still runs the finally block, which writes nothing
                        // because originalConfigContent is null.
                        return ServiceOperationResult.Fail($"Database configuration file not found at {configFilePath}.");
                    }

                    DebugLog.Log("[DatabaseInit] Starting database initialization...", "MariaDbLifecycle");

                    if (Directory.Exists(dataDirPath))
                    {
                        // A timestamp plus the first four characters of a random file name keep
                        // two backups made in the same second from colliding.
                        string destDataDir = dataDirPath + ".svbk-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + "." + Path.GetRandomFileName().Substring(0, 4);

                        DebugLog.Log($"[DatabaseInit] Data directory already exists, renaming it to {destDataDir}", "MariaDbLifecycle");
                        try
                        {
                            Directory.Move(dataDirPath, destDataDir);
                        }
                        catch (Exception initException)
                        {
                            // When the move fails nothing has been backed up, so the callback is
                            // not invoked.
                            return ServiceOperationResult.Fail($"Failed to rename existing data directory: {initException.Message}");
                        }
                        onDataDirectoryBackedUp?.Invoke(destDataDir);
                    }
                    // The install tool then receives an empty directory at the configured path.
                    Directory.CreateDirectory(dataDirPath);

                    string defaultsFileArg = "";
                    // Versions 10.0 to 10.5 get no --defaults-file argument, while 10.6 and every
                    // other major version, such as 11.x, get my.ini passed explicitly.
                    if (version.Major == 10 && version.Minor <= 5)
                    {
                        defaultsFileArg = "";
                    }
                    else
                    {
                        defaultsFileArg = $"--defaults-file=\"{configFilePath}\"";
                    }
                    string dataDirArg = $"--datadir=\"{dataDirPath}\"";

                    Directory.CreateDirectory(Path.Combine(velraNoRootPath, "tmp"));

                    var initializeArgs = $"{defaultsFileArg} {dataDirArg}";
                    // Off Windows the package folder is passed as basedir; the root authentication
                    // option is added only from 10.4, so 10.3 gets basedir alone.
                    if (!OperatingSystem.IsWindows())
                    {
                        // the share/ files are under the package's folder, not the basedir of my.ini; root gets no
                        // unix_socket-only login, so that the accounts below can be set over TCP
                        initializeArgs += $" --basedir=\"{packageDir}\"" + (version >= new System.Version(10, 4) ? " --auth-root-authentication-method=normal" : "");
                    }

                    DebugLog.Log($"[DatabaseInit] Executing: {dbInstallExec} {initializeArgs}", "MariaDbLifecycle");

                    // The install tool runs from its own bin folder with a 60 s limit.
                    var (success, stdOut, stdErr) = await RunCommandWithTimeoutAsync(dbInstallExec, initializeArgs, Path.GetDirectoryName(dbInstallExec), 60000);
                    if (!success)
                    {
                        // The combined output is also passed as a second argument alongside the
                        // message.
                        return ServiceOperationResult.Fail($"Failed to initialize database. Output: {stdOut} Error: {stdErr}", $"{stdOut}\n{stdErr}");
                    }
                    DebugLog.Log($"[DatabaseInit] Database initialized successfully. {stdOut}", "MariaDbLifecycle");
                    if (!string.IsNullOrWhiteSpace(stdErr))
                    {
                        DebugLog.Log($"[DatabaseInit] Database initialized successfully with warnings: {stdErr}", "MariaDbLifecycle");
                    }

                    // Launch the service so the accounts can be set up.
                    DebugLog.Log($"[DatabaseInit] Starting {config.Name} temporarily on port {initPort} to set up accounts...", "MariaDbLifecycle");
                    // Starts the same service by name through the shared ServiceManager; the
                    // returned PID is needed later so the finally block can reap it.
                    var startResult = await ServiceManager.Instance.StartServiceAsync(config.Name, true);
                    isLaunched = startResult.Success;
                    // A missing or non-numeric PID leaves pid at 0, which turns off reaping in the
                    // finally block.
                    int.TryParse(startResult.Pid, out pid);
                    if (!startResult.Success)
                    {
                        return ServiceOperationResult.Fail($"Failed to start service: {startResult.ErrorMessage}", startResult.ServiceStandardError);
                    }

                    // Give MariaDB some time to start.
                    await Task.Delay(8000);
                    DebugLog.Log("Waiting completed", "MariaDbLifecycle");

                    // The same password is used to set root, to authenticate every later statement
                    // and in the completion dialog.
                    string rootPassword = "CHANGE_ME";
                    string clientArgs = $"--user=root --host=127.0.0.1 --port={initPort}";

                    string setPasswordSql;
                    // 10.0 and 10.1 use SET PASSWORD with PASSWORD(); every later 10.x and any
                    // other major version uses ALTER USER.
                    if (version.Major == 10 && version.Minor <= 1)
                    {
                        setPasswordSql = $"SET PASSWORD FOR 'root'@'localhost' = PASSWORD('{rootPassword}');";
                    }
                    else
                    {
                        setPasswordSql = $"ALTER USER 'root'@'localhost' IDENTIFIED BY '{rootPassword}';";
                    }

                    // The SQL is wrapped in double quotes as one -e argument; it contains only
                    // single quotes, so the quoting does not clash.
                    var (passwordSuccess, passwordStdOut, passwordStdErr) = await RunCommandWithTimeoutAsync(dbClientExec, $"{clientArgs} -e \"{setPasswordSql}\"", Path.GetDirectoryName(dbClientExec), 30000);
                    if (!passwordSuccess)
                    {
                        DebugLog.Log($"[DatabaseInit] Setting root password via client failed: {passwordStdErr} Output: {passwordStdOut}. Trying admin tool...", "MariaDbLifecycle");

                        // Falls back to the admin tool's password subcommand; init fails only when
                        // both tools fail.
                        var (adminSuccess, adminStdOut, adminStdErr) = await RunCommandWithTimeoutAsync(dbAdminExec, $"{clientArgs} password {rootPassword}", Path.GetDirectoryName(dbAdminExec), 30000);
                        if (!adminSuccess)
                        {
                            return ServiceOperationResult.Fail($"Failed to set root password: {adminStdErr}", $"{adminStdOut}\n{adminStdErr}");
                        }
                    }

                    DebugLog.Log("[DatabaseInit] Root password set.", "MariaDbLifecycle");

                    // Unlike clientArgs, these arguments include the new password, so they depend
                    // on the step above having succeeded.
                    string authenticatedArgs = $"--user=root --password={rootPassword} --host=127.0.0.1 --port={initPort}";
                    var statements = new List<string>
                    {
                        "DROP USER IF EXISTS ''@'localhost';",
                        "DROP USER IF EXISTS ''@'%';",
                        "DROP DATABASE IF EXISTS test;",
                        "DELETE FROM mysql.db WHERE Db='test' OR Db='test\\_%';",
                        "CREATE USER IF NOT EXISTS 'root'@'127.0.0.1';",
                        "GRANT ALL PRIVILEGES ON *.* TO 'root'@'127.0.0.1' WITH GRANT OPTION;",
                        "FLUSH PRIVILEGES;"
                    };

                    // Each statement runs as its own client process; failures are logged and
                    // skipped, so one failing statement does not abort the rest.
                    foreach (string statement in statements)
                    {
                        var (statementSuccess, statementStdOut, statementStdErr) = await RunCommandWithTimeoutAsync(dbClientExec, $"{authenticatedArgs} -e \"{statement}\"", Path.GetDirectoryName(dbClientExec), 30000);
                        if (!statementSuccess)
                        {
                            DebugLog.Log($"[DatabaseInit] Errors while executing '{statement}': {statementStdErr} Output: {statementStdOut}", "MariaDbLifecycle");
                        }
                    }

                    DebugLog.Log("[DatabaseInit] Database users configured.", "MariaDbLifecycle");

                    // Finally, shutdown the service, before the service manager resumes
                    DebugLog.Log("[DatabaseInit] Stopping service after initialization...", "MariaDbLifecycle");
                    // A failed stop is only logged; the finally block still tries to end the
                    // process by its PID.
                    var stopResult = await ServiceManager.ManageServiceAsync(config.Name, "stop", true);
                    if (!stopResult.Success)
                    {
                        DebugLog.Log($"[DatabaseInit] Failed to stop service gracefully after initialization: {stopResult.ErrorMessage}", "MariaDbLifecycle");
                    }

                    // Leave 2 seconds in between before setting up the service manager
                    await Task.Delay(2000);

                    // Written after the stop, it records a UTC timestamp and the service name
                    // inside the new data directory.
                    var lock_path = Path.Combine(dataDirPath, "server.lock");
                    await File.WriteAllTextAsync(lock_path, $"initialized_at={DateTime.UtcNow}\nservice={config.Name}\n");

                    DebugLog.Log($"[DatabaseInit] Database '{config.Name}' should now be initialized.", "MariaDbLifecycle");
                    // The dialog reports success and the root password before the method returns
                    // Ok.
                    var dialog = new VelraNo.Dialog.DialogService();
                    dialog.ShowInfo($"Database initialized successfully. Root password: {rootPassword}", "Initialization Complete", null);
                    return ServiceOperationResult.Ok();
                }
                catch (Exception ex)
                {
                    // Exceptions become a Fail result; the finally block still runs afterwards.
                    return ServiceOperationResult.Fail($"An unexpected error occurred during database initialization: {ex.ToString()}");
                }
            }
            finally
            {
                // A failed setup may leave the temporarily started server
                // running and holding the data directory's locks; shut it
                // down before handing control back to the caller.
                if (isLaunched && pid > 0)
                {
                    // GetProcessById throws ArgumentException when no process has that PID, which
                    // is treated as already exited.
                    try
                    {
                        using var startedProcess = Process.GetProcessById(pid);
                        if (!startedProcess.HasExited)
                        {
                            // Signals a shutdown first, waits up to 15 s and only then kills the
                            // whole process tree.
                            MySqlShutdownEvent.TrySignal(pid);
                            if (!startedProcess.WaitForExit(15000))
                            {
                                startedProcess.Kill(true);
                            }
                        }
                    }
                    catch (ArgumentException) { /* already exited */ }
                    catch (Exception reapError)
                    {
                        // Other errors are only logged, so cleanup goes on to restore my.ini.
                        DebugLog.Log($"[DatabaseInit] Failed to reap process: {reapError.Message}", "MariaDbLifecycle");
                    }
                }

                // Always put the pristine my.ini back onto disk and
                // remove the sidecar.
                if (originalConfigContent != null && File.Exists(configFilePath))
                {
                    try
                    {
                        // Also runs when no port line matched, since the text was read whenever
                        // the file existed. Discard runs only after a successful write, so a
                        // failed write keeps the sidecar for RestoreIfPending on the next start.
                        await File.WriteAllTextAsync(configFilePath, originalConfigContent);
                        DebugLog.Log($"[DatabaseInit] Restored original my.ini at {configFilePath}", "MariaDbLifecycle");
                        DatabaseConfigBackup.Discard(configFilePath);
                    }
                    catch (Exception restoreError)
                    {
                        DebugLog.Log($"[DatabaseInit] Skipped restoring original my.ini: {restoreError.Message}", "MariaDbLifecycle");
                    }
                }
            }
        }
    }
}

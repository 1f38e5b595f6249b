using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;
using VelraNo.Dialog;

namespace VelraNo.Services.LifecycleHandlers
{
    /// <summary>
    /// Holds no state, so each call works only from the ServiceConfig and root path it is given.
    /// </summary>
    public class MySqlLifecycleHandler : IServiceLifecycleHandler
    {
        public string ServiceNameMatcher => "Mysql";

        /// <summary>
        /// Returns Ok when the data is already initialized or when initialization succeeds. Any
        /// exception thrown while building paths or creating directories becomes a Fail carrying
        /// the full exception text instead of propagating.
        /// </summary>
        public async Task<ServiceOperationResult> PreStartSetupAsync(ServiceConfig config, string velraNoRootPath)
        {
            DebugLog.Log($"MySQL PreStartSetup for {config.Name}", "Mysql(LifecycleHandler-Pre)");

            try
            {
                // ServiceType is lower-cased so folder names do not depend on its casing. For root
                // C:\V, ServiceType "MySQL" and Version "8.0.36", data goes to
                // C:\V\Data\mysql\8.0.36, binaries come from C:\V\Server\mysql\8.0.36 and the
                // config is C:\V\etc\mysql\8.0.36\my.cnf.
                string serviceType = config.ServiceType.ToLowerInvariant();
                // A null Version still yields paths ending in "default" here.
                // InitializeDatabaseAsync fails on a null or empty Version, so an uninitialized
                // service without a version cannot pass this step.
                string version = config.Version ?? "default";
                string logRootPath = Path.Combine(velraNoRootPath, "Log", serviceType);
                string dataRootPath = Path.Combine(velraNoRootPath, "Data", serviceType);
                string dataPath = Path.Combine(velraNoRootPath, "Data", serviceType, version);
                string basePath = Path.Combine(velraNoRootPath, "Server", serviceType, version);
                string configPath = Path.Combine(velraNoRootPath, "etc", serviceType, version, "my.cnf");

                // Only the parent Data and Log folders are created here. The versioned data folder
                // is left to InitializeDatabaseAsync, so the initialized check below sees its real
                // state.
                Directory.CreateDirectory(dataRootPath);
                Directory.CreateDirectory(logRootPath);

                string tmpPath = Path.Combine(velraNoRootPath, "tmp", "mysql");
                Directory.CreateDirectory(tmpPath);
                DebugLog.Log($"Ensured temporary directory: {tmpPath}", "Mysql(LifecycleHandler-Pre)");

                if (!await IsDatabaseServiceInitializedAsync(config, velraNoRootPath, dataPath))
                {
                    DebugLog.Log($"MySQL data for '{config.Name}' is not initialized, initializing...", "Mysql(LifecycleHandler-Pre)");
                    // Recorded before initialization so that a failure only deletes a data
                    // directory created by this attempt, never one that already existed.
                    bool dataPathExisted = Directory.Exists(dataPath);
                    var initResult = await InitializeDatabaseAsync(config, velraNoRootPath, dataPath, basePath, configPath);
                    if (!initResult.Success)
                    {
                        DebugLog.Log($"MySQL initialization for '{config.Name}' failed, removing data directory {dataPath}", "Mysql(LifecycleHandler-Pre)");
                        DebugLog.Log($"Error: {initResult.ErrorMessage}", "Mysql(LifecycleHandler-Pre)");
                        try
                        {
                            if (!dataPathExisted && Directory.Exists(dataPath))
                            {
                                Directory.Delete(dataPath, true);
                            }
                        }
                        catch (Exception exDel)
                        {
                            DebugLog.Log($"Failed to remove data directory: {exDel.Message}", "Mysql(LifecycleHandler-Pre)");
                        }
                        // The initialization failure result is passed through unchanged, so the
                        // caller sees its message and error output.
                        return initResult;
                    }
                }

                return ServiceOperationResult.Ok();
            }
            catch (Exception ex)
            {
                 return ServiceOperationResult.Fail($"MySQL PreStartSetup error for '{config.Name}': {ex.ToString()}");
            }
        }

        /// <summary>
        /// Every early check returns a Fail before any file is touched. Once my.cnf has been read,
        /// the finally block restores its original text on every exit path, including failures and
        /// exceptions.
        /// </summary>
        private async Task<ServiceOperationResult> InitializeDatabaseAsync(ServiceConfig config, string velraNoRootPath, string dataPath, string basePath, string configPath)
        {
            DebugLog.Log($"MySQL data for '{config.Name}' is not initialized, initializing...", "Mysql(LifecycleHandler-Init)");

            Version? parsedVersion = null;
            if (!string.IsNullOrEmpty(config.Version))
            {
                // Version.TryParse needs at least a major and a minor part, so "8" fails here
                // while "8.0" or "5.6.51" parse.
                if (!Version.TryParse(config.Version, out parsedVersion))
                {
                    return ServiceOperationResult.Fail($"MySQL config version is not a valid version format: {config.Version}");
                }
            }
            // Reached when Version was null or empty.
            if (parsedVersion == null)
            {
                return ServiceOperationResult.Fail("MySQL version could not be determined for pre-start setup.");
            }

            string mysqldExe = Path.Combine(basePath, "bin", "mysqld.exe");
            string mysqlExe = Path.Combine(basePath, "bin", "mysql.exe");
            string mysqladminExe = Path.Combine(basePath, "bin", "mysqladmin.exe");

            if (!File.Exists(mysqldExe))
            {
                return ServiceOperationResult.Fail($"MySQL mysqld.exe not found at {mysqldExe}");
            }
            if (!File.Exists(mysqlExe))
            {
                return ServiceOperationResult.Fail($"MySQL mysql.exe not found at {mysqlExe}");
            }
            if (!File.Exists(mysqladminExe))
            {
                return ServiceOperationResult.Fail($"MySQL mysqladmin.exe not found at {mysqladminExe}");
            }

            string? originalConfigContent = null;
            string initPort = "3306";
            try
            {
                try
                {
                    if (!File.Exists(configPath))
                    {
                        return ServiceOperationResult.Fail($"Specified my.cnf path does not exist: {configPath}");
                    }

                    originalConfigContent = await File.ReadAllTextAsync(configPath);
                    // Multiline mode makes ^ and $ match per line, so every port line in any
                    // section is rewritten, not just the first.
                    var portRegex = new Regex(@"^\s*port\s*=\s*(\d+)\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    if (portRegex.Match(originalConfigContent).Success)
                    {
                        string updatedConfigContent = portRegex.Replace(originalConfigContent, "port = " + initPort);
                        // The bind-address is forced to loopback only when a port line was found.
                        // A config without a port line is used unchanged for both settings.
                        updatedConfigContent = Regex.Replace(updatedConfigContent, @"^\s*bind-address\s*=.*$", "bind-address = 127.0.0.1", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        updatedConfigContent += Environment.NewLine;
                        await File.WriteAllTextAsync(configPath, updatedConfigContent);
                        DebugLog.Log($"Temporarily set port {initPort} in {configPath}", "Mysql(LifecycleHandler-Init)");
                    }
                    else
                    {
                        DebugLog.Log($"No port setting found in {configPath}, keeping it as is.", "Mysql(LifecycleHandler-Init)");
                    }

                    DebugLog.Log("Preparing MySQL data directory...", "Mysql(LifecycleHandler-Init)");
                    if (Directory.Exists(dataPath))
                    {
                        // The timestamp plus four random characters from GetRandomFileName keep
                        // the backup name unique even for two backups in the same second. The old
                        // data is moved, not deleted.
                        string backupName = $"{dataPath}_backup_{DateTime.Now:yyyyMMddHHmmss}_{Path.GetRandomFileName().Substring(0, 4)}";
                        DebugLog.Log($"Backing up existing data directory to {backupName}", "Mysql(LifecycleHandler-Init)");
                        try
                        {
                            Directory.Move(dataPath, backupName);
                        }
                        catch (Exception ex)
                        {
                            return ServiceOperationResult.Fail($"Failed to back up existing data directory: {ex.Message}");
                        }
                    }
                    // Recreates an empty data directory for mysqld to fill.
                    Directory.CreateDirectory(dataPath);

                    string defaultsFileArg = $"--defaults-file=\"{configPath}\"";
                    string dataDirArg = $"--datadir=\"{dataPath}\"";
                    string baseDirArg = $"--basedir=\"{basePath}\"";
                    string tmpDirArg = $"--tmpdir=\"{Path.Combine(velraNoRootPath, "tmp")}\"";

                    (bool Success, string Output, string Error) initResult;
                    // The version picks the initialization mode. Version 5.7 and any 8.x or later
                    // use --initialize-insecure, 5.1, 5.5 and 5.6 use --bootstrap with a 60-second
                    // timeout instead of the default 30, and any other version, such as 5.0 or
                    // 6.0, is rejected after the data directory was already recreated.
                    if ((parsedVersion.Major == 5 && parsedVersion.Minor >= 7) || parsedVersion.Major >= 8)
                    {
                        string initializeArgs = $"{defaultsFileArg} {dataDirArg} {baseDirArg} {tmpDirArg} --initialize-insecure";
                        DebugLog.Log($"Initializing MySQL with {mysqldExe} {initializeArgs}", "Mysql(LifecycleHandler-Init)");
                        initResult = await RunProcessAsync(mysqldExe, initializeArgs, Path.GetDirectoryName(mysqldExe)!);
                    }
                    else if (parsedVersion.Major == 5 && (parsedVersion.Minor == 1 || parsedVersion.Minor == 5 || parsedVersion.Minor == 6))
                    {
                        if (!Directory.Exists(dataPath))
                        {
                            Directory.CreateDirectory(dataPath);
                        }

                        string initializeArgs = $"{defaultsFileArg} {dataDirArg} {baseDirArg} {tmpDirArg} --bootstrap";
                        DebugLog.Log($"Initializing MySQL with {mysqldExe} {initializeArgs}", "Mysql(LifecycleHandler-Init)");
                        initResult = await RunProcessAsync(mysqldExe, initializeArgs, Path.GetDirectoryName(mysqldExe)!, 60000);
                    }
                    else
                    {
                        return ServiceOperationResult.Fail($"MySQL initialization not supported for version {config.Version}");
                    }

                    if (!initResult.Success)
                    {
                        // The mysqld error text is passed both inside the message and as the
                        // separate error field of the result.
                        return ServiceOperationResult.Fail($"MySQL initialization failed. Output: {initResult.Output} Error: {initResult.Error}", initResult.Error);
                    }

                    DebugLog.Log("MySQL data directory initialized successfully.", "Mysql(LifecycleHandler-Init)");

                    DebugLog.Log($"Starting MySQL service '{config.Name}' on port {initPort} to set the root password...", "Mysql(LifecycleHandler-Init)");
                    // The service is started while my.cnf still holds the rewritten port and
                    // bind-address. The fixed five-second wait below is the only pause before the
                    // clients connect, and no readiness check is made.
                    var serviceStartResult = await ServiceManager.ManageServiceAsync(config.Name, "start");
                    if (!serviceStartResult.Success)
                    {
                        return ServiceOperationResult.Fail($"Failed to start MySQL service after initialization: {serviceStartResult.ErrorMessage}", serviceStartResult.ServiceStandardError);
                    }
                    await Task.Delay(5000);
                    DebugLog.Log("MySQL service started.", "Mysql(LifecycleHandler-Init)");

                    string rootPassword = "CHANGE_ME";
                    // This first connection sends no password option.
                    string connectionArgs = $"-u root -h 127.0.0.1 -P {initPort} ";

                    // Uses the same 5.1, 5.5 and 5.6 test as the init step. Those versions set the
                    // password with mysqladmin, while all other accepted versions use ALTER USER
                    // through the mysql client.
                    if (parsedVersion.Major == 5 && (parsedVersion.Minor == 1 || parsedVersion.Minor == 5 || parsedVersion.Minor == 6))
                    {
                        var (successPwd, _, errorPwd) = await RunProcessAsync(mysqladminExe, connectionArgs + "password " + rootPassword, Path.GetDirectoryName(mysqladminExe)!);
                        if (!successPwd)
                        {
                            return ServiceOperationResult.Fail($"Failed to set MySQL root password: {errorPwd}");
                        }
                    }
                    else
                    {
                        var (successPwd, _, errorPwd) = await RunProcessAsync(mysqlExe, connectionArgs + "-e \"ALTER USER 'root'@'localhost' IDENTIFIED BY '" + rootPassword + "';\"", Path.GetDirectoryName(mysqlExe)!);
                        if (!successPwd)
                        {
                            return ServiceOperationResult.Fail($"Failed to set MySQL root password: {errorPwd}");
                        }
                    }

                    DebugLog.Log("MySQL root password set.", "Mysql(LifecycleHandler-Init)");

                    // From here on the password is passed with -p followed directly by the value,
                    // with no space, which is the form the MySQL client reads as an inline
                    // password.
                    connectionArgs = $"-u root -p{rootPassword} -h 127.0.0.1 -P {initPort} ";
                    // These statements remove anonymous users, the test database and its grants,
                    // then give root full rights. Each runs as its own client call, and a failing
                    // statement is only logged, so initialization still succeeds.
                    var statements = new List<string>
                    {
                        "DELETE FROM mysql.user WHERE User=''",
                        "DROP DATABASE IF EXISTS test",
                        "DELETE FROM mysql.db WHERE Db='test' OR Db='test\\_%'",
                        "GRANT ALL PRIVILEGES ON *.* TO 'root'@'localhost' WITH GRANT OPTION",
                        "FLUSH PRIVILEGES"
                    };
                    foreach (var statement in statements)
                    {
                        var (successSql, outputSql, errorSql) = await RunProcessAsync(mysqlExe, connectionArgs + "-e \"" + statement + "\"", Path.GetDirectoryName(mysqlExe)!);
                        if (!successSql)
                        {
                            DebugLog.Log($"Failed to execute '{statement}': {errorSql} Output: {outputSql}", "Mysql(LifecycleHandler-Init)");
                        }
                    }

                    DebugLog.Log("MySQL post-initialization statements executed.", "Mysql(LifecycleHandler-Init)");

                    DebugLog.Log("Stopping MySQL service...", "Mysql(LifecycleHandler-Init)");
                    // A failed stop is only logged and does not change the result.
                    var serviceStopResult = await ServiceManager.ManageServiceAsync(config.Name, "stop");
                    if (!serviceStopResult.Success)
                    {
                        DebugLog.Log($"Failed to stop MySQL service: {serviceStopResult.ErrorMessage}", "Mysql(LifecycleHandler-Init)");
                    }

                    // IsDatabaseServiceInitializedAsync checks this marker first, so later starts
                    // skip initialization.
                    string markerPath = Path.Combine(dataPath, "initialized.txt");
                    await File.WriteAllTextAsync(markerPath, $"Initialized at {DateTime.UtcNow} for {config.Name}");
                    DebugLog.Log($"MySQL '{config.Name}' initialized.", "Mysql(LifecycleHandler-Init)");

                    // The password is shown in a dialog with no owner window before the method
                    // returns Ok.
                    var dialogService = new DialogService();
                    await dialogService.ShowInfo($"Root password: {rootPassword}", "MySQL initialized", owner: null);

                    return ServiceOperationResult.Ok();
                }
                catch (Exception ex)
                {
                    return ServiceOperationResult.Fail($"MySQL initialization error: {ex.ToString()}");
                }
            }
            finally
            {
                // originalConfigContent is non-null only after my.cnf was read, so early returns
                // before that point never write the file. A failed restore is logged and does not
                // change the result already chosen.
                if (originalConfigContent != null && File.Exists(configPath))
                {
                    try
                    {
                        await File.WriteAllTextAsync(configPath, originalConfigContent);
                        DebugLog.Log($"Restored original MySQL config at {configPath}", "Mysql(LifecycleHandler-Init)");
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"Failed to restore original MySQL config: {ex.Message}", "Mysql(LifecycleHandler-Init)");
                    }
                }
            }
        }

        /// <summary>
        /// Success means the process exited within the timeout with exit code 0. Timeouts and
        /// launch exceptions return false with the reason prefixed to the error text, and nothing
        /// is thrown to the caller.
        /// </summary>
        private async Task<(bool Success, string Output, string Error)> RunProcessAsync(string fileName, string arguments, string workingDirectory, int timeoutMilliseconds = 30000)
        {
            using var process = new Process();
            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.WorkingDirectory = workingDirectory;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;

            var outputBuilder = new StringBuilder();
            var errorBuilder = new StringBuilder();

            // Both streams are read asynchronously through events, so a tool that writes a lot to
            // one stream cannot block on a full pipe while the other is being awaited.
            process.OutputDataReceived += (sender, e) => {
                if (e.Data != null) outputBuilder.AppendLine(e.Data);
            };
            process.ErrorDataReceived += (sender, e) => {
                if (e.Data != null) errorBuilder.AppendLine(e.Data);
            };

            try
            {
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // The blocking WaitForExit runs on a thread-pool thread, so the caller's thread is
                // not held for up to the timeout.
                bool exited = await Task.Run(() => process.WaitForExit(timeoutMilliseconds));

                if (exited)
                {
                    // A short pause lets output events still in flight after exit reach the
                    // builders before they are read.
                    await Task.Delay(200);
                    DebugLog.Log($"Process '{fileName}' exited with code {process.ExitCode}.", "Mysql(LifecycleHandler-RunProcess)");
                    if (process.ExitCode != 0)
                    {
                        DebugLog.Log($"Error output: {errorBuilder.ToString()}", "Mysql(LifecycleHandler-RunProcess)");
                        DebugLog.Log($"Standard output: {outputBuilder.ToString()}", "Mysql(LifecycleHandler-RunProcess)");
                    }
                    return (process.ExitCode == 0, outputBuilder.ToString(), errorBuilder.ToString());
                }
                else
                {
                    // Kill(true) ends the whole process tree, and the partial error output is then
                    // returned with a "Timeout: " prefix.
                    process.Kill(true);
                    DebugLog.Log($"Process timed out and was killed. {errorBuilder.ToString()}", "Mysql(LifecycleHandler-RunProcess)");
                    return (false, outputBuilder.ToString(), "Timeout: " + errorBuilder.ToString());
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Exception: {ex.Message}{Environment.NewLine}{errorBuilder.ToString()}", "Mysql(LifecycleHandler-RunProcess)");
                return (false, outputBuilder.ToString(), $"Exception: {ex.Message}{Environment.NewLine}{errorBuilder.ToString()}");
            }
        }

        /// <summary>
        /// Only logs the PID and reports success; it makes no check that the server accepts
        /// connections.
        /// </summary>
        public Task<ServiceOperationResult> PostStartVerifyAsync(ServiceConfig config, Process process)
        {
            DebugLog.Log($"MySQL PostStartVerify for '{config.Name}' (PID: {process.Id})", "Mysql(LifecycleHandler-Post)");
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
        /// Always reports true; data initialization is judged separately by
        /// IsDatabaseServiceInitializedAsync.
        /// </summary>
        public Task<bool> IsServiceInitializedAsync(ServiceConfig config, string velraNoRootPath)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// True when the directory exists and holds initialized.txt or any top-level file ending in
        /// .MYD or .frm. The suffix test is case-sensitive and subfolders are not searched, so a
        /// folder holding only ibdata1 and no marker counts as not initialized.
        /// </summary>
        public Task<bool> IsDatabaseServiceInitializedAsync(ServiceConfig config, string velraNoRootPath, string specificDataPath)
        {
            bool initialized = Directory.Exists(specificDataPath) && (File.Exists(Path.Combine(specificDataPath, "initialized.txt")) || Directory.EnumerateFiles(specificDataPath).Any(f => f.EndsWith(".MYD") || f.EndsWith(".frm")));

            return Task.FromResult(initialized);
        }
    }
}

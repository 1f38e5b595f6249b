using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager.LifecycleHandlers;

// PostgreSQL: before the first start, creates the cluster with initdb in the data directory that the
// service's pg_ctl command line names (-D). PostgreSQL refuses to run as root, so on Unix the data
// directory is handed to the unprivileged account and initdb runs as that account.
public class PostgreSqlLifecycleHandler : IServiceLifecycleHandler
{
    private const string LogCategory = "PostgreSqlLifecycle";

    public string ServiceNameMatcher => "PostgreSQL";

    public async Task<ServiceOperationResult> PreStartSetupAsync(ServiceConfig config, string velraNoRootPath)
    {
        DebugLog.Log($"[PreStartSetup] Preparing PostgreSQL service {config.Name}", LogCategory);
        try
        {
            string dataDir = GetDataDirectory(config, velraNoRootPath);
            // postgresql.conf (ConfHelper) puts the socket and pid file under <basePath>/tmp and the log under
            // <basePath>/logs: the account PostgreSQL runs as writes there too (sticky, like /tmp).
            foreach (var dir in new[] { "tmp", "logs" })
            {
                var path = Directory.CreateDirectory(Path.Combine(VelraNo.Services.AppSettings.basePath, dir)).FullName;
                if (!OperatingSystem.IsWindows() && ProcessPrivilegeHelper.IsElevated) File.SetUnixFileMode(path, (UnixFileMode)0x3FF);
            }

            if (await IsDatabaseServiceInitializedAsync(config, velraNoRootPath, dataDir))
            {
                EnsureOwnership(dataDir);
                return ServiceOperationResult.Ok();
            }

            return await InitDatabaseAsync(config, dataDir);
        }
        catch (Exception ex)
        {
            return ServiceOperationResult.Fail($"[PreStartSetup] Failed for {config.Name}: {ex}");
        }
    }

    public Task<ServiceOperationResult> PostStartVerifyAsync(ServiceConfig config, Process process)
    {
        return Task.FromResult(ServiceOperationResult.Ok());
    }

    public Task PreStopAsync(ServiceConfig config) => Task.CompletedTask;

    public Task PostStopAsync(ServiceConfig config) => Task.CompletedTask;

    public Task<bool> IsServiceInitializedAsync(ServiceConfig config, string velraNoRootPath)
    {
        return IsDatabaseServiceInitializedAsync(config, velraNoRootPath, GetDataDirectory(config, velraNoRootPath));
    }

    public Task<bool> IsDatabaseServiceInitializedAsync(ServiceConfig config, string velraNoRootPath, string specificDataPath)
    {
        return Task.FromResult(!string.IsNullOrEmpty(specificDataPath) && File.Exists(Path.Combine(specificDataPath, "PG_VERSION")));
    }

    // The -D folder of the pg_ctl command line, else <root>/database/postgresql/<version>.
    private static string GetDataDirectory(ServiceConfig config, string velraNoRootPath)
    {
        var match = Regex.Match(config.Arguments ?? string.Empty, @"(?:^|\s)-D\s+(?:""([^""]+)""|(\S+))");
        if (match.Success)
        {
            return match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
        }

        return Path.Combine(velraNoRootPath, "database", "postgresql", config.Version ?? VelraNoConfiguration.DefaultVersion);
    }

    private async Task<ServiceOperationResult> InitDatabaseAsync(ServiceConfig config, string dataDir)
    {
        string binDir = Path.GetDirectoryName(config.ExecutablePath) ?? config.WorkingDirectory;
        string initdb = Path.Combine(binDir, OperatingSystem.IsWindows() ? "initdb.exe" : "initdb");
        if (!File.Exists(initdb))
        {
            return ServiceOperationResult.Fail($"initdb not found at {initdb}, cannot initialize {config.Name}.");
        }

        if (Directory.Exists(dataDir) && Directory.GetFileSystemEntries(dataDir).Length > 0)
        {
            string backupPath = $"{dataDir}.backup.{DateTime.Now:yyyyMMdd_HHmmss}";
            DebugLog.Log($"[DatabaseInit] Data directory {dataDir} is not an initialized cluster, moving it to {backupPath}", LogCategory);
            Directory.Move(dataDir, backupPath);
        }
        Directory.CreateDirectory(dataDir);
        EnsureOwnership(dataDir);

        string arguments = $"-D \"{dataDir}\" -U postgres -A trust -E UTF8";
        DebugLog.Log($"[DatabaseInit] Executing: {initdb} {arguments}", LogCategory);

        (bool success, int exitCode, string output, string errorMessage) result;
        if (OperatingSystem.IsWindows())
        {
            // initdb drops administrator rights by itself on Windows.
            result = await Task.Run(() => RunAndWait(initdb, arguments, binDir, 120_000));
        }
        else
        {
            result = await Task.Run(() => ProcessPrivilegeHelper.RunUnprivilegedAndWait(initdb, arguments, binDir, null, 120_000));
        }

        if (!result.success || !File.Exists(Path.Combine(dataDir, "PG_VERSION")))
        {
            return ServiceOperationResult.Fail($"Failed to initialize PostgreSQL database for {config.Name} (exit code {result.exitCode}): {result.errorMessage}", result.output + result.errorMessage);
        }

        DebugLog.Log($"[DatabaseInit] PostgreSQL cluster created in {dataDir}", LogCategory);
        return ServiceOperationResult.Ok();
    }

    // When running as root on Unix, the cluster folder must belong to the account PostgreSQL runs as.
    private static void EnsureOwnership(string dataDir)
    {
        if (OperatingSystem.IsWindows() || !ProcessPrivilegeHelper.IsElevated)
        {
            return;
        }

        var user = ProcessPrivilegeHelper.UnprivilegedUser;
        var result = RunAndWait("chown", $"-R {user}: \"{dataDir}\"", "/", 60_000);
        if (!result.success)
        {
            DebugLog.Log($"[PreStartSetup] chown of {dataDir} to {user} failed: {result.errorMessage}", LogCategory);
        }
        else if (!OperatingSystem.IsWindows())
        {
            File.SetUnixFileMode(dataDir, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }
    }

    private static (bool success, int exitCode, string output, string errorMessage) RunAndWait(string fileName, string arguments, string workingDirectory, int timeoutMs)
    {
        try
        {
            using var process = ProcessManager.GetProcess(fileName, arguments);
            process.StartInfo.RedirectStandardInput = false;
            process.StartInfo.WorkingDirectory = workingDirectory;
            process.Start();
            var stdOut = process.StandardOutput.ReadToEndAsync();
            var stdErr = process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(timeoutMs))
            {
                process.Kill(true);
                return (false, -1, string.Empty, "Timed out");
            }
            return (process.ExitCode == 0, process.ExitCode, stdOut.Result, stdErr.Result);
        }
        catch (Exception ex)
        {
            return (false, -1, string.Empty, ex.Message);
        }
    }
}

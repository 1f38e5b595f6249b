using System.Diagnostics;
using System.Runtime.Versioning;
using System.ServiceProcess;
using VelraNo.Utils;

namespace VelraNo.Helpers;

/// <summary>
/// Both sc.exe and ServiceController exist only on Windows.
/// </summary>
[SupportedOSPlatform("windows")]
public static class ServiceInstallManager
{
    // Windows service name
    private const string ServiceName = "VelraNoService";

    // Construct full service executable path
    private static readonly string ServiceExePath = Path.Combine(
        AppContext.BaseDirectory,
        "VelraNo-Service.exe"
    );

    /// <summary>
    /// Sets whether to start at Windows startup
    /// </summary>
    /// <param name="IsLaunchAtStartup">true = start at startup, false = remove startup start</param>
    public static async Task SetLaunchAtStartUp(bool IsLaunchAtStartup)
    {
        DebugLog.Log("[Service] Service executable path: " + ServiceExePath, "Service Install Manager", "ServiceInstall.log");

        // Exceptions are logged and not rethrown, so callers cannot tell whether installing or
        // uninstalling succeeded.
        try
        {
            // Execute service installation
            if (IsLaunchAtStartup)
            {
                await InstallServiceAsync();
            }

            // Execute service uninstallation
            else
            {
                await UninstallServiceAsync();
            }
        }
        catch (Exception ex)
        {
            DebugLog.Log("[Service] An exception occurred while updating the service: " + ex.Message, "Service Install Manager", "ServiceInstall.log");
        }

        return;
    }


    /// <summary>
    /// Checks if the service is already installed
    /// </summary>
    /// <returns>true = installed, false = not installed</returns>
    public static bool IsServiceInstalled()
    {
        try
        {
            using var service = new ServiceController(ServiceName);
            var status = service.Status;  // This will throw an exception if the service doesn't exist
            return true;
        }
        catch (InvalidOperationException)
        {
            // Only InvalidOperationException means not installed. Any other exception propagates
            // to the caller.
            return false;
        }
    }

    /// <summary>
    /// Uninstalls the service and cleans up resources
    /// </summary>
    private static async Task UninstallServiceAsync()
    {
        DebugLog.Log("[Service] Stopping service...", "Service Install Manager", "ServiceInstall.log");
        await RunSc($"stop \"{ServiceName}\"");   // Continue uninstallation even if failed

        DebugLog.Log($"[Service] Deleting service: {ServiceName}", "Service Install Manager", "ServiceInstall.log");
        await RunSc($"delete \"{ServiceName}\"");
    }

    /// <summary>
    /// Installs the service and configures automatic startup
    /// </summary>
    private static async Task InstallServiceAsync()
    {
        DebugLog.Log("[Service] Starting service installation...", "Service Install Manager", "ServiceInstall.log");

        // sc.exe requires a space after "binPath=", "type=" and "start=". The escaped inner quotes
        // keep a path with spaces together, e.g. binPath= "\"C:\App Dir\VelraNo-Service.exe\"".
        var args = $"create \"{ServiceName}\" binPath= \"\\\"{ServiceExePath}\\\"\" type= own start= auto";
        // Creating the service does not start it. With start= auto it runs from the next boot.
        await RunSc(args);

        // Configure service description
        await RunSc($"description \"{ServiceName}\" \"Service of VelraNo Client\"");
    }


    /// <summary>
    /// Helper method: Execute system SC command
    /// </summary>
    /// <param name="arguments">SC command arguments</param>
    /// <returns>Asynchronous task</returns>
    private static Task RunSc(string arguments)
    {
        DebugLog.Log($"[SC.exe] Executing command: {arguments}", "Service Install Manager", "ServiceInstall.log");

        var proc = new Process
        {
            StartInfo = new ProcessStartInfo("sc.exe", arguments)
            {
                RedirectStandardOutput = true,  // Can redirect standard output
                UseShellExecute = false,        // Disable shell execution for security
                CreateNoWindow = true           // Don't create window
            }
        };

        // Start throws if sc.exe cannot be launched, and SetLaunchAtStartUp catches and logs that.
        proc.Start();
        // The task completes when sc.exe exits, whatever its exit code, so a failed step does not
        // stop the next one.
        return proc.WaitForExitAsync();  // Use async waiting for process completion
    }
}

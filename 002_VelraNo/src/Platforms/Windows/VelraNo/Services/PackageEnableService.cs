/*
 * Turns an installed service on or off and reports the outcome as a PackageEnableResult instead of
 * throwing. Enabling generates the service's configuration through PackageInstaller and then saves
 * the enabled flag. Disabling removes the service's shims, saves the flag and rebuilds the system
 * environment using the stored path priority mode. A service already in the requested state
 * returns Ok without doing any work.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.PackageManager;

namespace VelraNo.Services;

/// <summary>
/// Status tells callers whether the service was found and whether the change worked; Detail holds
/// the exception message only on failure.
/// </summary>
public sealed class PackageEnableResult
{
    public PackageEnableStatus Status { get; init; }
    public bool Enabled { get; init; }
    public bool PathInjected { get; init; }
    public string? Detail { get; init; }

    public static PackageEnableResult Ok(bool enabled, bool pathInjected) =>
        new() { Status = PackageEnableStatus.Ok, Enabled = enabled, PathInjected = pathInjected };

    public static readonly PackageEnableResult NotFound = new() { Status = PackageEnableStatus.NotFound };

    public static PackageEnableResult Fail(string detail) =>
        new() { Status = PackageEnableStatus.Failed, Detail = detail };
}

public static class PackageEnableService
{
    public static async Task<PackageEnableResult> EnableAsync(string name, string? majorVersion = null)
    {
        var svc = FindService(name, majorVersion);
        if (svc == null) return PackageEnableResult.NotFound;

        if (svc.IsEnabled)
        {
            // An enabled service is reported as enabled with its path in place, and its
            // configuration is not generated again.
            return PackageEnableResult.Ok(true, true);
        }

        try
        {
            var installer = new PackageInstaller(svc.ServiceName, svc.MajorVersion);
            await installer.GenerateConfCmdOnly();
            // The flag is set and saved only after configuration generation succeeds, so an
            // exception leaves the service disabled.
            svc.IsEnabled = true;
            DatabaseHelper.UpdateServiceStatus(svc);
            return PackageEnableResult.Ok(true, true);
        }
        catch (Exception ex)
        {
            return PackageEnableResult.Fail(ex.Message);
        }
    }

    public static async Task<PackageEnableResult> DisableAsync(string name, string? majorVersion = null)
    {
        var svc = FindService(name, majorVersion);
        if (svc == null) return PackageEnableResult.NotFound;

        if (!svc.IsEnabled)
        {
            return PackageEnableResult.Ok(false, false);
        }

        try
        {
            // Shims are removed before the flag changes, so a removal error leaves the service
            // marked enabled.
            ShimManager.RemoveShimsForService(svc.ServiceName, svc.MajorVersion);
            svc.IsEnabled = false;
            DatabaseHelper.UpdateServiceStatus(svc);
            // The environment rebuild runs on a worker thread; if it throws, the disabled flag is
            // already saved but Fail is returned.
            await System.Threading.Tasks.Task.Run(() =>
                SystemPathManager.UpdateSystemEnvironment(DatabaseHelper.GetPathPriorityMode()));
            return PackageEnableResult.Ok(false, false);
        }
        catch (Exception ex)
        {
            return PackageEnableResult.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Only installed services match. A null majorVersion accepts any version, and when several
    /// match, the first in list order is used.
    /// </summary>
    private static ServiceItemModel? FindService(string name, string? majorVersion)
    {
        var candidates = (AppSettings.Instance.AllServices ?? new())
            .Where(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase) && s.IsInstalled
                        && (majorVersion == null || s.MajorVersion == majorVersion))
            .ToList();

        if (candidates.Count == 0) return null;
        if (candidates.Count == 1) return candidates[0];

        return candidates[0];
    }
}

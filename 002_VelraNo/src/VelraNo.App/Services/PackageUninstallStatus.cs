namespace VelraNo.Services;

/// <summary>Outcome of PackageUninstallService.UninstallAsync.</summary>
public enum PackageUninstallStatus
{
    Ok,
    NotFound,
    Running,
    Failed
}

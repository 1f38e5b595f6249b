namespace VelraNo.Services;

/// <summary>Outcome of PackageInstallService.InstallAsync.</summary>
public enum PackageInstallStatus
{
    Ok,
    NotFound,
    Failed
}

/// <summary>Step of an install that PackageProgress reports.</summary>
public enum PackageInstallPhase
{
    Download,
    Verify,
    Extract,
    Configure,
    Finalize
}

/// <summary>Outcome of PackageEnableService.EnableAsync/DisableAsync.</summary>
public enum PackageEnableStatus
{
    Ok,
    NotFound,
    Failed
}

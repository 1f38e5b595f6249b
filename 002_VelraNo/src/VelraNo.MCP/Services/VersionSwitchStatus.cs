namespace VelraNo.Services;

/// <summary>Outcome of VersionSwitchService.SwitchVersionAsync.</summary>
public enum VersionSwitchStatus
{
    Ok,
    NotInstalled,
    Failed
}

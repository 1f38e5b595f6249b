namespace VelraNo.Services;

/// <summary>
/// Outcome of a version switch: a status plus an optional detail message.
/// </summary>
public sealed class VersionSwitchResult
{
    /// <summary>
    /// These instances are shared. Init-only properties keep them from being changed after
    /// creation, and their Detail stays null.
    /// </summary>
    public static readonly VersionSwitchResult Ok = new() { Status = VersionSwitchStatus.Ok };
    public static readonly VersionSwitchResult NotInstalled = new() { Status = VersionSwitchStatus.NotInstalled };

    public VersionSwitchStatus Status { get; init; }

    public string? Detail { get; init; }

    public static VersionSwitchResult Fail(string detail)
        => new() { Status = VersionSwitchStatus.Failed, Detail = detail };
}

namespace VelraNo.Services.Bridge;

/// <summary>Wire state of a service (BridgeServiceMapper.ToWire).</summary>
public enum BridgeServiceStatus { Running, Stopped, NotInstalled, UNKNOWN }

/// <summary>One tunnel tool's saved settings and websites (tunnel.list).</summary>
public sealed class TunnelRecord
{
    public string Tool { get; init; } = string.Empty;
    public IReadOnlyDictionary<string, string> Settings { get; init; } = new Dictionary<string, string>();
    public IReadOnlyList<TunnelWebsiteRow> Websites { get; init; } = new List<TunnelWebsiteRow>();
    public BridgeServiceStatus ServiceStatus { get; init; }
    public bool? HasCertFile { get; init; }
}

public sealed class TunnelWebsiteRow
{
    public string? LocalDomain { get; init; }
    public string? CustomDomain { get; init; }
    public string? SubDomain { get; init; }
    public string? PrimaryDomain { get; init; }
    public string? AcmeCertName { get; init; }
}

/// <summary>A tunnel.update call: null fields keep the saved value.</summary>
public sealed class TunnelUpdateRequest
{
    public string? Tool { get; init; }
    public string? ServerAddr { get; init; }
    public string? ServerPort { get; init; }
    public string? AuthToken { get; init; }
    public List<TunnelWebsiteUpdate>? Websites { get; init; }
}

public sealed class TunnelWebsiteUpdate
{
    public string LocalDomain { get; init; } = string.Empty;
    public string? CustomDomain { get; init; }
    public string? SubDomain { get; init; }
    public string? PrimaryDomain { get; init; }
    public string? AcmeCertName { get; init; }
}

/// <summary>The saved tunnel settings before a merge.</summary>
public sealed class TunnelExistingConfig
{
    public string? ServerAddr { get; init; }
    public string? ServerPort { get; init; }
    public string? AuthToken { get; init; }
    public string? TunnelId { get; init; }
    public string? PrimaryDomain { get; init; }
    public List<TunnelWebsiteUpdate>? Websites { get; init; }
}

/// <summary>Saved settings merged with an update (BridgeTunnelMerge.Merge).</summary>
public sealed class TunnelMergedConfig
{
    public string ServerAddr { get; init; } = string.Empty;
    public string ServerPort { get; init; } = string.Empty;
    public string AuthToken { get; init; } = string.Empty;
    public string TunnelId { get; init; } = string.Empty;
    public string PrimaryDomain { get; init; } = string.Empty;
    public List<TunnelWebsiteUpdate> Websites { get; init; } = new();
}

public sealed class TunnelUpdateResult
{
    public bool Success { get; init; }
    public string? Detail { get; init; }
    public static TunnelUpdateResult Ok { get; } = new() { Success = true };
    public static TunnelUpdateResult Fail(string detail) => new() { Detail = detail };
}

public sealed class TunnelDeleteResult
{
    public bool Success { get; init; }
    public string? Detail { get; init; }
    public static TunnelDeleteResult Ok { get; } = new() { Success = true };
    public static TunnelDeleteResult Fail(string detail) => new() { Detail = detail };
}

/// <summary>A backup.set_schedule call: null fields keep the saved value.</summary>
public sealed class BackupScheduleUpdateRequest
{
    public bool? Enabled { get; init; }
    public string? Time { get; init; }
    public int? RetentionDays { get; init; }
    public string? BackupFolder { get; init; }
    public List<string>? Modules { get; init; }
    public string? EveryPeriod { get; init; }
    public string? WeekDay { get; init; }
    public int? MonthDay { get; init; }
}

public sealed class BackupScheduleUpdateResult
{
    public bool Success { get; init; }
    public bool InvalidParams { get; init; }
    public string? Detail { get; init; }
    public BackupSchedule? Schedule { get; init; }
    public static BackupScheduleUpdateResult Ok(BackupSchedule schedule) => new() { Success = true, Schedule = schedule };
    public static BackupScheduleUpdateResult BadArguments(string detail) => new() { InvalidParams = true, Detail = detail };
    public static BackupScheduleUpdateResult Fail(string detail) => new() { Detail = detail };
}

using System;
using System.Collections.Generic;

namespace VelraNo.Services.Bridge;

/// <summary>One installed-package row as published by the bridge's pkg.list.</summary>
public sealed class InstalledPackageRecord
{
    public string Name { get; init; } = "";
    public string DisplayName { get; init; } = "";
    public string MajorVersion { get; init; } = "";
    public string Version { get; init; } = "";
    /// <summary>
    /// Held as the enum here, whereas ServiceRecord carries its state as a string.
    /// </summary>
    public BridgeServiceStatus State { get; init; }
    public bool IsEnabled { get; init; }
    public string Category { get; init; } = "";
    public bool IsDefault { get; init; }
}

/// <summary>One package available for install: its name, versions and whether it
/// needs a VIP plan.</summary>
public sealed class AvailablePackageRecord
{
    public string Name { get; init; } = "";
    /// <summary>
    /// Defaults to an empty list so a record without versions can be enumerated without a null
    /// check.
    /// </summary>
    public IReadOnlyList<string> Versions { get; init; } = new List<string>();
    public bool Vip { get; init; }
}

/// <summary>
/// The installed-package groups plus the default version per environment type.
/// </summary>
public sealed class EnvInfo
{
    /// <summary>
    /// Empty by default. A null Default* value means no default version was given for that type.
    /// </summary>
    public IReadOnlyList<PackageGroup> InstalledPackages { get; init; } = new List<PackageGroup>();
    public string? DefaultPhp { get; init; }
    public string? DefaultNode { get; init; }
    public string? DefaultPython { get; init; }
    public string? DefaultGo { get; init; }
    public string? DefaultOpenjdk { get; init; }
    public string? DefaultRuby { get; init; }
    public string? DefaultRust { get; init; }
    public string? DefaultMariadb { get; init; }
    public string? DefaultMysql { get; init; }
    public string? DefaultPostgresql { get; init; }
    public string? DefaultMongodb { get; init; }
    public string? DefaultDotnetsdk { get; init; }
    public string? DefaultMono { get; init; }
}

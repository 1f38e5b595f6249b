/*
 * Holds init-only data objects that carry bridge results about services, websites and packages.
 * String and list properties start with empty or wire-default values, so an object initializer
 * that omits them leaves them non-null. Optional facts use nullable types.
 */
using System;
using System.Collections.Generic;

namespace VelraNo.Services.Bridge;

/// <summary>One service row as published by the bridge's server.list.</summary>
public sealed class ServiceRecord
{
    public string Name { get; init; } = "";
    public string DisplayName { get; init; } = "";
    public string Category { get; init; } = "";
    public string Version { get; init; } = "";
    public string MajorVersion { get; init; } = "";
    public bool IsInstalled { get; init; }
    public bool IsService { get; init; }
    /// <summary>
    /// State is stored as a status name string rather than the enum, starting as the name of
    /// UNKNOWN. ServiceLiveStatus.Status holds the enum itself.
    /// </summary>
    public string State { get; init; } = nameof(BridgeServiceStatus.UNKNOWN);
    public bool IsVip { get; init; }
    /// <summary>
    /// Null means no port was given for the service.
    /// </summary>
    public int? Port { get; init; }
}

/// <summary>Live status of one service.</summary>
public sealed class ServiceLiveStatus
{
    public BridgeServiceStatus Status { get; init; }
    public int? Pid { get; init; }
    public int? Port { get; init; }
}

/// <summary>Outcome of a service action.</summary>
public sealed class ServiceActionResult
{
    public bool Ok { get; init; }
    public string? Detail { get; init; }
}

/// <summary>Bounded tail of a service log file.</summary>
public sealed class LogReadResult
{
    public string Path { get; init; } = "";
    public IReadOnlyList<string> Lines { get; init; } = new List<string>();
}

/// <summary>Outcome of <c>server.portcheck</c>.</summary>
public sealed class PortCheckResult
{
    public bool InUse { get; init; }
    /// <summary>
    /// Pid and ProcessName are nullable, so they can stay unset when no owning process is reported.
    /// </summary>
    public int? Pid { get; init; }
    public string? ProcessName { get; init; }
}

/// <summary>One website row as published by the bridge.</summary>
public sealed class WebsiteRecord
{
    public string Name { get; init; } = "";
    public IReadOnlyList<string> Domains { get; init; } = new List<string>();
    /// <summary>
    /// These defaults are wire strings, not model enums. BridgeWebsiteMapper translates Scheme,
    /// Type, Server and SslMode to and from the app's enums.
    /// </summary>
    public string Scheme { get; init; } = BridgeOptionNames.SchemeValues.HttpHttps;
    public string Type { get; init; } = BridgeOptionNames.TypeValues.Php;
    public string RootPath { get; init; } = "";
    public string? PhpVersion { get; init; }
    public string? Rewrite { get; init; }
    public string Server { get; init; } = BridgeOptionNames.ServerValues.Nginx;
    public bool Ssl { get; init; }
    public string SslMode { get; init; } = BridgeOptionNames.SslModeValues.Velrano;
    public bool Enabled { get; init; }
    public bool Starred { get; init; }
    /// <summary>
    /// The ports default to 80 and 443 when not set.
    /// </summary>
    public int HttpPort { get; init; } = 80;
    public int HttpsPort { get; init; } = 443;
    public bool CorsEnabled { get; init; }
    public bool FullyCustomMode { get; init; }
    public string? ProxyHost { get; init; }
    public int? ProxyPort { get; init; }
    public string? RedirectUrl { get; init; }
    public int? RedirectCode { get; init; }
}

/// <summary>One package group: its name, its versions and the current one.</summary>
public sealed class PackageGroup
{
    public string Name { get; init; } = "";
    public IReadOnlyList<string> Versions { get; init; } = new List<string>();
    /// <summary>
    /// Current is nullable, so a group can list versions without naming a current one.
    /// </summary>
    public string? Current { get; init; }
}

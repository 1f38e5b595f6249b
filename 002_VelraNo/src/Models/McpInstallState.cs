using System;

namespace VelraNo.Models;

/// <summary>
/// These are the values of McpInstallStatus.State. Initial() uses Idle, the state before any check
/// has run.
/// </summary>
public enum McpInstallState
{
    Idle,

    Checking,

    Ready,

    NotInstalled,

    OutdatedBinary,

    Error,

    Installed,

    UpgradeAvailable,

    InvalidBinary,

    PermissionError,

    VelranoNotRunning,

    UnknownError
}

/// <summary>
/// Snapshot of the VelraNo MCP CLI detection result.
/// </summary>
public sealed class McpInstallStatus
{
    /// <summary>
    /// Current state of the detection.
    /// </summary>
    public McpInstallState State { get; init; }

    /// <summary>
    /// In a snapshot from Initial(), every member except State and LastCheckedAt keeps its default,
    /// either null or false.
    /// </summary>
    public string? BinaryPath { get; init; }

    public string? CurrentVersion { get; init; }

    public string? RequiredVersion { get; init; }

    public bool BridgeReachable { get; init; }

    public bool TokenReadable { get; init; }

    public string? Message { get; init; }

    /// <summary>
    /// UTC timestamp of when this snapshot was produced.
    /// </summary>
    public DateTime LastCheckedAt { get; init; } = DateTime.UtcNow;

    /// <summary>
    /// Creates a snapshot representing the un-checked initial state.
    /// </summary>
    public static McpInstallStatus Initial() => new()
    {
        State = McpInstallState.Idle
    };
}

using System;
using System.Collections.Generic;

namespace VelraNo.Models;

/// <summary>
/// Stable client-kind identifiers shared between the gateway (for key scope), the header
/// classifier, and the profile generator. Per the Mapping
/// and Client Profile PRD, the list is fixed at release — changing it is a deliberate
/// release+schema change because these strings are persisted in the config database and
/// serialized/persisted in mapping/profile external contracts.
///
/// Dash-canonical ("claude-code" not "claude_code"); normalization replaces "_" with "-"
/// before lookup so both forms classify identically.
/// </summary>
public static class AiGatewayClientKinds
{
    // Ids of the kinds that client cards name (the same ids as in All).
    public const string ClaudeCode = "claude-code";
    public const string Codex = "codex";
    public const string OpenClaw = "openclaw";

    /// <summary>
    /// " claude_code " becomes "claude-code". Null, empty or whitespace-only input gives null. Case
    /// is not folded, so "Claude-Code" matches no id.
    /// </summary>
    public static string? Normalize(string? clientKind) => clientKind?.Trim().Replace('_', '-') is { Length: > 0 } c ? c : null;

    public static string? DisplayName(string? clientKind)
    {
        string? normalized = Normalize(clientKind);
        foreach (var (id, displayName) in All)
        {
            // The comparison is ordinal and case-sensitive. A null normalized value matches no
            // entry.
            if (string.Equals(id, normalized, StringComparison.Ordinal))
                return displayName;
        }
        return null;
    }

    /// <summary>All known client kinds with PRD-defined display names, in PRD order.</summary>
    public static readonly IReadOnlyList<(string Id, string DisplayName)> All =
    [
        ("claude-code", "Claude Code"),
        ("cursor", "Cursor"),
        ("codex", "Codex"),
        ("opencode", "OpenCode"),
        ("factory-droid", "Factory Droid"),
        ("openclaw", "OpenClaw"),
        ("genericcli", "GenericCLI"),
    ];
}

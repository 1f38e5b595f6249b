/*
 * Turns a client kind string into a bundled icon asset name by normalizing it and looking it up in
 * a fixed table, falling back to a generic icon name.
 */
using System;
using System.Collections.Generic;

namespace VelraNo.Models;

/// <summary>Maps gateway <c>detected_clients.client_kind</c> to bundled PNG asset names (plain names, not .png).</summary>
public static class AiGatewayClientIcons
{
    public const string Fallback = "ai_gateway_clients";

    /// <summary>
    /// Keys ignore case, so "Codex" resolves like "codex".
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Map =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["cursor"] = "cursor",
            ["claude-code"] = "claude",
            ["codex"] = "codex",
            ["codex-subagent"] = "codex-subagent",
            ["openclaw"] = "openclaw",
            ["hermes-agent"] = "hermes",
            ["qclaw"] = "qclaw",
        };

    public static string Resolve(string? clientKind)
    {
        // Underscores become hyphens, so "claude_code" matches the "claude-code" key.
        var key = clientKind?.Trim().Replace('_', '-');
        // Null, whitespace-only and unmapped kinds all return Fallback.
        if (string.IsNullOrEmpty(key) || !Map.TryGetValue(key, out var iconName))
            return Fallback;

        return iconName;
    }
}

using System.Text.Json.Nodes;

namespace Velrano.CliKey;

/// <summary>Where a key-management write takes its authority from (AiGatewayAdminClient.UpdateKeyRoutingPolicyAsync).</summary>
public enum PersistedCliKeySource
{
    /// <summary>The gateway's admin token alone.</summary>
    Local,
    /// <summary>The signed-in VelraNo account; its token goes along as "authorization".</summary>
    Cloud,
}

public readonly record struct PersistedCliKeyCredential(PersistedCliKeySource Format, string? Token)
{
    public JsonNode ToJsonNode() => new JsonObject { ["format"] = Format.ToString().ToLowerInvariant(), ["token"] = Token };
}

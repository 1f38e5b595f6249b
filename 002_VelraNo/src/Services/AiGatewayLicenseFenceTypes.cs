using System;
using System.Text.Json.Serialization;

namespace VelraNo.Services;

/// <summary>State of the local licence fence (<see cref="AiGatewayLicenseFence"/>).</summary>
public enum AiGatewayFenceState
{
    /// <summary>Nothing established yet.</summary>
    Pending,

    /// <summary>A new fence id was chosen and is being rotated in at the gateway.</summary>
    PendingRotation,

    /// <summary>The gateway holds the fence id recorded for the current owner.</summary>
    Established,

    /// <summary>The gateway answered with another fence id.</summary>
    MismatchSeen,
}

/// <summary>The gateway's answer to a licence-session rotation (admin API).</summary>
public sealed class AiGatewayFenceRotation
{
    [JsonPropertyName("fence_id")]
    public string FenceId { get; set; } = string.Empty;

    [JsonPropertyName("rotated_at")]
    public string RotatedAt { get; set; } = string.Empty;
}

/// <summary>The persisted fence snapshot (<c>ai-gateway-license-fence.json</c>).</summary>
internal sealed record FenceSnapshot
{
    [JsonPropertyName("state")]
    public string? State { get; init; }

    [JsonPropertyName("fence_id")]
    public string? FenceId { get; init; }

    [JsonPropertyName("rotated_at")]
    public string? RotatedAt { get; init; }

    [JsonPropertyName("pending_fence_id")]
    public string? PendingFenceId { get; init; }

    [JsonPropertyName("previous_fence_id")]
    public string? PreviousFenceId { get; init; }

    [JsonPropertyName("pending_owner")]
    public string? PendingOwner { get; init; }

    [JsonPropertyName("owner")]
    public string? OwnerUsername { get; init; }
}

/// <summary>The gateway's admin API could not be reached; <see cref="ErrorKey"/> names the reason for the user.</summary>
public class AiGatewayAdminUnavailableException : Exception
{
    public string ErrorKey { get; }

    public AiGatewayAdminUnavailableException(string errorKey, Exception? innerException = null)
        : base(errorKey, innerException)
    {
        ErrorKey = errorKey;
    }
}

/// <summary>The licence fence could not be set up because the gateway was unavailable.</summary>
public class AiGatewayFenceSetupException : Exception
{
    public string ErrorKey { get; }

    public AiGatewayFenceSetupException(string errorKey, Exception innerException)
        : base(errorKey, innerException)
    {
        ErrorKey = errorKey;
    }
}

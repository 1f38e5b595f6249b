/*
 * License shapes exchanged with the gateway. AiGatewayLicense is read from the gateway. The two
 * push classes are serialized and sent to it. AiGatewayLicenseV4Push is built from an
 * EntitlementLicense through From. AiGatewayLicensePush carries the fields of the other push
 * format, with its signature version set apart.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class AiGatewayLicense
{
    [JsonPropertyName("tier")]
    public string Tier { get; set; } = string.Empty;

    [JsonPropertyName("features")]
    public List<string>? Features { get; set; }

    [JsonPropertyName("expires_at")]
    public string? ExpiresAt { get; set; }

    [JsonPropertyName("is_vip")]
    public bool IsVip { get; set; }

    [JsonPropertyName("supported_license_versions")]
    public List<int>? SupportedLicenseVersions { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }
}

public class AiGatewayLicenseV4Push
{
    /// <summary>
    /// This default of 4 holds only for hand-built objects, because From overwrites it with the
    /// source license's own V.
    /// </summary>
    [JsonPropertyName("v")]
    public int V { get; set; } = 4;

    [JsonPropertyName("tier")]
    public string Tier { get; set; } = string.Empty;

    [JsonPropertyName("plan_status")]
    public string? PlanStatus { get; set; }

    [JsonPropertyName("features")]
    public List<string> Features { get; set; } = new();

    [JsonPropertyName("expires_at")]
    public string? ExpiresAt { get; set; }

    [JsonPropertyName("machine_fingerprint")]
    public string? MachineFingerprint { get; set; }

    [JsonPropertyName("nonce")]
    public string Nonce { get; set; } = string.Empty;

    [JsonPropertyName("signature")]
    public string Signature { get; set; } = string.Empty;

    /// <summary>
    /// Copies each field one to one from the entitlement, with no validation or defaults. A null
    /// license throws NullReferenceException at the first member access.
    /// </summary>
    public static AiGatewayLicenseV4Push From(EntitlementLicense license)
    {
        return new AiGatewayLicenseV4Push
        {
            V = license.V,
            Tier = license.Tier,
            PlanStatus = license.PlanStatus,
            Features = license.Features,
            ExpiresAt = license.ExpiresAt,
            MachineFingerprint = license.MachineFingerprint,
            Nonce = license.Nonce,
            Signature = license.Signature
        };
    }
}

public class AiGatewayLicensePush
{
    [JsonPropertyName("tier")]
    public string Tier { get; set; } = string.Empty;

    [JsonPropertyName("plan_status")]
    public string? PlanStatus { get; set; }

    [JsonPropertyName("features")]
    public List<string> Features { get; set; } = new();

    /// <summary>
    /// Unlike the V4 payload, this expiry is non-nullable and is sent as an empty string when
    /// unset.
    /// </summary>
    [JsonPropertyName("expires_at")]
    public string ExpiresAt { get; set; } = string.Empty;

    [JsonPropertyName("signature")]
    public string Signature { get; set; } = string.Empty;

    [JsonPropertyName("nonce")]
    public string Nonce { get; set; } = string.Empty;

    [JsonPropertyName("signed_at")]
    public string? SignedAt { get; set; }

    /// <summary>
    /// Serialized as 1 unless the caller sets another value.
    /// </summary>
    [JsonPropertyName("sig_version")]
    public int SigVersion { get; set; } = 1;
}

using System.Text.Json.Serialization;
using VelraNo.Models;

namespace VelraNo.Services.Entitlement;

/// <summary>
/// The persisted form of the signed license: the license itself plus the identity of the account it is cached for.
/// </summary>
public sealed class EntitlementLicenseEnvelope
{
    /// <summary>Envelope schema version. Version 1 indicates an envelope with owner context.</summary>
    [JsonPropertyName("schema_version")]
    public int SchemaVersion { get; set; }

    /// <summary>The account the licence was cached for.</summary>
    [JsonPropertyName("owner")]
    public string? Owner { get; set; }

    /// <summary>The signed entitlement license.</summary>
    [JsonPropertyName("license")]
    public EntitlementLicense? License { get; set; }

    /// <summary>The current schema version identifier for <see cref="EntitlementLicenseEnvelope"/>.</summary>
    public const int CurrentSchemaVersion = 1;
}

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public partial record EntitlementLicense(
    [property: JsonPropertyName("v")]
    int V,
    [property: JsonPropertyName("tier")]
    string Tier,
    [property: JsonPropertyName("plan_status")]
    string PlanStatus,
    [property: JsonPropertyName("features")]
    List<string> Features,
    [property: JsonPropertyName("expires_at")]
    string ExpiresAt,
    [property: JsonPropertyName("machine_fingerprint")]
    string MachineFingerprint,
    [property: JsonPropertyName("nonce")]
    string Nonce,
    [property: JsonPropertyName("signature")]
    string Signature);

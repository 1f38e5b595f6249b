/*
 * Request body naming the provider to authorize and the acknowledged risk version. Both default to
 * empty.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class SubscriptionStartRequest
{
    [JsonPropertyName("provider")]
    public string Provider { get; set; } = "";

    [JsonPropertyName("risk_ack_version")]
    public string RiskAckVersion { get; set; } = "";
}

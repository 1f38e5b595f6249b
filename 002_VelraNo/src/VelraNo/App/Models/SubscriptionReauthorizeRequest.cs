/*
 * Request body carrying only the risk acknowledgement version for reauthorizing; it defaults to
 * empty.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class SubscriptionReauthorizeRequest
{
    [JsonPropertyName("risk_ack_version")]
    public string RiskAckVersion { get; set; } = "";
}

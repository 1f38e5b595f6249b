/*
 * Holds the status string from a gateway health reply, or empty when omitted.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class AiGatewayHealth
{
    [JsonPropertyName("status")]
    public string Status { get; set; } = string.Empty;
}

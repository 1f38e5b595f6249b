/*
 * Describes the channel type, base URL and API key to probe, plus an optional pay-as-you-go base
 * URL.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class ChannelProbeRequest
{
    [JsonPropertyName("channel_type")] public string ChannelType { get; set; } = "";
    [JsonPropertyName("base_url")] public string BaseUrl { get; set; } = "";
    [JsonPropertyName("api_key")] public string ApiKey { get; set; } = "";
    /// <summary>
    /// Dropped from the serialized JSON when null.
    /// </summary>
    [JsonPropertyName("payg_base_url")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? PaygBaseUrl { get; set; }
}

/*
 * Partial update body: each property is nullable and is left out of the JSON while null, so only
 * assigned values are sent. For example, setting only Enabled = false serializes as
 * {"enabled":false}.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class SubscriptionUpdateRequest
{
    [JsonPropertyName("display_name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string DisplayName { get; set; }

    [JsonPropertyName("enabled")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Enabled { get; set; }

    [JsonPropertyName("priority")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Priority { get; set; }
}

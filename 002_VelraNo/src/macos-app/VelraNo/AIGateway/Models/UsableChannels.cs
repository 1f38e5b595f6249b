/*
 * Shows whether the gateway has a usable channel, with the usable and total channel counts.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class UsableChannels
{
    [JsonPropertyName("has_usable_channel")]
    public bool HasUsableChannel { get; set; }

    [JsonPropertyName("usable_count")]
    public long UsableCount { get; set; }

    [JsonPropertyName("total_count")]
    public long TotalCount { get; set; }
}

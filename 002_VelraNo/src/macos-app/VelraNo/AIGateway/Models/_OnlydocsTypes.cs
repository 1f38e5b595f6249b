/*
 * Request and token totals from a gateway usage summary, with a breakdown of routing events by
 * type. The numeric fields are non-nullable, so a missing key reads as 0. ByEventType starts as an
 * empty instance, so a reply without that key still gives all-zero event counts rather than null.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class SummaryByEventType
{
    [JsonPropertyName("routed")]
    public long Routed { get; set; }

    [JsonPropertyName("failed")]
    public long Failed { get; set; }

    [JsonPropertyName("failover")]
    public long Failover { get; set; }

    [JsonPropertyName("no_channel")]
    public long NoChannel { get; set; }
}

public class SummaryStats
{
    [JsonPropertyName("total_requests")]
    public long TotalRequests { get; set; }

    [JsonPropertyName("success_requests")]
    public long SuccessRequests { get; set; }

    [JsonPropertyName("failed_requests")]
    public long FailedRequests { get; set; }

    [JsonPropertyName("input_tokens")]
    public long InputTokens { get; set; }

    [JsonPropertyName("output_tokens")]
    public long OutputTokens { get; set; }

    [JsonPropertyName("total_tokens")]
    public long TotalTokens { get; set; }

    /// <summary>
    /// Taken as the server sent it. The value is not recomputed here from TotalTokens and
    /// TotalRequests.
    /// </summary>
    [JsonPropertyName("avg_tokens_per_request")]
    public double AvgTokensPerRequest { get; set; }

    [JsonPropertyName("total_cost_usd")]
    public double TotalCostUsd { get; set; }

    [JsonPropertyName("image_count")]
    public long ImageCount { get; set; }

    [JsonPropertyName("audio_input_units")]
    public long AudioInputUnits { get; set; }

    [JsonPropertyName("audio_output_units")]
    public long AudioOutputUnits { get; set; }

    [JsonPropertyName("estimated_cost_requests")]
    public long EstimatedCostRequests { get; set; }

    /// <summary>
    /// An explicit JSON null here would still replace the default instance with null.
    /// </summary>
    [JsonPropertyName("by_event_type")]
    public SummaryByEventType ByEventType { get; set; } = new();
}

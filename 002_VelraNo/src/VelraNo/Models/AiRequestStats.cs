/*
 * Holds aggregate AI request statistics read from or written as snake_case JSON: counts by
 * outcome, fallback usage, average latencies and a breakdown by error category.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public sealed class AiRequestStats
{
    [JsonPropertyName("total_requests")]
    public long TotalRequests { get; set; }
    [JsonPropertyName("succeeded_requests")]
    public long SucceededRequests { get; set; }
    [JsonPropertyName("failed_requests")]
    public long FailedRequests { get; set; }
    [JsonPropertyName("cancelled_requests")]
    public long CancelledRequests { get; set; }
    [JsonPropertyName("stale_requests")]
    public long StaleRequests { get; set; }
    [JsonPropertyName("fallback_requests")]
    public long FallbackRequests { get; set; }
    [JsonPropertyName("rescued_by_fallback")]
    public long RescuedByFallback { get; set; }
    /// <summary>
    /// Both averages are nullable, so a missing average stays distinct from a real zero.
    /// </summary>
    [JsonPropertyName("avg_latency_ms")]
    public double? AvgLatencyMs { get; set; }
    [JsonPropertyName("avg_ttft_ms")]
    public double? AvgTtftMs { get; set; }
    /// <summary>
    /// Starts as an empty list, so it is never null when the JSON omits the field.
    /// </summary>
    [JsonPropertyName("by_error_category")]
    public List<AiRequestErrorBucket> ByErrorCategory { get; set; } = new();
}

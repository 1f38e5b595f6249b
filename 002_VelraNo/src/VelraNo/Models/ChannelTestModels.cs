/*
 * Defines the JSON shapes for testing a candidate channel. The request gives the channel type,
 * base URL, API key and an optional model. The result reports overall success plus separate
 * nullable checks: reachability, authentication, endpoint reachability and key validity. It also
 * carries error fields, a model count with a preview list, the normalized base URL, suggestions,
 * and an optional balance. Every result field except Success is nullable, so a check that was
 * never filled in stays distinct from a false or zero outcome.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

/// <summary>Candidate channel to test.</summary>
public class TestChannelRequest
{
    [JsonPropertyName("channel_type")] public string ChannelType { get; set; } = "";
    [JsonPropertyName("base_url")] public string BaseUrl { get; set; } = "";
    [JsonPropertyName("api_key")] public string ApiKey { get; set; } = "";
    /// <summary>
    /// Optional, so a test can be requested without naming a model.
    /// </summary>
    [JsonPropertyName("model")] public string? Model { get; set; }
}

/// <summary>Per-channel test outcome.</summary>
public class TestChannelResult
{
    [JsonPropertyName("success")] public bool Success { get; set; }
    [JsonPropertyName("status")] public int? Status { get; set; }
    [JsonPropertyName("latency_ms")] public long? LatencyMs { get; set; }
    [JsonPropertyName("error")] public string? Error { get; set; }
    [JsonPropertyName("error_code")] public string? ErrorCode { get; set; }
    [JsonPropertyName("reachable")] public bool? Reachable { get; set; }
    [JsonPropertyName("authenticated")] public bool? Authenticated { get; set; }
    [JsonPropertyName("endpoint_reachable")] public bool? EndpointReachable { get; set; }
    [JsonPropertyName("key_valid")] public bool? KeyValid { get; set; }
    [JsonPropertyName("models_count")] public long? ModelsCount { get; set; }
    [JsonPropertyName("models_preview")] public List<string>? ModelsPreview { get; set; }
    [JsonPropertyName("upstream_kind")] public string? UpstreamKind { get; set; }
    [JsonPropertyName("normalized_base_url")] public string? NormalizedBaseUrl { get; set; }
    [JsonPropertyName("suggestions")] public List<string>? Suggestions { get; set; }
    [JsonPropertyName("error_message")] public string? ErrorMessage { get; set; }
    [JsonPropertyName("upstream_detail")] public string? UpstreamDetail { get; set; }
    /// <summary>
    /// Null when no balance figures were filled in.
    /// </summary>
    [JsonPropertyName("balance")] public TestChannelBalance? Balance { get; set; }
}

/// <summary>
/// Holds total, used and remaining amounts as separate nullable values, so any one can be missing
/// on its own, with the currency given as a string.
/// </summary>
public class TestChannelBalance
{
    [JsonPropertyName("total_usd")] public double? TotalUsd { get; set; }
    [JsonPropertyName("used_usd")] public double? UsedUsd { get; set; }
    [JsonPropertyName("remaining_usd")] public double? RemainingUsd { get; set; }
    [JsonPropertyName("currency")] public string? Currency { get; set; }
}

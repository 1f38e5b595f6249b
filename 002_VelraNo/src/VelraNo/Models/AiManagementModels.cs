/*
 * Plain data classes describe AI request routing for diagnostics. System.Text.Json attributes map
 * their properties to snake_case JSON names. A strategy match event records a requested, mapped
 * and effective model and a selected channel. A query object holds list filters and a paging
 * cursor. List and detail responses wrap request diagnostics and their per-attempt records, and an
 * error bucket pairs an error category with a count. Defaults are set at construction: new hex
 * identifiers, a UTC round-trip timestamp, and a localized "not available" text for action,
 * status, outcome and category fields.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class AiStrategyMatchEvent
{
    /// <summary>
    /// Guid format "N" gives 32 hex digits without hyphens. Every new instance gets its own id,
    /// which deserialization replaces when the JSON carries "id".
    /// </summary>
    [JsonPropertyName("id")] public string Id { get; set; } = Guid.NewGuid().ToString("N");
    [JsonPropertyName("request_id")] public string RequestId { get; set; }
    [JsonPropertyName("token_id")] public string TokenId { get; set; }
    [JsonPropertyName("client_kind")] public string ClientKind { get; set; }
    [JsonPropertyName("channel_id")] public string ChannelId { get; set; }
    [JsonPropertyName("requested_model")] public string RequestedModel { get; set; }
    [JsonPropertyName("mapped_model")] public string MappedModel { get; set; }
    [JsonPropertyName("effective_model")] public string EffectiveModel { get; set; }
    [JsonPropertyName("selected_channel_id")] public string SelectedChannelId { get; set; }
    /// <summary>
    /// The "O" round-trip format of a UTC time ends in "Z". The value is taken when the object is
    /// constructed, not when it is serialized.
    /// </summary>
    [JsonPropertyName("matched_at")] public string MatchedAt { get; set; } = DateTime.UtcNow.ToString("O");
}

/// <summary>
/// Unlike the other classes here, these properties carry no JSON name attributes.
/// </summary>
public sealed class AiRequestQuery
{
    public string Cursor { get; set; }
    /// <summary>
    /// Defaults to 50, and nothing in this class bounds the value.
    /// </summary>
    public int Limit { get; set; } = 50;
    public string Start { get; set; }
    public string End { get; set; }
    public string TokenId { get; set; }
    public string ClientKind { get; set; }
    public string ChannelId { get; set; }
    public string Model { get; set; }
    public string RequestType { get; set; }
    public string Status { get; set; }
    public string ErrorCategory { get; set; }
    /// <summary>
    /// Nullable, so an unset value stays distinct from an explicit false.
    /// </summary>
    public bool? Fallback { get; set; }

    /// <summary>
    /// Copies every filter except Cursor, so the copy keeps Cursor null with the same filters and
    /// Limit. String values are shared, which is harmless because strings are immutable.
    /// </summary>
    public AiRequestQuery CopyWithoutCursor() => new()
    {
        Limit = Limit,
        Start = Start,
        End = End,
        TokenId = TokenId,
        ClientKind = ClientKind,
        ChannelId = ChannelId,
        Model = Model,
        RequestType = RequestType,
        Status = Status,
        ErrorCategory = ErrorCategory,
        Fallback = Fallback
    };
}

public sealed class AiRequestSuggestedAction
{
    /// <summary>
    /// I18n.T runs for each new instance, so the default is whatever the translation lookup returns
    /// at construction time.
    /// </summary>
    [JsonPropertyName("action")] public string Action { get; set; } = I18n.T("ai_request_hub.diagnostic.not_available");
    [JsonPropertyName("target_id")] public string TargetId { get; set; }
}

public sealed class AiRequestDiagnostic
{
    /// <summary>
    /// Unlike the match event's RequestId, this one defaults to a new hex GUID.
    /// </summary>
    [JsonPropertyName("request_id")] public string RequestId { get; set; } = Guid.NewGuid().ToString("N");
    [JsonPropertyName("token_id")] public string TokenId { get; set; }
    [JsonPropertyName("token_name")] public string TokenName { get; set; }
    [JsonPropertyName("client_kind")] public string ClientKind { get; set; }
    [JsonPropertyName("ingress_protocol")] public string IngressProtocol { get; set; }
    [JsonPropertyName("request_type")] public string RequestType { get; set; }
    [JsonPropertyName("requested_model")] public string RequestedModel { get; set; }
    [JsonPropertyName("resolved_model")] public string ResolvedModel { get; set; }
    [JsonPropertyName("final_channel_id")] public string FinalChannelId { get; set; }
    [JsonPropertyName("final_channel_name")] public string FinalChannelName { get; set; }
    [JsonPropertyName("streaming")] public bool? Streaming { get; set; }
    [JsonPropertyName("status")] public string Status { get; set; } = I18n.T("ai_request_hub.diagnostic.not_available");
    [JsonPropertyName("error_category")] public string ErrorCategory { get; set; }
    [JsonPropertyName("upstream_status")] public int? UpstreamStatus { get; set; }
    [JsonPropertyName("safe_detail_code")] public string SafeDetailCode { get; set; }
    [JsonPropertyName("suggested_action")] public AiRequestSuggestedAction? SuggestedAction { get; set; }
    [JsonPropertyName("latency_ms")] public long? LatencyMs { get; set; }
    [JsonPropertyName("ttft_ms")] public long? TtftMs { get; set; }
    [JsonPropertyName("input_tokens")] public long? InputTokens { get; set; }
    [JsonPropertyName("output_tokens")] public long? OutputTokens { get; set; }
    [JsonPropertyName("total_tokens")] public long? TotalTokens { get; set; }
    [JsonPropertyName("cost_usd")] public double? CostUsd { get; set; }
    /// <summary>
    /// Non-nullable, so it reads false when absent, while the other metrics are nullable and stay
    /// null.
    /// </summary>
    [JsonPropertyName("is_estimated")] public bool IsEstimated { get; set; }
    [JsonPropertyName("attempt_count")] public long? AttemptCount { get; set; }
    [JsonPropertyName("was_fallback")] public bool? WasFallback { get; set; }
    [JsonPropertyName("rescued_by_fallback")] public bool? RescuedByFallback { get; set; }
    [JsonPropertyName("started_at")] public string StartedAt { get; set; }
    [JsonPropertyName("completed_at")] public string CompletedAt { get; set; }

    /// <summary>
    /// JsonIgnore keeps this out of JSON. When SuggestedAction is null, each read builds a new
    /// action with the localized default text and a null TargetId, so changes to that returned
    /// object are not kept.
    /// </summary>
    [JsonIgnore]
    public AiRequestSuggestedAction EffectiveSuggestedAction => SuggestedAction ?? new AiRequestSuggestedAction();
}

public sealed class AiRequestAttempt
{
    /// <summary>
    /// Has no default, so an attempt built without one reads 0.
    /// </summary>
    [JsonPropertyName("attempt_index")] public long AttemptIndex { get; set; }
    [JsonPropertyName("channel_id")] public string ChannelId { get; set; }
    [JsonPropertyName("channel_name")] public string ChannelName { get; set; }
    [JsonPropertyName("subscription_account_id")] public string SubscriptionAccountId { get; set; }
    [JsonPropertyName("model")] public string Model { get; set; }
    [JsonPropertyName("outcome")] public string Outcome { get; set; } = I18n.T("ai_request_hub.diagnostic.not_available");
    [JsonPropertyName("error_category")] public string ErrorCategory { get; set; }
    [JsonPropertyName("upstream_status")] public int? UpstreamStatus { get; set; }
    [JsonPropertyName("reached_upstream")] public bool? ReachedUpstream { get; set; }
    [JsonPropertyName("retryable")] public bool? Retryable { get; set; }
    [JsonPropertyName("latency_ms")] public long? LatencyMs { get; set; }
    [JsonPropertyName("ttft_ms")] public long? TtftMs { get; set; }
    [JsonPropertyName("started_at")] public string StartedAt { get; set; }
    [JsonPropertyName("completed_at")] public string CompletedAt { get; set; }
    [JsonPropertyName("safe_detail_code")] public string SafeDetailCode { get; set; }
}

public sealed class AiRequestListResponse
{
    [JsonPropertyName("items")] public List<AiRequestDiagnostic> Items { get; set; } = [];
    /// <summary>
    /// Left null unless set, and written to JSON as null.
    /// </summary>
    [JsonPropertyName("next_cursor")] public string? NextCursor { get; set; }
}

public sealed class AiRequestDetailResponse
{
    /// <summary>
    /// Defaults to a new diagnostic, so an empty detail response still carries a generated request
    /// id and the default status text.
    /// </summary>
    [JsonPropertyName("request")] public AiRequestDiagnostic Request { get; set; } = new();
    /// <summary>
    /// Starts as an empty list rather than null.
    /// </summary>
    [JsonPropertyName("attempts")] public List<AiRequestAttempt> Attempts { get; set; } = [];
}

public sealed class AiRequestErrorBucket
{
    [JsonPropertyName("error_category")] public string ErrorCategory { get; set; } = I18n.T("ai_request_hub.diagnostic.not_available");
    /// <summary>
    /// Starts at 0 until a count is assigned.
    /// </summary>
    [JsonPropertyName("count")] public long Count { get; set; }
}

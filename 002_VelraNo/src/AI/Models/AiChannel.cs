/*
 * Plain data shapes that System.Text.Json maps to and from snake_case JSON: a channel record, its
 * nested endpoint-capability and plan-detection objects, a probe result with per-probe errors, and
 * one health-history entry. No logic lives here beyond two read-only aliases on the channel. A
 * channel and a probe result use the same nested types under the same JSON names, so either shape
 * parses those parts into identical objects. Property initializers decide what a missing JSON
 * field leaves behind.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelraNo.Models
{
    /// <summary>
    /// VelraNoNative 本地 AI 渠道记录。
    /// JSON 字段使用 snake_case。
    /// </summary>
    public class AiChannel
    {
        /// <summary>
        /// Id, Name and ChannelType start as empty strings, so a payload that omits them still
        /// yields non-null text. Properties below without an initializer keep their type's default
        /// instead, for example null for BaseUrl or false for Enabled.
        /// </summary>
        [JsonPropertyName("id")] public string Id { get; set; } = string.Empty;
        [JsonPropertyName("name")] public string Name { get; set; } = string.Empty;
        [JsonPropertyName("channel_type")] public string ChannelType { get; set; } = string.Empty;
        [JsonPropertyName("base_url")] public string BaseUrl { get; set; }
        /// <summary>
        /// Models is nullable, so an absent or null models field stays null rather than becoming an
        /// empty list, and readers have to check before enumerating.
        /// </summary>
        [JsonPropertyName("models")] public List<string>? Models { get; set; }
        /// <summary>
        /// Priority and Weight are plain ints, so a payload without them reads as 0.
        /// </summary>
        [JsonPropertyName("priority")] public int Priority { get; set; }
        [JsonPropertyName("weight")] public int Weight { get; set; }
        [JsonPropertyName("enabled")] public bool Enabled { get; set; }
        [JsonPropertyName("description")] public string Description { get; set; }
        [JsonPropertyName("has_api_key")] public bool HasApiKey { get; set; }
        [JsonPropertyName("health_status")] public string HealthStatus { get; set; }
        [JsonPropertyName("derived_status")] public string? DerivedStatus { get; set; }
        // the Clients page's setup: the default channel, a subscription channel opened to public keys
        [JsonPropertyName("is_default")] public bool IsDefault { get; set; }
        [JsonPropertyName("public_access_enabled")] public bool PublicAccessEnabled { get; set; }
        /// <summary>
        /// URL and Health are JsonIgnore aliases read from BaseUrl and HealthStatus on every
        /// access, so they never appear in serialized JSON and follow those properties whenever
        /// they are set.
        /// </summary>
        [JsonIgnore] public string URL => BaseUrl;
        [JsonIgnore] public string Health => HealthStatus;
        [JsonPropertyName("detected_protocols")] public List<string>? DetectedProtocols { get; set; }
        [JsonPropertyName("last_probe_detail")] public string? LastProbeDetail { get; set; }
        [JsonPropertyName("created_at")] public string? CreatedAt { get; set; }
        [JsonPropertyName("updated_at")] public string? UpdatedAt { get; set; }
        // mean latency of the channel's recent requests (the Keys page picks its default channel by it)
        [JsonPropertyName("avg_latency_ms")] public double AvgLatencyMs { get; set; }
        /// <summary>
        /// RateMultiplier starts at 1.0, so a channel whose JSON lacks rate_multiplier multiplies
        /// by 1.0 and leaves a value unchanged, rather than zeroing it. A payload that sends 0
        /// still overwrites it.
        /// </summary>
        [JsonPropertyName("rate_multiplier")] public double RateMultiplier { get; set; } = 1.0;
        [JsonPropertyName("billing_structure")] public string? BillingStructure { get; set; }
        [JsonPropertyName("balance_source")] public string? BalanceSource { get; set; }
        [JsonPropertyName("oss_billing_kind")] public string? OssBillingKind { get; set; }
        [JsonPropertyName("subscription_expires_at")] public string? SubscriptionExpiresAt { get; set; }
        [JsonPropertyName("plan_level")] public string? PlanLevel { get; set; }
        [JsonPropertyName("plan_parallel_limit")] public long? PlanParallelLimit { get; set; }
        [JsonPropertyName("cached_balance_usd")] public double? CachedBalanceUsd { get; set; }
        [JsonPropertyName("balance_updated_at")] public string? BalanceUpdatedAt { get; set; }
        [JsonPropertyName("quota_type")] public string? QuotaType { get; set; }
        /// <summary>
        /// QuotaLimit is nullable while QuotaUsed is not: a missing quota_limit reads as null, but
        /// a missing quota_used reads as 0.
        /// </summary>
        [JsonPropertyName("quota_limit")] public long? QuotaLimit { get; set; }
        [JsonPropertyName("quota_used")] public long QuotaUsed { get; set; }
        [JsonPropertyName("quota_period")] public string? QuotaPeriod { get; set; }
        [JsonPropertyName("last_health_check_at")] public string? LastHealthCheckAt { get; set; }
        [JsonPropertyName("upstream_kind")] public string? UpstreamKind { get; set; }
        [JsonPropertyName("last_health_check_error")] public string? LastHealthCheckError { get; set; }
        /// <summary>
        /// These four fields carry the same JSON names and types as on AiChannelProbeResult, so
        /// probe output and channel records hold interchangeable nested objects.
        /// </summary>
        [JsonPropertyName("protocol_endpoints")] public Dictionary<string, string>? ProtocolEndpoints { get; set; }
        [JsonPropertyName("endpoint_capabilities")] public AiChannelEndpointCapabilities? EndpointCapabilities { get; set; }
        [JsonPropertyName("plan_detection")] public AiChannelPlanDetection? PlanDetection { get; set; }
        [JsonPropertyName("discovered_models")] public List<string>? DiscoveredModels { get; set; }
        [JsonPropertyName("discovered_models_at")] public string? DiscoveredModelsAt { get; set; }
    }

    /// <summary>
    /// 一次上游探测识别到的协议端点能力。
    /// </summary>
    public class AiChannelEndpointCapabilities
    {
        [JsonPropertyName("anthropic")] public AiChannelAnthropicCapability? Anthropic { get; set; }
    }

    /// <summary>
    /// Anthropic 端点容量探测结论。
    /// </summary>
    public class AiChannelAnthropicCapability
    {
        /// <summary>
        /// AcceptsClaudeNames is a nullable bool with three states: true, false, or null when the
        /// field is absent or sent as null.
        /// </summary>
        [JsonPropertyName("accepts_claude_names")] public bool? AcceptsClaudeNames { get; set; }
        [JsonPropertyName("tier_aware")] public string? TierAware { get; set; }
        [JsonPropertyName("probed_at")] public string? ProbedAt { get; set; }
        [JsonPropertyName("probe_evidence")] public string? ProbeEvidence { get; set; }
    }

    /// <summary>
    /// plan 名的判定依据。
    /// </summary>
    public class AiChannelPlanDetection
    {
        /// <summary>
        /// Timestamps here and throughout stay as strings and are not parsed to DateTime, so their
        /// format is whatever the JSON carried.
        /// </summary>
        [JsonPropertyName("kind")] public string? Kind { get; set; }
        [JsonPropertyName("detected_at")] public string? DetectedAt { get; set; }
    }

    /// <summary>
    /// 上游探测结果。
    /// </summary>
    public class AiChannelProbeResult
    {
        [JsonPropertyName("channel_id")] public string? ChannelId { get; set; }
        [JsonPropertyName("protocol_endpoints")] public Dictionary<string, string>? ProtocolEndpoints { get; set; }
        [JsonPropertyName("endpoint_capabilities")] public AiChannelEndpointCapabilities? EndpointCapabilities { get; set; }
        [JsonPropertyName("plan_detection")] public AiChannelPlanDetection? PlanDetection { get; set; }
        [JsonPropertyName("discovered_models")] public List<string>? DiscoveredModels { get; set; }
        /// <summary>
        /// Partial is a plain bool that is false when absent, and Errors is a separate nullable
        /// list. Nothing in this class ties the two together.
        /// </summary>
        [JsonPropertyName("partial")] public bool Partial { get; set; }
        [JsonPropertyName("errors")] public List<AiChannelProbeError>? Errors { get; set; }
    }

    /// <summary>
    /// AiChannelProbeError is one failure entry from a probe: both the probe name and the code are
    /// nullable strings taken as sent.
    /// </summary>
    public class AiChannelProbeError
    {
        [JsonPropertyName("probe")] public string? Probe { get; set; }
        [JsonPropertyName("code")] public string? Code { get; set; }
    }

    /// <summary>
    /// VelraNoNative 健康历史单条。
    /// </summary>
    public class AiChannelHealthHistory
    {
        [JsonPropertyName("id")] public string Id { get; set; } = string.Empty;
        [JsonPropertyName("channel_id")] public string ChannelId { get; set; } = string.Empty;
        [JsonPropertyName("status")] public string Status { get; set; } = string.Empty;
        /// <summary>
        /// LatencyMs is nullable, so an entry without latency_ms reads as null rather than 0,
        /// unlike AvgLatencyMs on AiChannel, which falls back to 0.
        /// </summary>
        [JsonPropertyName("latency_ms")] public long? LatencyMs { get; set; }
        [JsonPropertyName("error_message")] public string? ErrorMessage { get; set; }
        [JsonPropertyName("upstream_detail")] public string? UpstreamDetail { get; set; }
        [JsonPropertyName("probe_kind")] public string? ProbeKind { get; set; }
        /// <summary>
        /// CheckedAt starts as an empty string, like Id, ChannelId and Status, so a missing field
        /// gives "" rather than null.
        /// </summary>
        [JsonPropertyName("checked_at")] public string CheckedAt { get; set; } = string.Empty;
    }
}

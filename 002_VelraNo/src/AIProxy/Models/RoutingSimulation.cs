/*
 * Defines the JSON shapes for listing routing strategies and for simulating how a request would be
 * routed. A simulation request carries scope, source protocol and model, optional channel and
 * policy limits, and a set of conditions. The result shapes describe each candidate channel and
 * the final action taken. Properties marked JsonIgnore are computed for display only: they turn
 * stored codes into translated text through RoutingDisplayText and LanguageManager, and they are
 * never serialized or read back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using VelraNo.Helpers;

namespace VelraNo.Models;

/// <summary>
/// One flat shape carries every field a strategy row may have. Nullable members stay null when the
/// JSON leaves them out, while Kind, Id and Summary fall back to a fixed placeholder string.
/// </summary>
public class AiRoutingStrategyRow
{
    [JsonPropertyName("kind")]
    public string Kind { get; set; } = "model_mapping.unknown_value";

    [JsonPropertyName("id")]
    public string Id { get; set; } = "model_mapping.unknown_value";

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonPropertyName("scope_type")]
    public string? ScopeType { get; set; }

    [JsonPropertyName("token_id")]
    public string? TokenId { get; set; }

    [JsonPropertyName("client_kind")]
    public string? ClientKind { get; set; }

    [JsonPropertyName("summary")]
    public string Summary { get; set; } = "model_mapping.unknown_value";

    [JsonPropertyName("priority")]
    public int Priority { get; set; }

    /// <summary>
    /// The match counters are long rather than int, so large totals do not overflow.
    /// </summary>
    [JsonPropertyName("match_count")]
    public long MatchCount { get; set; }

    [JsonPropertyName("match_count_24h")]
    public long MatchCount24h { get; set; }

    /// <summary>
    /// Kept as the raw string from the JSON, with no date parsing; it is null when the key is
    /// absent.
    /// </summary>
    [JsonPropertyName("last_matched_at")]
    public string? LastMatchedAt { get; set; }

    [JsonPropertyName("source_protocol")]
    public string? SourceProtocol { get; set; }

    [JsonPropertyName("source_model_pattern")]
    public string? SourceModelPattern { get; set; }

    [JsonPropertyName("target_protocol")]
    public string? TargetProtocol { get; set; }

    [JsonPropertyName("target_model")]
    public string? TargetModel { get; set; }

    [JsonPropertyName("channel_id")]
    public string? ChannelId { get; set; }

    [JsonPropertyName("condition_type")]
    public string? ConditionType { get; set; }

    [JsonPropertyName("cost_threshold_usd")]
    public double? CostThresholdUsd { get; set; }

    [JsonPropertyName("action_type")]
    public string? ActionType { get; set; }

    [JsonPropertyName("target_channel_id")]
    public string? TargetChannelId { get; set; }
}

public class AiRoutingStrategiesResponse
{
    [JsonPropertyName("routing_settings")]
    public AiRoutingSettings RoutingSettings { get; set; } = new();

    [JsonPropertyName("rows")]
    public List<AiRoutingStrategyRow> Rows { get; set; } = new();
}

/// <summary>
/// Each condition is nullable and has no WhenWritingNull attribute, so an unset condition is
/// written as JSON null rather than left out.
/// </summary>
public class RoutingSimulationConditions
{
    [JsonPropertyName("quota_exhausted")]
    public bool? QuotaExhausted { get; set; }

    [JsonPropertyName("balance_exhausted")]
    public bool? BalanceExhausted { get; set; }

    [JsonPropertyName("cost_usd")]
    public double? CostUsd { get; set; }
}

public class RoutingSimulationRequest
{
    [JsonPropertyName("token_id")]
    public string? TokenId { get; set; }

    [JsonPropertyName("client_kind")]
    public string? ClientKind { get; set; }

    /// <summary>
    /// When the caller does not set SourceProtocol, it is sent as "openai".
    /// </summary>
    [JsonPropertyName("source_protocol")]
    public string SourceProtocol { get; set; } = "openai";

    [JsonPropertyName("source_model")]
    public string SourceModel { get; set; } = "model_mapping.unknown_value";

    /// <summary>
    /// With WhenWritingNull, this list and RoutingPolicy are left out of the JSON entirely when
    /// null. Leaving them null is therefore different from sending an empty list.
    /// </summary>
    [JsonPropertyName("allowedChannels")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<string>? AllowedChannels { get; set; }

    [JsonPropertyName("routing_policy")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public AiRoutingPolicy? RoutingPolicy { get; set; }

    /// <summary>
    /// Conditions is created by default, so the request always carries a conditions object, even
    /// when every field inside it is null.
    /// </summary>
    [JsonPropertyName("conditions")]
    public RoutingSimulationConditions Conditions { get; set; } = new();
}

/// <summary>
/// One channel considered by a simulation. Eligible and FilterReasons say whether the channel
/// stayed in, while PolicyRank and SelectedByPolicy stay null when the JSON omits them.
/// </summary>
public class RoutingSimulationCandidate
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "model_mapping.unknown_value";

    [JsonPropertyName("name")]
    public string? Name { get; set; } = "model_mapping.unknown_value";

    [JsonPropertyName("priority")]
    public int Priority { get; set; }

    [JsonPropertyName("weight")]
    public int Weight { get; set; }

    [JsonPropertyName("eligible")]
    public bool Eligible { get; set; }

    [JsonPropertyName("filter_reasons")]
    public List<string> FilterReasons { get; set; } = new();

    [JsonPropertyName("policy_rank")]
    public int? PolicyRank { get; set; }

    [JsonPropertyName("selected_by_policy")]
    public bool? SelectedByPolicy { get; set; }

    [JsonPropertyName("allowance_state")]
    public string? AllowanceState { get; set; }

    [JsonIgnore]
    public string EligibilityDisplay => RoutingDisplayText.FormatEligibility(Eligible);

    /// <summary>
    /// Each reason is formatted through FormatFilterReason and then joined with the literal
    /// "common.list_sep". An empty FilterReasons list yields an empty string.
    /// </summary>
    [JsonIgnore]
    public string FilterReasonsDisplay =>
        string.Join("common.list_sep", FilterReasons.Select(RoutingDisplayText.FormatFilterReason));
}

public class RoutingSimulationFinalAction
{
    [JsonPropertyName("action")]
    public string Action { get; set; } = "model_mapping.unknown_value";

    [JsonPropertyName("reason")]
    public string Reason { get; set; }

    [JsonPropertyName("channel_id")]
    public string? ChannelId { get; set; }

    [JsonPropertyName("channel_name")]
    public string? ChannelName { get; set; }

    [JsonPropertyName("model")]
    public string? Model { get; set; } = "model_mapping.unknown_value";

    [JsonPropertyName("protocol")]
    public string? Protocol { get; set; } = "model_mapping.unknown_value";

    /// <summary>
    /// Null when the JSON carries no matched rule.
    /// </summary>
    [JsonPropertyName("matched_routing_rule")]
    public AiRoutingRule? MatchedRoutingRule { get; set; }

    [JsonIgnore]
    public string ActionDisplay => RoutingDisplayText.FormatAction(Action);

    [JsonIgnore]
    public string ReasonDisplay => RoutingDisplayText.FormatReason(Reason);

    /// <summary>
    /// A ChannelName that is null, empty or whitespace (for example "  ") falls back to the
    /// translated server-default text. The ! only silences the nullable warning, since the check
    /// has already ruled out null.
    /// </summary>
    [JsonIgnore]
    public string ChannelDisplay =>
        string.IsNullOrWhiteSpace(ChannelName)
            ? LanguageManager.GetTranslatedText("model_mapping.server_default_channel")
            : ChannelName!;
}

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelraNo.Models;

// ── Channel Model Allowlist Pricing models ──

/// <summary>
/// Per-channel model allowlist pricing resolution, as returned by the CMP endpoint
/// GET /api/ai/config/channel-models/pricing.
/// </summary>
public class AiChannelModelPricing
{
    /// <summary>
    /// Missing JSON fields deserialize to these defaults, so an absent channel_id or provider reads
    /// as an empty string, not null.
    /// </summary>
    [JsonPropertyName("channel_id")]
    public string ChannelId { get; set; } = "";

    /// <summary>"openai" or "anthropic" — the channel protocol that pins the resolved source.</summary>
    [JsonPropertyName("provider")]
    public string Provider { get; set; } = "";

    /// <summary>
    /// Defaults to an empty list, so a response without "models" iterates as zero rows.
    /// </summary>
    [JsonPropertyName("models")]
    public List<AiChannelModelPricingRow> Models { get; set; } = new();
}

/// <summary>
/// One allowlist row — always present for every entry of the channel's allowed_models,
/// in the same order (pattern entries, e.g. "claude-*", have Pricing == null).
/// </summary>
public class AiChannelModelPricingRow
{
    [JsonPropertyName("model")]
    public string Model { get; set; } = "";

    /// <summary>True iff Model is an exact name; pattern/wildcard entries carry false.</summary>
    [JsonPropertyName("in_allowlist")]
    public bool InAllowlist { get; set; }

    /// <summary>False means the allow entry can never match anything on this channel (dead allow).</summary>
    [JsonPropertyName("in_inventory")]
    public bool InInventory { get; set; }

    /// <summary>The resolved price; null when unpriced.</summary>
    [JsonPropertyName("pricing")]
    public AiChannelModelPricingEntry? Pricing { get; set; }
}

/// <summary>
/// The resolved price attached to an allowlist row; PriceSource holds one of the constants below,
/// which are compared as plain strings.
/// </summary>
public class AiChannelModelPricingEntry
{
    // values of price_source
    public const string SourceCatalog = "catalog";
    public const string SourceManual = "manual";
    /// <summary>
    /// PriceSource is a free string, so values other than these three deserialize without error.
    /// </summary>
    public const string SourceLegacy = "legacy";

    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("provider")]
    public string Provider { get; set; } = "";

    /// <summary>
    /// The rate is per million tokens: 2.5 here means 400,000 input tokens cost 2.5 × 400,000 /
    /// 1,000,000 = 1.0.
    /// </summary>
    [JsonPropertyName("input_cost_per_1m")]
    public double InputCostPer1M { get; set; }

    [JsonPropertyName("output_cost_per_1m")]
    public double OutputCostPer1M { get; set; }

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonPropertyName("price_source")]
    public string PriceSource { get; set; } = "";

    [JsonPropertyName("is_legacy_rate_only")]
    public bool IsLegacyRateOnly { get; set; }

    /// <summary>Components of a multimodal maintained entry (e.g. image_input); empty for text models.</summary>
    [JsonPropertyName("component_units")]
    public List<string> ComponentUnits { get; set; } = new();

    /// <summary>
    /// Defaults to an empty list when the field is absent, so callers need no null check.
    /// </summary>
    [JsonPropertyName("components")]
    public List<AiPricingComponent> Components { get; set; } = new();
}

/// <summary>
/// A Channel Pricing Detail row as returned by the CMP pricing CRUD endpoints.
/// </summary>
public class AiPricingDetail
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("provider")]
    public string Provider { get; set; } = "";

    [JsonPropertyName("model")]
    public string Model { get; set; } = "";

    /// <summary>
    /// The only nullable string on this row. A missing display_name stays null rather than becoming
    /// "".
    /// </summary>
    [JsonPropertyName("display_name")]
    public string? DisplayName { get; set; }

    [JsonPropertyName("input_cost_per_1m")]
    public double InputCostPer1M { get; set; }

    [JsonPropertyName("output_cost_per_1m")]
    public double OutputCostPer1M { get; set; }

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonPropertyName("price_source")]
    public string PriceSource { get; set; } = "";

    [JsonPropertyName("is_legacy_rate_only")]
    public bool IsLegacyRateOnly { get; set; }

    [JsonPropertyName("components")]
    public List<AiPricingComponent> Components { get; set; } = new();
}

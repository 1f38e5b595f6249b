using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelraNo.Models;

/// <summary>
/// Component-based AI model pricing (flexible dimensions: input_tokens, output_tokens, cache_write, cache_read, etc.)
/// </summary>
public class AiPricingComponent
{
    /// <summary>
    /// Starts empty so a component deserialized without a "unit" key still has a non-null Unit.
    /// </summary>
    private string _unit = string.Empty;

    /// <summary>
    /// Dimension key, e.g. "input_tokens", "output_tokens", "cache_write", "cache_read"
    /// </summary>
    [JsonPropertyName("unit")]
    public string Unit
    {
        get => _unit;
        set => _unit = value;
    }

    /// <summary>
    /// Price per unit_scale units
    /// </summary>
    [JsonPropertyName("unit_cost")]
    public double UnitCost { get; set; }

    /// <summary>
    /// Scale factor for unit_cost interpretation (default 1000000 = 1M tokens)
    /// </summary>
    [JsonPropertyName("unit_scale")]
    public long UnitScale { get; set; } = 1_000_000;

    /// <summary>
    /// Optional: tier minimum usage for tiered pricing
    /// </summary>
    [JsonPropertyName("tier_min")]
    public long? TierMin { get; set; }

    /// <summary>
    /// Optional: tier maximum usage for tiered pricing
    /// </summary>
    [JsonPropertyName("tier_max")]
    public long? TierMax { get; set; }

    /// <summary>
    /// Every field is a value type or an immutable string, so the clone shares nothing mutable with
    /// the source. Add any new property here, or the clone will drop it.
    /// </summary>
    public AiPricingComponent Clone() => new()
    {
        Unit      = Unit,
        UnitCost  = UnitCost,
        UnitScale = UnitScale,
        TierMin   = TierMin,
        TierMax   = TierMax
    };
}

/// <summary>
/// Request to create an AI model pricing rule
/// </summary>
public class CreateAiPricingRequest
{
    /// <summary>
    /// Provider and Model start empty, so a request body missing either key leaves an empty string
    /// rather than null.
    /// </summary>
    private string _provider = string.Empty;
    private string _model = string.Empty;

    /// <summary>
    /// Model provider (e.g. "openai", "deepseek")
    /// </summary>
    [JsonPropertyName("provider")]
    public string Provider
    {
        get => _provider;
        set => _provider = value;
    }

    /// <summary>
    /// Model name (e.g., "gpt-4", "deepseek-chat")
    /// </summary>
    [JsonPropertyName("model")]
    public string Model
    {
        get => _model;
        set => _model = value;
    }

    /// <summary>
    /// Input token cost (per 1M tokens)
    /// </summary>
    [JsonPropertyName("input_cost_per_1m")]
    public double InputCostPer1M { get; set; }

    /// <summary>
    /// Output token cost (per 1M tokens)
    /// </summary>
    [JsonPropertyName("output_cost_per_1m")]
    public double OutputCostPer1M { get; set; }

    /// <summary>
    /// Component-based pricing: list of dimensions and costs
    /// </summary>
    [JsonPropertyName("components")]
    public List<AiPricingComponent> Components { get; set; }
}

/// <summary>
/// Request to update an AI model pricing rule
/// </summary>
public class UpdateAiPricingRequest
{
    /// <summary>
    /// A cost missing from the JSON stays 0, and that cannot be told apart from an explicit zero.
    /// </summary>
    [JsonPropertyName("input_cost_per_1m")]
    public double InputCostPer1M { get; set; }

    [JsonPropertyName("output_cost_per_1m")]
    public double OutputCostPer1M { get; set; }

    /// <summary>
    /// An update without "components" gets an empty list, while the create request leaves
    /// Components null in that case.
    /// </summary>
    [JsonPropertyName("components")]
    public List<AiPricingComponent> Components { get; set; } = new();
}

/*
 * Request body for updating a channel, mapped to snake_case JSON names. Every property is nullable
 * and starts as null, so a new instance has no field set.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class UpdateChannelRequest
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("api_key")]
    public string? ApiKey { get; set; }

    [JsonPropertyName("base_url")]
    public string? BaseUrl { get; set; }

    /// <summary>
    /// Null and an empty list are distinct values here, and the serializer writes them differently.
    /// </summary>
    [JsonPropertyName("models")]
    public List<string>? Models { get; set; }

    [JsonPropertyName("priority")]
    public int? Priority { get; set; }

    [JsonPropertyName("weight")]
    public int? Weight { get; set; }

    [JsonPropertyName("enabled")]
    public bool? Enabled { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("rate_multiplier")]
    public double? RateMultiplier { get; set; }

    [JsonPropertyName("billing_structure")]
    public string? BillingStructure { get; set; }

    [JsonPropertyName("balance_source")]
    public string? BalanceSource { get; set; }

    [JsonPropertyName("oss_billing_kind")]
    public string? OssBillingKind { get; set; }

    /// <summary>
    /// Kept as a string, so the value passes through as text without being parsed as a date.
    /// </summary>
    [JsonPropertyName("subscription_expires_at")]
    public string? SubscriptionExpiresAt { get; set; }
}

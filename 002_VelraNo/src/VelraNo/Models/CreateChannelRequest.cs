/*
 * Carries the fields sent as JSON to create a channel, with the snake_case names set by
 * JsonPropertyName. Priority 10, Weight 1 and Enabled true apply when the caller does not assign
 * them, and Models starts as an empty list.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class CreateChannelRequest
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = daa.eqy.Px();

    [JsonPropertyName("channel_type")]
    public string ChannelType { get; set; } = daa.eqy.Px();

    [JsonPropertyName("api_key")]
    public string ApiKey { get; set; } = daa.eqy.Px();

    [JsonPropertyName("models")]
    public List<string> Models { get; set; } = new();

    /// <summary>
    /// Has no initializer, so it stays null unless assigned.
    /// </summary>
    [JsonPropertyName("base_url")]
    public string BaseUrl { get; set; }

    [JsonPropertyName("priority")]
    public int Priority { get; set; } = 10;

    [JsonPropertyName("weight")]
    public int Weight { get; set; } = 1;

    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; } = true;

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

    [JsonPropertyName("subscription_expires_at")]
    public string? SubscriptionExpiresAt { get; set; }
}

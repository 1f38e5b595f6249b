/*
 * Models a spending budget read from snake_case JSON and adds computed properties for display that
 * are never serialized. PercentUsed derives the share spent. EffectiveAlertLevel compares that
 * share with the stored thresholds unless the JSON already gives a triggered level. The remaining
 * properties format money and percentages with the invariant culture and look up localized text
 * through LanguageManager. CreateBudgetRequest is the payload for a new budget, with monthly
 * period and fractional thresholds as defaults.
 */
using System.Globalization;
using System.Text.Json.Serialization;
using VelraNo.Helpers;

namespace VelraNo.Models;

public class AiBudget
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("budget_limit_usd")]
    public double BudgetLimitUsd { get; set; }

    [JsonPropertyName("spent_usd")]
    public double? SpentUsd { get; set; }

    [JsonPropertyName("period")]
    public string? Period { get; set; } = "";

    [JsonPropertyName("alert_threshold_1")]
    public double? AlertThreshold1 { get; set; }

    [JsonPropertyName("alert_threshold_2")]
    public double? AlertThreshold2 { get; set; }

    [JsonPropertyName("alert_threshold_3")]
    public double? AlertThreshold3 { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("triggered_alert_level")]
    public int? TriggeredAlertLevel { get; set; }

    [JsonIgnore]
    public int EffectiveAlertLevel
    {
        get
        {
            // A level supplied in the JSON wins over anything computed. Example: limit 100, spent
            // 80 gives PercentUsed 80; AlertThreshold2 0.75 normalizes to 75, and 80 ≥ 75 gives
            // level 2.
            if (TriggeredAlertLevel.HasValue) return TriggeredAlertLevel.Value;
            if (PercentUsed >= NormalizeThreshold(AlertThreshold2)) return 2;
            if (PercentUsed >= NormalizeThreshold(AlertThreshold1)) return 1;
            return 0;
        }
    }

    [JsonIgnore]
    public bool ShowAlertLevel => EffectiveAlertLevel > 0;

    [JsonIgnore]
    public string AlertLevelText => string.Format(
        CultureInfo.CurrentCulture,
        LanguageManager.GetTranslatedText("AI_BudgetAlertLevelFormat"),
        EffectiveAlertLevel);

    [JsonIgnore]
    public string AlertLevelHelp => LanguageManager.GetTranslatedText("AI_BudgetAlertLevelHelp");

    [JsonIgnore]
    public double PercentUsed =>
        BudgetLimitUsd > 0 && SpentUsd.HasValue
            ? Math.Min(SpentUsd.Value / BudgetLimitUsd * 100, 100)
            : 0;

    [JsonIgnore]
    public string SpentUsdDisplay => string.Format(CultureInfo.InvariantCulture, "{0:0.00}", SpentUsd ?? 0);

    [JsonIgnore]
    public string BudgetLimitUsdDisplay => string.Format(CultureInfo.InvariantCulture, "{0:0.00}", BudgetLimitUsd);

    [JsonIgnore]
    public string BudgetLimitUsdSlashDisplay => string.Format(CultureInfo.InvariantCulture, "/{0:0.00}", BudgetLimitUsd);

    [JsonIgnore]
    public string PercentUsedDisplay => string.Format(CultureInfo.InvariantCulture, "{0:0.0}", PercentUsed);

    [JsonIgnore]
    public string LocalizedPeriod =>
        LanguageManager.GetTranslatedText(AiGatewayUiSafety.BudgetPeriodKey(Period));

    /// <summary>
    /// Attached in memory only; JsonIgnore keeps it out of the JSON.
    /// </summary>
    [JsonIgnore]
    public AiAllowance? Allowance { get; set; }

    /// <summary>
    /// Values of 1 or less are read as fractions and scaled to percent, so 0.5 becomes 50 and 1
    /// becomes 100; larger values are taken as percent already. A missing threshold becomes
    /// double.MaxValue, which PercentUsed (at most 100) can never reach.
    /// </summary>
    internal static double NormalizeThreshold(double? value)
    {
        if (!value.HasValue)
            return double.MaxValue;

        return value.Value <= 1 ? value.Value * 100 : value.Value;
    }
}

public class CreateBudgetRequest
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("budget_limit_usd")]
    public double BudgetLimitUsd { get; set; }

    [JsonPropertyName("period")]
    public string Period { get; set; } = "monthly";

    /// <summary>
    /// Defaults are fractions, the form NormalizeThreshold scales to percent.
    /// </summary>
    [JsonPropertyName("alert_threshold_1")]
    public double AlertThreshold1 { get; set; } = 0.5;

    [JsonPropertyName("alert_threshold_2")]
    public double AlertThreshold2 { get; set; } = 0.75;

    [JsonPropertyName("alert_threshold_3")]
    public double AlertThreshold3 { get; set; } = 0.9;
}

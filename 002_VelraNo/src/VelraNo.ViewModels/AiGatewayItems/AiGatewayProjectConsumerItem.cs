/*
 * Holds one project consumer row with init-only usage data. It turns today's request count and
 * cost into display text and falls back to the translated unknown-value text when either one is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using VelraNo.Helpers;

namespace VelraNo.ViewModels.AiGatewayItems;

public class AiGatewayProjectConsumerItem
{
    public string                 DisplayName          { get; init; } = string.Empty;
    public string?                TokenId              { get; init; } = string.Empty;
    public string                 MaskedKeyPrefix      { get; init; } = "AiGatewayUnknownValue";
    public long?                  TodayRequestCount    { get; init; }
    public double?                TodayCostUsd         { get; init; }
    public IReadOnlyList<string>  RouteChannelIds      { get; init; } = Array.Empty<string>();
    /// <summary>
    /// N0 groups digits by the current culture, so 12345 becomes "12,345" under en-US.
    /// </summary>
    public string                 TodayRequestsDisplay => TodayRequestCount?.ToString("N0", CultureInfo.CurrentCulture) ?? LanguageManager.GetTranslatedText("AiGatewayUnknownValue");
    /// <summary>
    /// Unlike the request count, the cost uses the invariant culture, so the decimal separator
    /// stays '.' in every locale.
    /// </summary>
    public string                 TodayCostDisplay => TodayCostUsd is { } cost ? string.Format(CultureInfo.InvariantCulture, LanguageManager.GetTranslatedText("AiGatewayMoneyAmountFormat"), cost) : LanguageManager.GetTranslatedText("AiGatewayUnknownValue");
}

/*
 * Holds one allowance reading deserialized from JSON and derives from its raw string fields
 * everything a UI binds to. Numeric fields stay strings and are parsed on demand with the
 * invariant culture. Each derived value, such as remaining fraction, progress or exhaustion,
 * therefore falls back to null, zero, false or a placeholder on its own when a figure is missing
 * or unparsable. Window, RowKey and AttentionRank classify the reading by its window key and
 * freshness. The display properties combine Unit, Window.Kind and LanguageManager translations
 * into text, and every getter recomputes from the current field values.
 */
using System.Text.Json.Serialization;
using VelraNo.Helpers;

namespace VelraNo.Models;

/// <summary>
/// An allowance reading reported by the agent.
///
/// Optional fields are nullable strings rather than parsed numbers, so a missing
/// value stays distinguishable from a zero one.
/// </summary>
public partial class AiAllowance
{
    [JsonPropertyName("resource_type")]
    public string ResourceType { get; set; } = daa.eqy.Px();

    [JsonPropertyName("resource_id")]
    public string ResourceId { get; set; } = daa.eqy.Px();

    [JsonPropertyName("resource_name")]
    public string ResourceName { get; set; } = daa.eqy.Px();

    /// <summary>
    /// Defaults to the daa.eqy.afl() value when the JSON omits it; LocalizedSource maps any value
    /// it does not recognise to the daa.eqy.aHU() text.
    /// </summary>
    [JsonPropertyName("source")]
    public string Source { get; set; } = daa.eqy.afl();

    [JsonPropertyName("remaining")]
    public string? Remaining { get; set; }

    [JsonPropertyName("used")]
    public string? Used { get; set; }

    [JsonPropertyName("total")]
    public string? Total { get; set; }

    [JsonPropertyName("unit")]
    public string Unit { get; set; } = daa.eqy.afl();

    [JsonPropertyName("currency")]
    public string? Currency { get; set; }

    [JsonPropertyName("confidence")]
    public string Confidence { get; set; } = daa.eqy.afl();

    /// <summary>
    /// Has no initializer, so it is null until deserialized; FormatInstant returns null for null or
    /// empty input.
    /// </summary>
    [JsonPropertyName("observed_at")]
    public string ObservedAt { get; set; }

    [JsonPropertyName("expires_at")]
    public string? ExpiresAt { get; set; }

    [JsonPropertyName("freshness")]
    public string Freshness { get; set; } = daa.eqy.afl();

    [JsonPropertyName("automation_eligible")]
    public bool AutomationEligible { get; set; }

    [JsonPropertyName("hard_limit")]
    public bool HardLimit { get; set; }

    [JsonPropertyName("source_detail_code")]
    public string? SourceDetailCode { get; set; }

    [JsonPropertyName("error_code")]
    public string? ErrorCode { get; set; }

    /// <summary>Remaining share of the total, clamped to [0,1]; null when it cannot be derived.</summary>
    [JsonIgnore]
    public double? RemainingFraction {
        // Total must parse and be above zero, and then Remaining is preferred over Used. Example:
        // Total "200" and Remaining "50" give 0.25; with Remaining absent and Used "250",
        // (200-250)/200 = -0.25 clamps to 0.
        get {
            if (!double.TryParse(Total, System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out var total) || total <= 0) {
                return null;
            }
            if (double.TryParse(Remaining, System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out var remaining)) {
                return System.Math.Clamp(remaining / total, 0, 1);
            }
            if (double.TryParse(Used, System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out var used)) {
                return System.Math.Clamp((total - used) / total, 0, 1);
            }
            return null;
        }
    }

    /// <summary>
    /// Only readings that are automation eligible, a hard limit and have Freshness equal to
    /// daa.eqy.bnL() qualify, and a missing fraction returns false. The comparison is inclusive, so
    /// a fraction of exactly 0.1 counts under the default threshold.
    /// </summary>
    public bool IsTrustedLow(double threshold = 0.1) {
        if (AutomationEligible && Freshness == daa.eqy.bnL() && HardLimit) {
            var fraction = RemainingFraction;
            if (fraction.HasValue) {
                return fraction.Value <= threshold;
            }
        }
        return false;
    }

    [JsonIgnore]
    internal int AttentionRank {
        // The checks run in order and the first match wins, so a reading matching an earlier check
        // gets the smaller number. Rank 0 also takes exhausted hard-limit readings with the same
        // freshness even when they are not automation eligible.
        get {
            if (IsTrustedLow(0.1) || (Freshness == daa.eqy.bnL() && HardLimit && IsExhausted)) {
                return 0;
            }
            if (WindowKey == daa.eqy.bnl()) {
                return 1;
            }
            // For a null WindowKey the null-conditional EndsWith checks yield false, so the rank
            // falls through to the Total and Remaining checks.
            if (WindowKey == daa.eqy.bnM() || WindowKey == daa.eqy.bnm()
                || (WindowKey?.EndsWith(daa.eqy.bnN(), System.StringComparison.Ordinal) ?? false)
                || (WindowKey?.EndsWith(daa.eqy.bnn(), System.StringComparison.Ordinal) ?? false)) {
                return 2;
            }
            if (Total != null) {
                return 3;
            }
            if (Remaining != null) {
                return 4;
            }
            return 5;
        }
    }

    /// <summary>Which quota window this figure describes.</summary>
    [JsonPropertyName("window_key")]
    public string? WindowKey { get; set; }

    /// <summary>A key for the row this reading settles. Not serialised.</summary>
    [JsonIgnore]
    public string RowKey => $"{ResourceType}{daa.eqy.Wh()}{ResourceId}{daa.eqy.Wh()}{WindowKey ?? daa.eqy.aIT()}";

    /// <summary>
    /// Classify <c>window_key</c> into the window table's own vocabulary, once.
    /// </summary>
    [JsonIgnore]
    public (string Kind, int Days, string Key) Window {
        // An empty key gives Days 0 with the daa.eqy.Px() key, a key with the daa.eqy.bnO() prefix
        // gives Days 0, and three exact keys map to the fixed day counts 5, 7 and 30.
        get {
            var key = WindowKey;
            if (string.IsNullOrEmpty(key)) {
                return (daa.eqy.ahC(), 0, daa.eqy.Px());
            }
            if (key.StartsWith(daa.eqy.bnO(), System.StringComparison.Ordinal)) {
                return (daa.eqy.aPs(), 0, key);
            }
            if (key == daa.eqy.bnl()) {
                return (daa.eqy.bno(), 5, key);
            }
            if (key == daa.eqy.bnM()) {
                return (daa.eqy.bnP(), 7, key);
            }
            if (key == daa.eqy.bnm()) {
                return (daa.eqy.bnP(), 30, key);
            }
            // Otherwise a key shaped "<n>_<suffix>" with a positive integer n takes n as Days, and
            // the suffix picks the kind; for example, "14_" followed by the daa.eqy.aid() text
            // gives Days 14. Keys with any other number of underscores, or with n zero or below,
            // fall to the last case with Days 0.
            var parts = key.Split('_');
            if (parts.Length == 2 && int.TryParse(parts[0], out var n) && n > 0) {
                if (parts[1] == daa.eqy.aid()) {
                    return (daa.eqy.bnP(), n, key);
                }
                if (parts[1] == daa.eqy.afT()) {
                    return (daa.eqy.bno(), n, key);
                }
            }
            return (daa.eqy.bnp(), 0, key);
        }
    }

    /// <summary>The window's name as a user reads it.</summary>
    [JsonIgnore]
    public string WindowDisplayName {
        get {
            // Two kinds put Days into a translated template, one uses a fixed translated label,
            // and the fallback kind shows the raw key. Any other kind returns an empty string,
            // which HasWindowLabel reads as no label.
            var (kind, days, key) = Window;
            return kind switch {
                _ when kind == daa.eqy.bno() => string.Format(LanguageManager.GetTranslatedText(daa.eqy.bnQ()), days),
                _ when kind == daa.eqy.bnP() => string.Format(LanguageManager.GetTranslatedText(daa.eqy.bnq()), days),
                _ when kind == daa.eqy.aPs() => LanguageManager.GetTranslatedText(daa.eqy.bnR()),
                _ when kind == daa.eqy.bnp() => key,
                _ => string.Empty
            };
        }
    }

    /// <summary>Whether the reading says anything about a window at all.</summary>
    [JsonIgnore]
    public bool HasWindowLabel => !string.IsNullOrEmpty(WindowDisplayName);

    /// <summary>
    /// Unit appended beside every plain number for this reading.
    /// </summary>
    [JsonIgnore]
    string UnitSuffix => VelraNo.Services.AiGatewayAllowanceUnitFormatter.SuffixFor(Unit, Window.Kind, VelraNo.Helpers.LanguageManager.GetTranslatedText(daa.eqy.bnR()));

    public string RemainingDisplay {
        get {
            // A null Remaining yields the daa.eqy.wL() placeholder. When Unit equals
            // daa.eqy.bnr(), the daa.eqy.ahz() text goes before the number, and then the unit
            // suffix is appended.
            var n = Remaining;
            return n == null ? daa.eqy.wL() : global::VelraNo.Services.AiGatewayAllowanceUnitFormatter.Append(Unit == daa.eqy.bnr() ? daa.eqy.ahz() + n : n, UnitSuffix);
        }
    }

    /// <summary>
    /// What the <b>summary row</b> shows for this reading.
    ///
    /// For a percent reading this is the provider's own remaining figure when present,
    /// otherwise the remaining share derived from the figures.
    /// </summary>
    [JsonIgnore]
    public string SummaryRemainingDisplay {
        get {
            if (!HasDisplayableRemaining) {
                return daa.eqy.wL();
            }
            // When Unit equals daa.eqy.bnS(), the raw Remaining gets the daa.eqy.aFc() suffix.
            // Without it, the derived fraction times 100 is formatted instead; for example, Total
            // 80 and Used 20 give 0.75 and so 75.
            if (Unit == daa.eqy.bnS()) {
                var raw = Remaining;
                return raw != null ? raw + daa.eqy.aFc() : (RemainingFraction!.Value * 100).ToString(daa.eqy.bns()) + daa.eqy.aFc();
            }
            return RemainingDisplay;
        }
    }

    public string UsedTotalDisplay {
        get {
            var used = DisplayValue(Used);
            var total = DisplayValue(Total);
            // There are four cases. Neither figure gives the placeholder, only Total gives
            // daa.eqy.bnT() plus total, only Used gives used alone, and both give used, the
            // daa.eqy.afG() separator and total. The unit suffix is then appended to whichever
            // text results, the placeholder included.
            var text = used == null
                ? (total == null ? daa.eqy.wL() : daa.eqy.bnT() + total)
                : (total == null ? used : used + daa.eqy.afG() + total);
            return global::VelraNo.Services.AiGatewayAllowanceUnitFormatter.Append(text, UnitSuffix);
        }
    }

    /// <summary>
    /// IsUnavailable takes precedence: an unavailable reading shows neither the value details nor
    /// the empty placeholder, whatever its figures.
    /// </summary>
    [JsonIgnore] public bool IsUnavailable => SourceDetailCode == daa.eqy.bnt();
    [JsonIgnore] public string UnavailableText => VelraNo.Helpers.LanguageManager.GetTranslatedText(daa.eqy.bnU());
    [JsonIgnore] public bool HasAnyValue => Remaining != null || Used != null || Total != null;
    [JsonIgnore] public bool ShowsValueDetails => !IsUnavailable && HasAnyValue;
    [JsonIgnore] public bool ShowsEmptyPlaceholder => !IsUnavailable && !HasAnyValue;

    /// <summary>
    /// A bar needs one of the two units, and both Used and Total must parse with Total above zero.
    /// </summary>
    [JsonIgnore]
    public bool HasProgressBar => (Unit == daa.eqy.bnS() || Unit == daa.eqy.aPs())
        && TryObservation(out _, out _);

    [JsonIgnore]
    public bool ShowsNonPercentValueDetails => ShowsValueDetails && !HasProgressBar;

    [JsonIgnore]
    public double ProgressValue {
        get {
            // Returns used over total clamped to [0,1], or 0 when the observation is incomplete;
            // for example, Used 90 and Total 60 give 1.5, which is shown as 1.
            if (!TryObservation(out var used, out var total)) {
                return 0;
            }
            var fraction = used / total;
            return fraction switch { < 0d => 0, > 1d => 1, _ => fraction };
        }
    }

    /// <summary>
    /// The threshold is inclusive, so 80 used of 100 counts as high.
    /// </summary>
    [JsonIgnore]
    public bool ProgressIsHigh => HasProgressBar && ProgressValue >= 0.80;

    /// <summary>Bar fill = remaining share, clamped to [0,1].</summary>
    [JsonIgnore]
    public double RemainingBarValue => System.Math.Clamp(RemainingFraction ?? 0, 0, 1);

    /// <summary>
    /// A missing fraction maps to -1 so it lands in the first arm. The arms are tested in order, so
    /// exactly 0.20 takes the second colour, values up to 0.45 take the third, and anything above
    /// takes the last.
    /// </summary>
    [JsonIgnore]
    public string RemainingBarBrushHex => (RemainingFraction ?? -1) switch { < 0 => daa.eqy.afi(), <= 0.20 => daa.eqy.aGp(), <= 0.45 => daa.eqy.aGP(), _ => daa.eqy.afJ() };

    /// <summary>
    /// A non-blank formatted expiry wins. Otherwise a stale freshness shows the translated stale
    /// label, and everything else is empty.
    /// </summary>
    [JsonIgnore]
    public string BarRightText
        => VelraNo.Helpers.AiGatewayUiSafety.FormatSafetyDate(ExpiresAt) is { } close && !string.IsNullOrWhiteSpace(close) ? close
        : Freshness == daa.eqy.aig() ? LanguageManager.GetTranslatedText(daa.eqy.bnu())
        : string.Empty;

    [JsonIgnore]
    public bool IsExhausted {
        // Only the two bar units can be exhausted. A reading is exhausted when Remaining parses to
        // zero or less, or when Used meets or exceeds a positive Total; for example, Used 100 and
        // Total 100 count even with Remaining null.
        get {
            if (Unit != daa.eqy.bnS() && Unit != daa.eqy.aPs()) {
                return false;
            }
            return (TryNumber(Remaining, out var rem) && rem <= 0) || (TryObservation(out var u, out var t) && u >= t);
        }
    }

    /// <summary>
    /// The unit check here is the reverse of ProgressUsedValue's suffix rule: the daa.eqy.aPs()
    /// unit shows Remaining bare, and other units add daa.eqy.aFc().
    /// </summary>
    [JsonIgnore]
    public string ProgressRemainingValue
        => Remaining == null ? daa.eqy.wL()
            : global::VelraNo.Services.AiGatewayAllowanceUnitFormatter.Append(Unit == daa.eqy.aPs() ? Remaining : Remaining + daa.eqy.aFc(), UnitSuffix);

    /// <summary>
    /// For the daa.eqy.aPs() unit, Used is joined to Total with the separator when Total exists;
    /// for other units, Used gets the daa.eqy.aFc() suffix.
    /// </summary>
    [JsonIgnore]
    public string ProgressUsedValue
        => Used == null ? daa.eqy.wL()
        : global::VelraNo.Services.AiGatewayAllowanceUnitFormatter.Append(Unit == daa.eqy.aPs() ? Total == null ? Used : Used + daa.eqy.afG() + Total : Used + daa.eqy.aFc(), UnitSuffix);

    /// <summary>The remaining text while headroom exists; otherwise the exhausted label.</summary>
    [JsonIgnore]
    public string PercentStatusText
        => IsExhausted ? LanguageManager.GetTranslatedText(daa.eqy.bnv()) : string.Format(VelraNo.Helpers.LanguageManager.GetTranslatedText(daa.eqy.bnV()), ProgressRemainingValue);

    [JsonIgnore]
    public string PercentUsedText => string.Format(VelraNo.Helpers.LanguageManager.GetTranslatedText(daa.eqy.bnW()), ProgressUsedValue);

    /// <summary>Label for the expiry stamp, depending on whether the reading has a window key.</summary>
    [JsonIgnore]
    public string ExpiryLabel
        => LanguageManager.GetTranslatedText(string.IsNullOrEmpty(WindowKey) ? daa.eqy.bnw() : daa.eqy.xx());

    /// <summary>
    /// Both outs are zeroed first, and the &amp;&amp; chain stops at the first failure, so a false
    /// result can still leave used parsed while total stays 0. A non-positive Total returns false,
    /// which keeps callers from dividing by zero.
    /// </summary>
    private bool TryObservation(out double used, out double total) {
        used = 0;
        total = 0;
        return Used != null && Total != null && double.TryParse(Used, System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out used) && double.TryParse(Total, System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out total) && total > 0;
    }

    /// <summary>
    /// Uses the same invariant-culture float parsing as the other members and treats null as not a
    /// number.
    /// </summary>
    static bool TryNumber(string? raw, out double n) {
        n = 0;
        return raw != null && double.TryParse(raw, System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out n);
    }

    /// <summary>Localized badge for the agent's enum-shaped source label.</summary>
    public string LocalizedSource => VelraNo.Helpers.LanguageManager.GetTranslatedText(Source switch {
        _ when Source == daa.eqy.bnX() => daa.eqy.bny(),
        _ when Source == daa.eqy.bnx() => daa.eqy.bnZ(),
        _ when Source == daa.eqy.bnY() => daa.eqy.bnz(),
        _ when Source == daa.eqy.aIB() => daa.eqy.bOA(),
        _ => daa.eqy.aHU()
    });

    /// <summary>Localized badge for the agent's enum-shaped confidence label.</summary>
    public string LocalizedConfidence => VelraNo.Helpers.LanguageManager.GetTranslatedText(Confidence switch {
        _ when Confidence == daa.eqy.afm() => daa.eqy.afw(),
        _ when Confidence == daa.eqy.bOa() => daa.eqy.bOb(),
        _ when Confidence == daa.eqy.bOB() => daa.eqy.aHt(),
        _ => daa.eqy.aHU()
    });

    /// <summary>Localized badge for the agent's enum-shaped freshness label.</summary>
    public string LocalizedFreshness => VelraNo.Helpers.LanguageManager.GetTranslatedText(Freshness switch {
        _ when Freshness == daa.eqy.bnL() => daa.eqy.bOC(),
        _ when Freshness == daa.eqy.aig() => daa.eqy.bnu(),
        _ => daa.eqy.aHU()
    });

    /// <summary>The reading is stale, so it is never shown without saying so.</summary>
    [JsonIgnore]
    public bool IsStale => Freshness == daa.eqy.aig();

    /// <summary>A tag on the card so the number is not read as current.</summary>
    [JsonIgnore]
    public bool ShowsStaleBadge => IsStale && HasAnyValue;

    /// <summary>Local-time observation stamp, ready to show; null when absent.</summary>
    public string? FormattedObservedAt => FormatInstant(ObservedAt);

    /// <summary>Provider-reported reset instant in local time.</summary>
    public string? FormattedExpiresAt => FormatInstant(ExpiresAt);

    /// <summary>
    /// Null or empty gives null, and text that DateTimeOffset cannot parse is returned unchanged
    /// rather than dropped. Parsed instants are converted to local time and formatted with the
    /// daa.eqy.afj() pattern. This TryParse overload uses the current culture, unlike the number
    /// parsing above.
    /// </summary>
    static string? FormatInstant(string? raw) {
        if (string.IsNullOrEmpty(raw)) {
            return null;
        }
        if (!System.DateTimeOffset.TryParse(raw, out var instant)) {
            return raw;
        }
        return instant.ToLocalTime().ToString(daa.eqy.afj());
    }

    /// <summary>
    /// Applies the same prefix rule as RemainingDisplay but appends no unit suffix, so
    /// UsedTotalDisplay can append it once to the combined text.
    /// </summary>
    private string? DisplayValue(string? raw) {
        if (raw == null) {
            return null;
        }
        return Unit == daa.eqy.bnr() ? daa.eqy.ahz() + raw : raw;
    }
}

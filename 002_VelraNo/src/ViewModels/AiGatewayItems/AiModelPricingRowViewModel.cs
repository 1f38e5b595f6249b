/*
 * Turns a channel's per-model pricing entries into display text, sort order, edit modes and
 * component lists, and wraps one pricing row for binding. The static helpers are pure functions of
 * an AiChannelModelPricingEntry, and most of them accept null to mean the model has no price yet.
 * The row view model copies its row once in the constructor and computes its labels and flags
 * through those helpers. Only ErrorText, IsSaving, InputText and OutputText change after
 * construction. The constructor seeds InputText and OutputText with FormatEditable, so the text
 * boxes hold values that TryParseCost accepts again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public static partial class AiGatewayModelPricingPresentation
{
    public const double FallbackInputCostPer1M = 1d;
    public const double FallbackOutputCostPer1M = 3d;
    public const string InputUnit = "input";
    public const string OutputUnit = "output";

    public static string UnitLabelKey(string unit)
    {
        // Input, Output, Event, Request, SearchQuery and Second all share the input label key. The
        // two cache units get their own keys. Any other unit, null included, falls to the generic
        // key.
        switch (unit)
        {
            case AiPricingUnits.Input:
            case AiPricingUnits.Output:
            case AiPricingUnits.Event:
            case AiPricingUnits.Request:
            case AiPricingUnits.SearchQuery:
            case AiPricingUnits.Second: return LanguageKeys.AiPricingExtendedUnitInput;
            case AiPricingUnits.CacheRead: return LanguageKeys.AiPricingExtendedUnitCacheRead;
            case AiPricingUnits.CacheWrite: return LanguageKeys.AiPricingExtendedUnitCacheWrite;
            default: return LanguageKeys.AiPricingExtendedUnitGeneric;
        }
    }

    public static string UnitLabelKeyFor(AiChannelModelPricingEntry? entry)
    {
        // A missing entry gets the generic key. An entry with no units is labelled as if it were
        // input.
        if (entry == null)
        {
            return LanguageKeys.AiPricingExtendedUnitGeneric;
        }

        // A null ComponentUnits list is treated the same as an empty one.
        var units = entry.ComponentUnits ?? new List<string>();
        if (units.Count == 0)
        {
            return UnitLabelKey(AiPricingUnits.Input);
        }

        // One input or output unit is enough for the input key; for example, units {CacheRead,
        // Output} give AiPricingExtendedUnitInput.
        return units.Any(unit => unit == AiPricingUnits.Input || unit == AiPricingUnits.Output)
            ? LanguageKeys.AiPricingExtendedUnitInput
            : LanguageKeys.AiPricingExtendedUnitGeneric;
    }

    public static bool HasExtendedUnits(AiChannelModelPricingEntry? entry)
    {
        // True only when some unit is neither Input nor Output; {Input, CacheRead} gives true,
        // while {Input, Output} and an empty list give false.
        return entry?.ComponentUnits != null &&
               entry.ComponentUnits.Count > 0 &&
               entry.ComponentUnits.Any(unit => unit != AiPricingUnits.Input && unit != AiPricingUnits.Output);
    }

    public static bool NeedsAttention(AiChannelModelPricingEntry? entry)
    {
        // Covers exactly the rows that SortRank puts below 2: unpriced and disabled.
        return entry == null || !entry.Enabled;
    }

    public static int SortRank(AiChannelModelPricingEntry? entry)
    {
        // An unpriced row is 0, a disabled one 1 and an enabled one 2, so ascending order lists
        // rows that need attention first.
        if (entry == null)
        {
            return 0;
        }

        return entry.Enabled ? 2 : 1;
    }

    public static List<AiChannelModelPricingRow> SortForDisplay(IEnumerable<AiChannelModelPricingRow> rows)
    {
        // A null sequence yields an empty list. Ties within a rank are ordered by model name with
        // an ordinal, case-sensitive comparison.
        return (rows ?? Enumerable.Empty<AiChannelModelPricingRow>())
            .OrderBy(x => SortRank(x.Pricing))
            .ThenBy(x => x.Model, StringComparer.Ordinal)
            .ToList();
    }

    public static int CountNeedingAttention(IEnumerable<AiChannelModelPricingRow> rows)
    {
        return (rows ?? Enumerable.Empty<AiChannelModelPricingRow>()).Count(x => NeedsAttention(x.Pricing));
    }

    public enum AiModelPricingEditMode
    {
        Create,
        EditInline,
        ReadOnly,
    }

    private static readonly HashSet<string> LegacyUnits = new(StringComparer.Ordinal)
    {
        AiPricingUnits.Input,
        AiPricingUnits.Output,
        AiPricingUnits.Event,
        AiPricingUnits.Request,
        AiPricingUnits.SearchQuery,
        AiPricingUnits.Second,
    };

    public static AiModelPricingEditMode EditMode(AiChannelModelPricingEntry? entry)
    {
        // A missing entry is created from scratch, so the row starts in Create mode.
        if (entry == null)
        {
            return AiModelPricingEditMode.Create;
        }

        if (entry.Components.Count == 0)
        {
            // The units are known but there are no components to edit, so the prices stay
            // read-only.
            if (entry.ComponentUnits.Count != 0)
            {
                return AiModelPricingEditMode.ReadOnly;
            }

            return AiModelPricingEditMode.EditInline;
        }

        // Inline editing needs exactly one Input and one Output component; two Input tiers make
        // CountUnit return 2, giving ReadOnly. Extra units such as CacheRead do not block it.
        if (CountUnit(entry, AiPricingUnits.Input) != 1 || CountUnit(entry, AiPricingUnits.Output) != 1)
        {
            return AiModelPricingEditMode.ReadOnly;
        }

        return AiModelPricingEditMode.EditInline;
    }

    public static int CountUnit(AiChannelModelPricingEntry? entry, string unit)
    {
        // A null entry counts as zero components.
        return entry?.Components.Count(x => x.Unit == unit) ?? 0;
    }

    public static string FormatTierBound(long value)
    {
        // Exact multiples are shortened: 2_000_000 becomes "2" plus the million suffix, and
        // 128_000 becomes "128" plus the thousand suffix. 1_500_000 is not a whole million, so it
        // becomes "1500" plus the thousand suffix. 999, zero and negative values stay as plain
        // invariant digits.
        if (value >= 1_000_000 && value % 1_000_000 == 0)
        {
            return $"{value / 1_000_000}{LanguageManager.GetTranslatedText(LanguageKeys.AiPricingTierUnitMillion)}";
        }

        if (value >= 1_000 && value % 1_000 == 0)
        {
            return $"{value / 1_000}{LanguageManager.GetTranslatedText(LanguageKeys.AiPricingTierUnitThousand)}";
        }

        return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>The token band a tiered price holds for ("128K-1M", "128K+"); empty for an untiered one.</summary>
    private static string DescribeTier(AiPricingComponent component)
    {
        if (component.TierMin is null && component.TierMax is null)
            return string.Empty;
        // A band with only an upper bound starts at 0, so a TierMax of 128_000 alone reads as
        // "0-128" plus the thousand suffix.
        var min = FormatTierBound(component.TierMin ?? 0);
        return component.TierMax is { } max ? $"{min}-{FormatTierBound(max)}" : $"{min}+";
    }

    public static string UnitTiersText(AiChannelModelPricingEntry entry, string unit)
    {
        var parts = UnitTierParts(entry, unit);
        // An entry with no components of this unit produces no text at all.
        if (parts.Count == 0)
        {
            return string.Empty;
        }

        // Every unit other than Input takes the output label.
        var unitLabel = LanguageManager.GetTranslatedText(unit == AiPricingUnits.Input
            ? LanguageKeys.PriceUnitInput
            : LanguageKeys.PriceUnitOutput);
        return string.Format(
            LanguageManager.GetTranslatedText(LanguageKeys.AiGatewayModelPricingTiersValue),
            unitLabel,
            string.Join(LanguageManager.GetTranslatedText(LanguageKeys.AiPricingTierListSeparator), parts),
            LanguageManager.GetTranslatedText(UnitLabelKey(unit)));
    }

    public static IReadOnlyList<AiPricingComponent> OrderedUnitComponents(AiChannelModelPricingEntry entry, string unit)
    {
        // A null TierMin sorts as long.MinValue, so the untiered or open-ended lowest band comes
        // first. OrderBy is stable, so equal bounds keep their list order.
        return entry.Components
            .Where(x => x.Unit == unit)
            .OrderBy(x => x.TierMin ?? long.MinValue)
            .ToList();
    }

    public static IReadOnlyList<string> UnitTierParts(AiChannelModelPricingEntry entry, string unit)
    {
        return OrderedUnitComponents(entry, unit)
            .Select(component =>
            {
                // Each part is either the bare "$" amount or the tier-segment format filled with
                // the amount and its band.
                var amount = FormatUsd(component.UnitCost);
                var tier = DescribeTier(component);
                return tier.Length == 0
                    ? amount
                    : string.Format(LanguageManager.GetTranslatedText(LanguageKeys.AiPricingTierSegment), amount, tier);
            })
            .ToList();
    }

    public static string FormatAmount(double value)
    {
        // Prints at most eight decimals without trailing zeros or group separators: 2.5 gives
        // "2.5", 3 gives "3", and 0.000000001 rounds to "0".
        return value.ToString("0.########", CultureInfo.InvariantCulture);
    }

    public static string FormatUsd(double value)
    {
        return "$" + FormatAmount(value);
    }

    public static string FormatEditable(double value)
    {
        // No "$" prefix, so the text can go straight back through TryParseCost.
        return FormatAmount(value);
    }

    public static bool TryParseCost(string? raw, out double value)
    {
        // Blank input fails with value left at 0.
        value = 0;
        if (string.IsNullOrWhiteSpace(raw))
        {
            return false;
        }

        // Invariant parsing accepts a sign, a decimal point and an exponent but no thousands
        // separators, so "1,5" fails. NaN, infinity and negatives are rejected. value keeps the
        // parsed number even when the result is false; "-2" leaves -2 and returns false.
        return double.TryParse(raw.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
               && double.IsFinite(value)
               && value >= 0;
    }

    public static string SourceKey(string? priceSource)
    {
        // Known sources map to language keys. An unknown source is returned unchanged, and null
        // becomes empty. The row passes the result to GetTranslatedText either way.
        return priceSource switch
        {
            AiChannelModelPricingEntry.SourceCatalog => LanguageKeys.AiPricingSourceCatalog,
            AiChannelModelPricingEntry.SourceManual => LanguageKeys.AiPricingSourceManual,
            AiChannelModelPricingEntry.SourceLegacy => LanguageKeys.AiPricingSourceLegacy,
            _ => priceSource ?? string.Empty,
        };
    }

    public static bool IsManuallyPriced(AiChannelModelPricingEntry? entry)
    {
        // Exact ordinal comparison; a null entry or source gives false.
        return string.Equals(entry?.PriceSource, AiChannelModelPricingEntry.SourceManual, StringComparison.Ordinal);
    }

    public static List<AiPricingComponent> BuildComponentUpdate(
        IReadOnlyList<AiPricingComponent>? existing,
        double inputCost,
        double outputCost)
    {
        var result = new List<AiPricingComponent>();
        // With no existing components the result is empty, not a new input/output pair;
        // BuildNewComponents covers that case.
        if (existing == null || existing.Count == 0)
        {
            return result;
        }

        foreach (var component in existing)
        {
            // The updates below are applied to the Clone results collected in result.
            result.Add(component.Clone());
        }

        // Only the lowest-tier component of each unit receives the new cost. For Input tiers
        // [untiered $1, from 128K $2] and inputCost 1.5, the first becomes 1.5 and the second
        // stays 2.
        UpsertUnit(result, AiPricingUnits.Input, inputCost);
        UpsertUnit(result, AiPricingUnits.Output, outputCost);
        return result;
    }

    public static bool IsTiered(IReadOnlyList<AiPricingComponent>? components, string unit)
    {
        // A null list is never tiered, and neither is a unit with a single component.
        return components != null && components.Count(x => x.Unit == unit) > 1;
    }

    private static void UpsertUnit(List<AiPricingComponent> components, string unit, double cost)
    {
        var component = components
            .Where(x => x.Unit == unit)
            .OrderBy(x => x.TierMin ?? long.MinValue)
            .FirstOrDefault();
        // A missing unit is appended untiered at a per-million scale, the same shape
        // BuildNewComponents uses.
        if (component == null)
        {
            components.Add(new AiPricingComponent
            {
                Unit = unit,
                UnitCost = cost,
                UnitScale = 1_000_000,
            });
            return;
        }

        // Changes the matched component in place inside the caller's list.
        component.UnitCost = cost;
    }

    public static List<AiPricingComponent> BuildNewComponents(double inputCost, double outputCost)
    {
        return
        [
            new AiPricingComponent
            {
                Unit = AiPricingUnits.Input,
                UnitCost = inputCost,
                UnitScale = 1_000_000,
            },

            new AiPricingComponent
            {
                Unit = AiPricingUnits.Output,
                UnitCost = outputCost,
                UnitScale = 1_000_000,
            },
        ];
    }

    public static string PriceText(AiChannelModelPricingEntry entry)
    {
        // Shows the entry's aggregate per-1M costs, not the individual components.
        return string.Format(
            LanguageManager.GetTranslatedText(LanguageKeys.AiGatewayModelPricingPriceValue),
            FormatUsd(entry.InputCostPer1M),
            FormatUsd(entry.OutputCostPer1M),
            LanguageManager.GetTranslatedText(UnitLabelKeyFor(entry)));
    }

    public static string StatusText(AiChannelModelPricingEntry? entry)
    {
        // Any non-null entry gets the disabled key, even an enabled one; the row asks for it only
        // when pricing is not enabled.
        return LanguageManager.GetTranslatedText(
            entry == null
                ? LanguageKeys.AiGatewayModelPricingUnpriced
                : LanguageKeys.AiGatewayModelPricingDisabled);
    }
}

public partial class AiModelPricingRowViewModel : ObservableObject
{
    private readonly string _channelId;
    private readonly string _provider;
    private readonly string _model;
    private readonly bool _inAllowlist;
    private readonly bool _inInventory;
    private readonly AiChannelModelPricingEntry? _pricing;

    public AiModelPricingRowViewModel(
        string channelId,
        string provider,
        AiChannelModelPricingRow row)
    {
        _channelId = channelId;
        // A provider stored on the pricing entry takes precedence; an empty or missing one falls
        // back to the channel's provider.
        _provider = string.IsNullOrEmpty(row.Pricing?.Provider) ? provider : row.Pricing!.Provider;
        _model = row.Model;
        _inAllowlist = row.InAllowlist;
        _inInventory = row.InInventory;
        _pricing = row.Pricing;
        // Unpriced rows start with empty cost boxes.
        InputText = _pricing == null
            ? string.Empty
            : AiGatewayModelPricingPresentation.FormatEditable(_pricing.InputCostPer1M);
        OutputText = _pricing == null
            ? string.Empty
            : AiGatewayModelPricingPresentation.FormatEditable(_pricing.OutputCostPer1M);
    }

    public string ChannelId => _channelId;

    public string Provider => _provider;

    public string Model => _model;

    public bool InAllowlist => _inAllowlist;

    public bool InInventory => _inInventory;

    /// <summary>
    /// This and the following computed properties read only readonly fields, so their values are
    /// fixed after construction, and they raise no change notifications.
    /// </summary>
    public AiChannelModelPricingEntry? Pricing => _pricing;

    public bool IsUnpriced => _pricing == null;

    public bool IsDisabled => _pricing is { Enabled: false };

    public bool NeedsAttention => AiGatewayModelPricingPresentation.NeedsAttention(_pricing);

    public bool HasPricing => _pricing != null;

    /// <summary>
    /// Recomputed on every read from the unchanging pricing entry.
    /// </summary>
    public AiGatewayModelPricingPresentation.AiModelPricingEditMode EditMode =>
        AiGatewayModelPricingPresentation.EditMode(_pricing);

    /// <summary>
    /// Create mode counts as editable, so an unpriced row can be priced inline.
    /// </summary>
    public bool IsInlineEditable => EditMode != AiGatewayModelPricingPresentation.AiModelPricingEditMode.ReadOnly;

    public bool IsReadOnlyPricing => EditMode == AiGatewayModelPricingPresentation.AiModelPricingEditMode.ReadOnly;

    /// <summary>
    /// The summary price appears only for enabled pricing whose edit mode is not read-only.
    /// </summary>
    public bool ShowsSummaryPrice => !NeedsAttention && !IsReadOnlyPricing;

    public string PriceText => _pricing == null ? string.Empty : AiGatewayModelPricingPresentation.PriceText(_pricing);

    public string InputTiersText =>
        _pricing == null
            ? string.Empty
            : AiGatewayModelPricingPresentation.UnitTiersText(_pricing, AiPricingUnits.Input);

    public string OutputTiersText =>
        _pricing == null
            ? string.Empty
            : AiGatewayModelPricingPresentation.UnitTiersText(_pricing, AiPricingUnits.Output);

    /// <summary>
    /// Tier breakdowns replace the inline boxes only when the pricing is read-only.
    /// </summary>
    public bool HasInputTiersText => IsReadOnlyPricing && !string.IsNullOrEmpty(InputTiersText);

    public bool HasOutputTiersText => IsReadOnlyPricing && !string.IsNullOrEmpty(OutputTiersText);

    /// <summary>
    /// Enabled pricing shows no status; null and disabled pricing show the matching key.
    /// </summary>
    public string StatusText =>
        _pricing is { Enabled: true }
            ? string.Empty
            : AiGatewayModelPricingPresentation.StatusText(_pricing);

    public string SourceText =>
        _pricing == null
            ? string.Empty
            : LanguageManager.GetTranslatedText(AiGatewayModelPricingPresentation.SourceKey(_pricing.PriceSource));

    public bool HasSourceText => !string.IsNullOrEmpty(SourceText);

    public bool ShowsManualHint => AiGatewayModelPricingPresentation.IsManuallyPriced(_pricing);

    public bool ShowsLegacyOnlyHint => _pricing is { IsLegacyRateOnly: true };

    public bool ShowsExtendedUnitsHint => AiGatewayModelPricingPresentation.HasExtendedUnits(_pricing);

    /// <summary>
    /// Unpriced rows get the input label, the same one UnitLabelKeyFor gives an entry with no
    /// units.
    /// </summary>
    public string UnitHintLine =>
        string.Format(
            LanguageManager.GetTranslatedText(LanguageKeys.AiGatewayModelPricingUnitHintLine),
            LanguageManager.GetTranslatedText(
                _pricing == null
                    ? AiGatewayModelPricingPresentation.UnitLabelKey(AiPricingUnits.Input)
                    : AiGatewayModelPricingPresentation.UnitLabelKeyFor(_pricing)));

    public bool ShowsUnitHintLine => !IsReadOnlyPricing;

    public bool HasError => !string.IsNullOrEmpty(ErrorText);

    /// <summary>
    /// The generated ErrorText setter also raises a change for HasError, which is derived from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string? _errorText;

    /// <summary>
    /// The generated IsSaving property raises its own change notification.
    /// </summary>
    [ObservableProperty]
    private bool _isSaving;

    /// <summary>
    /// The generated InputText setter raises change notifications, so edits reach the bindings; the
    /// value is not parsed here.
    /// </summary>
    [ObservableProperty]
    private string _inputText = string.Empty;

    [ObservableProperty]
    private string _outputText = string.Empty;
}

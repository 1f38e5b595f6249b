/*
 * View model behind one AI gateway channel card. It holds the channel record's fields, copied in
 * by ApplyServerState, and derives display text, brushes and flags from them through
 * AiGatewayUiSafety, LanguageManager and AiGatewayProvider. Observable fields raise notifications
 * for the computed properties that read them. Plain auto-properties raise none, which is why
 * ApplyServerState ends with a blanket notification. Allowances, consumer count and row-test
 * results arrive through the generated observable properties. HealthHistory is filled from outside
 * and needs RefreshHealthHistoryState afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Media;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiChannelViewModel : ObservableObject
{
    /// <summary>
    /// Every property named here reads IsEnabled, so toggling it refreshes the health text, both
    /// health brushes, the check line and the card dimming together.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(LocalizedHealthStatus), nameof(HealthBrush), nameof(HealthTextBrush), nameof(HealthCheckDisplay), nameof(CardOpacity))]
    private bool _isEnabled;

    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Recomputed on each read with the current language code; nothing here raises a notification
    /// when the language changes.
    /// </summary>
    public string DisplayName => AiGatewayProvider.LocalizeChannelName(Name, LanguageManager.CurrentLanguageCode);

    /// <summary>Accessible name for the card's expand action.</summary>
    public string CardActionAccessibilityName =>
        LanguageManager.GetTranslatedText(LocalizationKeys.AiGatewayExpandChannelDetails) + LocalizationKeys.AiGatewayColonSeparator + DisplayName;

    /// <summary>
    /// ChannelType, Name and BaseUrl are plain setters, so the icon only re-binds when a
    /// notification is raised, as in ApplyServerState.
    /// </summary>
    public string ProviderIconName => AiGatewayProvider.ResolveIconName(ChannelType, Name, BaseUrl);
    public string ChannelType { get; set; } = string.Empty;
    public string BaseUrl { get; set; }
    public int Priority { get; set; }
    public int Weight { get; set; }
    /// <summary>
    /// CardOpacity is left out of this list because it depends only on IsEnabled.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(LocalizedHealthStatus), nameof(HealthBrush), nameof(HealthTextBrush), nameof(HealthCheckDisplay))]
    private string _healthStatus;

    /// <summary>Server-derived status key; the health helpers fall back to <see cref="HealthStatus"/>.</summary>
    public string DerivedStatus { get; set; }

    public string LocalizedChannelType
    {
        get
        {
            // The raw ChannelType is appended to the prefix, so an empty ChannelType looks up the
            // bare prefix key.
            var key = LocalizationKeys.AiGatewayChannelTypePrefix + ChannelType;
            return LanguageManager.GetTranslatedText(key);
        }
    }

    /// <summary>
    /// DerivedStatus has a plain setter, so changing it alone does not refresh this text or the two
    /// brushes; all three helpers take the same three inputs.
    /// </summary>
    public string LocalizedHealthStatus => AiGatewayUiSafety.ChannelHealthText(DerivedStatus, IsEnabled, HealthStatus);

    /// <summary>
    /// Brush.Parse runs on every read and returns a new brush from the hex string.
    /// </summary>
    public IBrush HealthBrush => Brush.Parse(AiGatewayUiSafety.ChannelHealthColorHex(DerivedStatus, IsEnabled, HealthStatus));
    public IBrush HealthTextBrush => Brush.Parse(AiGatewayUiSafety.ChannelHealthTextColorHex(DerivedStatus, IsEnabled, HealthStatus));
    public List<string> Models { get; set; }
    /// <summary>
    /// A null list and an empty list both count as having no models.
    /// </summary>
    public bool HasNoModels => Models == null || Models.Count == 0;
    public string Description { get; set; }
    public bool HasApiKey { get; set; }
    public string CreatedAt { get; set; }

    [ObservableProperty] private bool _isActive;

    // Manual-test row result.
    [ObservableProperty] private bool _isTestingRow;
    /// <summary>
    /// Any non-empty display text turns on HasRowTestResult.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasRowTestResult))] private string? _rowTestDisplay;
    /// <summary>
    /// Three states: true means the test passed, false means it failed, and null means no result,
    /// which maps to the neutral brush.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(RowTestBrush))] private bool? _rowTestSucceeded;

    public IBrush RowTestBrush =>
        RowTestSucceeded == true ? Brush.Parse(AiGatewayUiSafety.SemanticSuccessGreenHex) :
        RowTestSucceeded == false ? Brush.Parse(AiGatewayUiSafety.SemanticDangerRedHex) :
        Brush.Parse(AiGatewayUiSafety.SemanticNeutralMuteHex);

    public bool HasRowTestResult => !string.IsNullOrEmpty(RowTestDisplay);

    // Editor form bindings.
    public double RateMultiplier { get; set; } = 1.0;
    public string BillingStructure { get; set; }
    public string BalanceSource { get; set; }
    public string OssBillingKind { get; set; }
    public string SubscriptionExpiresAt { get; set; }

    // Balance and quota state from the channel record.
    public double? CachedBalanceUsd { get; set; }
    public string BalanceUpdatedAt { get; set; }
    public string QuotaType { get; set; }
    public long? QuotaLimit { get; set; }
    public long QuotaUsed { get; set; }
    public string QuotaPeriod { get; set; }
    public string LastHealthCheckAt { get; set; }

    // Relay / official diagnostics from the last probe.
    public List<string> DetectedProtocols { get; set; }
    /// <summary>
    /// Blank entries are dropped before Take, so up to three non-blank protocols appear. For
    /// example, ["openai", " ", "claude", "gemini", "x"] gives OPENAI, CLAUDE, GEMINI, and a null
    /// list gives no badges.
    /// </summary>
    public IEnumerable<string> DetectedProtocolBadges =>
        (DetectedProtocols ?? new List<string>())
        .Where(k => !string.IsNullOrWhiteSpace(k))
        .Take(3)
        .Select(k => k.ToUpperInvariant());
    public string UpstreamKind { get; set; }
    public string LastHealthCheckError { get; set; }
    public string LastProbeDetail { get; set; }

    /// <summary>Refreshes on-card diagnostics from a newly listed channel row (e.g. after a health probe).</summary>
    public void ApplyServerState(VelraNo.Models.AiChannel ch)
    {
        // Id is not reassigned, so the card keeps its identity and the Timeseries created for that
        // Id.
        Name = ch.Name;
        ChannelType = ch.ChannelType;
        BaseUrl = ch.BaseUrl;
        Priority = ch.Priority;
        Weight = ch.Weight;
        HealthStatus = ch.HealthStatus;
        DerivedStatus = ch.DerivedStatus;
        IsEnabled = ch.Enabled;
        Models = ch.Models;
        Description = ch.Description;
        HasApiKey = ch.HasApiKey;
        RateMultiplier = ch.RateMultiplier;
        BillingStructure = ch.BillingStructure;
        BalanceSource = ch.BalanceSource;
        OssBillingKind = ch.OssBillingKind;
        SubscriptionExpiresAt = ch.SubscriptionExpiresAt;
        CachedBalanceUsd = ch.CachedBalanceUsd;
        BalanceUpdatedAt = ch.BalanceUpdatedAt;
        QuotaType = ch.QuotaType;
        QuotaLimit = ch.QuotaLimit;
        QuotaUsed = ch.QuotaUsed;
        QuotaPeriod = ch.QuotaPeriod;
        LastHealthCheckAt = ch.LastHealthCheckAt;
        DetectedProtocols = ch.DetectedProtocols;
        UpstreamKind = ch.UpstreamKind;
        LastHealthCheckError = ch.LastHealthCheckError;
        // When the row has no probe detail, the last health-check error is shown in its place.
        LastProbeDetail = ch.LastProbeDetail ?? ch.LastHealthCheckError;
        // An empty property name tells bindings that every property changed. This covers the
        // computed properties that depend on the plain setters above.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>Health history entries for this channel.</summary>
    public ObservableCollection<AiChannelHealthHistoryItemViewModel> HealthHistory { get; } = new();
    /// <summary>
    /// Not tied to collection change events; it updates only through RefreshHealthHistoryState.
    /// </summary>
    public bool HasHealthHistory => HealthHistory.Count > 0;

    /// <summary>
    /// Call this after adding or clearing HealthHistory entries so the empty-state binding re-reads
    /// the count.
    /// </summary>
    public void RefreshHealthHistoryState() => OnPropertyChanged(nameof(HasHealthHistory));

    /// <summary>
    /// Any non-empty kind other than the unknown key shows the badge. A kind not matched in
    /// LocalizedUpstreamKind therefore shows a badge with empty text.
    /// </summary>
    public bool ShowUpstreamKindBadge =>
        !string.IsNullOrEmpty(UpstreamKind) && UpstreamKind != LocalizationKeys.AiGatewayUpstreamKindUnknown;

    /// <summary>
    /// UpstreamKind holds raw key constants, not translated labels, so comparisons are made against
    /// the keys.
    /// </summary>
    public bool IsRelayUpstreamKind =>
        UpstreamKind == LocalizationKeys.AiGatewayUpstreamKindThirdPartyRelay ||
        UpstreamKind == LocalizationKeys.AiGatewayUpstreamKindThirdPartyRelayExcludingOssMainline;

    public bool IsOfficialUpstreamKind =>
        UpstreamKind == LocalizationKeys.AiGatewayUpstreamKindOfficialPublicApi ||
        UpstreamKind == LocalizationKeys.AiGatewayUpstreamKindOfficialPublicApiDirect ||
        UpstreamKind == LocalizationKeys.AiGatewayUpstreamKindOfficialAggregated;

    public string LocalizedUpstreamKind => UpstreamKind switch
    {
        LocalizationKeys.AiGatewayUpstreamKindThirdPartyRelay =>
            LanguageManager.GetTranslatedText(LocalizationKeys.AiGatewayUpstreamKindThirdPartyRelayLabel),
        LocalizationKeys.AiGatewayUpstreamKindThirdPartyRelayExcludingOssMainline =>
            LanguageManager.GetTranslatedText(LocalizationKeys.AiGatewayUpstreamKindThirdPartyRelayExcludingOss),
        LocalizationKeys.AiGatewayUpstreamKindOfficialPublicApi =>
            LanguageManager.GetTranslatedText(LocalizationKeys.AiGatewayUpstreamKindOfficialPublicApiLabel),
        LocalizationKeys.AiGatewayUpstreamKindOfficialPublicApiDirect =>
            LanguageManager.GetTranslatedText(LocalizationKeys.AiGatewayUpstreamKindOfficialPublicApiDirectLabel),
        LocalizationKeys.AiGatewayUpstreamKindOfficialAggregated =>
            LanguageManager.GetTranslatedText(LocalizationKeys.AiGatewayUpstreamKindOfficialAggregatedLabel),
        _ => string.Empty,
    };

    [ObservableProperty] private bool _isExpanded;

    // Per-channel request/token time series, created on first access.
    private AiGatewayChannelTimeseriesViewModel? _timeseries;
    public AiGatewayChannelTimeseriesViewModel Timeseries
    {
        // The instance is created with the Id current at first read, so Id must be set before any
        // binding touches Timeseries.
        get => _timeseries ??= new AiGatewayChannelTimeseriesViewModel(Id);
        set => _timeseries = value;
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowTrustedQuota))]
    private AiAllowance? _quotaAllowance;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowTrustedBalance))]
    private AiAllowance? _balanceAllowance;

    /// <summary>
    /// Shown only when a quota type is set, it is not the unlimited key, and a limit exists.
    /// </summary>
    public bool ShowQuotaUsage =>
        !string.IsNullOrEmpty(QuotaType) && QuotaType != LocalizationKeys.AiGatewayQuotaTypeUnlimited && QuotaLimit.HasValue;

    public string QuotaUsageDisplay
    {
        get
        {
            // USD quotas are stored in millionths: QuotaUsed 2_500_000 and QuotaLimit 10_000_000
            // pass 2.5 and 10 to the format. A missing limit formats as 0, and invariant culture
            // keeps the decimal point fixed.
            if (QuotaType == LocalizationKeys.AiGatewayQuotaTypeUsd)
            {
                return string.Format(CultureInfo.InvariantCulture,
                    LocalizationKeys.AiGatewayQuotaUsedLimitUsdDisplayFormat,
                    QuotaUsed / 1_000_000.0, (QuotaLimit ?? 0) / 1_000_000.0);
            }

            // Token quotas show the raw counts, such as 1200 and 5000 joined by the separator.
            return $"{QuotaUsed}{LocalizationKeys.AiGatewayQuotaTokensSeparator}{QuotaLimit ?? 0}";
        }
    }

    public bool ShowTrustedQuota => QuotaAllowance is not null;
    public bool ShowTrustedBalance => BalanceAllowance is not null;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasPrimaryTrustedAllowance), nameof(PrimaryTrustedAllowanceTextBrush))]
    private AiAllowance? _primaryTrustedAllowance;

    /// <summary>
    /// Every card-allowance property below reads this value, so a new allowance refreshes all six.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasPrimaryCardAllowance), nameof(PrimaryCardAllowanceTextBrush), nameof(IsPrimaryCardAllowanceStale), nameof(PrimaryCardAllowanceStaleText), nameof(HasPrimaryCardAllowanceExpiry), nameof(PrimaryCardAllowanceExpiryDisplay))]
    private AiAllowance? _primaryCardAllowance;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(RouteUsageSummary), nameof(RouteUsageBrush))]
    private int _consumerCount;

    public ObservableCollection<AiAllowance> AllowanceWindows { get; } = new();

    public bool HasPrimaryTrustedAllowance => PrimaryTrustedAllowance is not null;

    // Low remaining allowance shows in the warning color, otherwise in the success color.
    private static IBrush TrustedAllowanceTextBrush(AiAllowance? allowance, bool hasRemaining) =>
        !hasRemaining || allowance is null
            ? Brush.Parse(AiGatewayUiSafety.SemanticNeutralMuteHex)
            : allowance.IsTrustedLow(0.1) || allowance.RemainingFraction is <= 0.25
                ? Brush.Parse(AiGatewayUiSafety.SemanticWarningOrangeHex)
                : Brush.Parse(AiGatewayUiSafety.SemanticSuccessGreenHex);

    public IBrush PrimaryTrustedAllowanceTextBrush => TrustedAllowanceTextBrush(PrimaryTrustedAllowance, PrimaryTrustedAllowance?.HasDisplayableRemaining ?? false);

    /// <summary>
    /// A null allowance compares unequal to true and counts as no value.
    /// </summary>
    public bool HasPrimaryCardAllowance => PrimaryCardAllowance?.HasAnyValue == true;

    /// <summary>
    /// A stale allowance is muted before the remaining amount is considered.
    /// </summary>
    public IBrush PrimaryCardAllowanceTextBrush =>
        IsPrimaryCardAllowanceStale ? Brush.Parse(AiGatewayUiSafety.SemanticNeutralMuteHex) :
        TrustedAllowanceTextBrush(PrimaryCardAllowance,
            PrimaryCardAllowance?.HasDisplayableRemaining ?? false);

    public bool IsPrimaryCardAllowanceStale => PrimaryCardAllowance?.ShowsStaleBadge == true;

    /// <summary>
    /// The ! relies on IsPrimaryCardAllowanceStale being true only when PrimaryCardAllowance is
    /// non-null.
    /// </summary>
    public string PrimaryCardAllowanceStaleText => IsPrimaryCardAllowanceStale
        ? PrimaryCardAllowance!.LocalizedFreshness
        : string.Empty;

    public bool HasPrimaryCardAllowanceExpiry => HasPrimaryCardAllowance && !string.IsNullOrEmpty(PrimaryCardAllowance?.FormattedExpiresAt);

    /// <summary>
    /// Builds the label and the formatted expiry joined by the colon separator, or an empty string
    /// when there is no expiry.
    /// </summary>
    public string PrimaryCardAllowanceExpiryDisplay => !HasPrimaryCardAllowanceExpiry ? string.Empty :
        $"{PrimaryCardAllowance!.ExpiryLabel}{LocalizationKeys.AiGatewayColonSeparator}{PrimaryCardAllowance!.FormattedExpiresAt}";

    /// <summary>
    /// Zero consumers picks the no-sessions text; otherwise the translated template is formatted
    /// with the count in the current culture.
    /// </summary>
    public string RouteUsageSummary => string.Format(CultureInfo.CurrentCulture,
        LanguageManager.GetTranslatedText(ConsumerCount == 0
            ? LocalizationKeys.AiGatewayUsageHintNoSessions
            : LocalizationKeys.AiGatewayUsageHintSessionsFormat), ConsumerCount);

    /// <summary>
    /// Blue marks a channel with at least one consumer; zero uses the neutral track color.
    /// </summary>
    public IBrush RouteUsageBrush => Brush.Parse(ConsumerCount > 0
        ? AiGatewayUiSafety.UpstreamFundActiveBlueHex
        : AiGatewayUiSafety.ActionRowTrackNeutralHex);

    // Disabled channels stay visible but render dimmed.
    public double CardOpacity => IsEnabled ? 1.0 : 0.55;

    // Health status followed by the last-check timestamp.
    public string HealthCheckDisplay
    {
        get
        {
            // With no recorded check time, only the status text is shown.
            if (string.IsNullOrEmpty(LastHealthCheckAt)) return LocalizedHealthStatus;

            string timeText;
            // TryParse uses the current culture. An unparseable value such as "n/a" is shown as
            // written, after the status and the interpunct.
            if (DateTimeOffset.TryParse(LastHealthCheckAt, out var parsed))
                timeText = parsed.ToLocalTime().ToString(LocalizationKeys.AiGatewayHealthTimestampFormat);
            else
                timeText = LastHealthCheckAt;

            return LocalizedHealthStatus + LocalizationKeys.AiGatewayCompactStatusInterpunct + timeText;
        }
    }

}

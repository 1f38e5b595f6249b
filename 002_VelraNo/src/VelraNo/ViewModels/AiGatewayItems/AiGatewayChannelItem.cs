/*
 * Adapts a subscription account, an API channel or an empty-subscription placeholder into one card
 * model for a shared grid. EntryKind decides which source each display property reads: account
 * cards read from Account, and the other kinds read from the item's own channel fields. Nearly
 * every display property is computed on each get, and the class raises no change notification.
 * Ledger text, brushes and badges branch on LedgerMode, which AiGatewayLedger resolves from the
 * allowance and usage stats. The sort properties feed AiGatewayCardSorting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Avalonia.Platform;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems
{
    /// <summary>Subscription account (card) or API gateway channel — the card grid renders both.</summary>
    public class AiGatewayChannelItem
    {
        /// <summary>
        /// Drives every branch below; when this is SubscriptionAccount, Account must be non-null,
        /// because CardTitle, CardSubtitle, the status brushes and the sort properties dereference
        /// it with the null-forgiving operator.
        /// </summary>
        public AiGatewayCardEntryKind EntryKind { get; set; }
        /// <summary>Set when <see cref="EntryKind"/> is <see cref="AiGatewayCardEntryKind.SubscriptionAccount"/>.</summary>
        public SubscriptionAccount? Account { get; set; }
        /// <summary>Service-provided grid row when this entry is a channel.</summary>
        public AiChannelViewModel? ChannelRow { get; set; }

        public bool IsChannelEntry => EntryKind == AiGatewayCardEntryKind.Channel;
        public bool IsAccountEntry => EntryKind == AiGatewayCardEntryKind.SubscriptionAccount;
        public bool IsEmptySubscriptionEntry => EntryKind == AiGatewayCardEntryKind.EmptySubscription;

        /// <summary>
        /// Empty rather than null when no account is attached, so CardEntryKey can test it with a
        /// plain empty check.
        /// </summary>
        public string AccountId => Account?.Id ?? string.Empty;

        /// <summary>Stable grid key: "{channelId}::{accountId}" for accounts, channel id for API channels.</summary>
        public string CardEntryKey =>
            IsAccountEntry && !string.IsNullOrEmpty(AccountId)
                ? $"{Id}::{AccountId}"
                : Id;

        /// <summary>Channel id for API entries; owning channel id for account entries.</summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>Channel ids this card stands for (the focus highlight looks a channel up by them).</summary>
        public IReadOnlyList<string> MemberChannelIds => string.IsNullOrEmpty(Id) ? Array.Empty<string>() : new[] { Id };
        public string Name { get; set; } = string.Empty;
        public string ChannelType { get; set; } = string.Empty;

        /// <summary>Provider icon key (e.g. anthropic, openai).</summary>
        public string ProviderIconName { get; set; } = "anthropic";

        public bool Enabled { get; set; } = true;
        public string HealthStatus { get; set; } = "unknown";

        /// <summary>
        /// Passed with Enabled and HealthStatus to AiGatewayUiSafety, which derives the channel's
        /// colors, text and availability from the three together.
        /// </summary>
        public string? DerivedStatus { get; set; }

        public UsageStat? UsageStat { get; set; }
        public IReadOnlyList<double>? Sparkline { get; set; }

        public UsageStat? LifetimeUsageStat { get; set; }
        /// <summary>
        /// Passed to AiGatewayLedger.ResolveMode with LifetimeUsageStat, so the flag travels
        /// separately from the nullable stat.
        /// </summary>
        public bool LifetimeUsageKnown { get; set; }
        public List<string>? DetectedProtocols { get; set; }

        /// <summary>Display-ready view of <see cref="DetectedProtocols"/> — at most three upper-cased tokens.</summary>
        public IEnumerable<string> DetectedProtocolBadges =>
            (DetectedProtocols ?? new List<string>())
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Take(3)
            .Select(p => p.ToUpperInvariant());

        public string? QuotaType { get; set; }
        public long? QuotaLimit { get; set; }
        /// <summary>
        /// Raw count compared against QuotaLimit in UsageSummary; for the "usd" type both are
        /// scaled down by a million when formatted.
        /// </summary>
        public long QuotaUsed { get; set; }
        public string? QuotaPeriod { get; set; }

        /// <summary>Aggregated allowance for this card (account and channel cards).</summary>
        public AiAllowance? PrimaryAllowance { get; set; }

        /// <summary>
        /// Zero selects the "not in use" wording and brush in RouteUsageSummary and
        /// RouteUsageBrush.
        /// </summary>
        public int ConsumerCount { get; set; }

        /// <summary>
        /// For accounts, falls back from DisplayName to AccountEmail to Id; only a blank
        /// DisplayName is skipped, so an empty but non-null AccountEmail is shown as is.
        /// </summary>
        public string CardTitle =>
            IsAccountEntry
                ? (!string.IsNullOrWhiteSpace(Account!.DisplayName)
                    ? Account.DisplayName
                    : Account.AccountEmail ?? Account.Id)
                : Name;

        /// <summary>
        /// Blank parts are filtered out before joining, so missing pieces leave no stray
        /// separators. Empty-subscription cards take the channel-type branch.
        /// </summary>
        public string CardSubtitle =>
            IsAccountEntry
                ? string.Join(" · ", new[]
                    {
                        Account!.ProviderDisplayName,
                        Account.AccountEmail,
                        Account.PlanType,
                    }.Where(s => !string.IsNullOrWhiteSpace(s)))
                : LocalizedChannelType;

        public string CardStatusText =>
            IsAccountEntry ? Account!.StatusText :
            IsEmptySubscriptionEntry ? LanguageManager.GetTranslatedText("ai.gateway.subscription.empty.title") :
            LocalizedHealthStatus;

        /// <summary>
        /// Parses a fresh brush on each read. Empty-subscription cards use a fixed hex, and API
        /// channels take their hex from AiGatewayUiSafety.
        /// </summary>
        public IBrush CardStatusDotBrush =>
            Brush.Parse(
                IsAccountEntry ? AccountStatusDotColor(Account!) :
                IsEmptySubscriptionEntry ? "#9E9E9E" :
                AiGatewayUiSafety.ChannelHealthColorHex(DerivedStatus, Enabled, HealthStatus));

        public IBrush CardStatusTextBrush =>
            Brush.Parse(
                IsAccountEntry ? AccountStatusTextColor(Account!) :
                IsEmptySubscriptionEntry ? "#9A9590" :
                AiGatewayUiSafety.ChannelHealthTextColorHex(DerivedStatus, Enabled, HealthStatus));

        /// <summary>
        /// Enabled is checked before Status, so a disabled account takes the first hex whatever its
        /// status. Statuses not listed fall through to the same hex.
        /// </summary>
        private static string AccountStatusDotColor(SubscriptionAccount account)
        {
            if (!account.Enabled)
            {
                return "#9E9E9E";
            }

            return account.Status switch
            {
                SubscriptionAccount.StatusActive => "#34C759",
                SubscriptionAccount.StatusExpired or SubscriptionAccount.StatusNeedsRefresh => "#FF9500",
                SubscriptionAccount.StatusRateLimited => "#FF6B35",
                SubscriptionAccount.StatusDisabled => "#9E9E9E",
                _ => "#9E9E9E"
            };
        }

        /// <summary>
        /// Mirrors AccountStatusDotColor branch for branch, with the text hex set in place of the
        /// dot set.
        /// </summary>
        private static string AccountStatusTextColor(SubscriptionAccount account)
        {
            if (!account.Enabled)
            {
                return "#9A9590";
            }

            return account.Status switch
            {
                SubscriptionAccount.StatusActive => "#3DCB75",
                SubscriptionAccount.StatusExpired or SubscriptionAccount.StatusNeedsRefresh => "#FFB340",
                SubscriptionAccount.StatusRateLimited => "#FF8A5B",
                SubscriptionAccount.StatusDisabled => "#9A9590",
                _ => "#9A9590"
            };
        }

        public string LocalizedHealthStatus =>
            AiGatewayUiSafety.ChannelHealthText(DerivedStatus, Enabled, HealthStatus);

        /// <summary>
        /// The translation key is built by concatenation, so an empty ChannelType looks up
        /// "ai.gateway.type.".
        /// </summary>
        public string LocalizedChannelType =>
            LanguageManager.GetTranslatedText("ai.gateway.type." + ChannelType);

        public IBrush DotBrush => CardStatusDotBrush;

        /// <summary>
        /// Account cards dim on Account.Enabled, not on this item's own Enabled, which only channel
        /// cards use.
        /// </summary>
        public double ChipOpacity => (IsAccountEntry ? Account!.Enabled : Enabled) ? 1.0 : 0.55;

        public string CardActionAccessibilityName =>
            LanguageManager.GetTranslatedText("ai.gateway.card.actions") + ": " + CardTitle;

        public bool HasAllowance => PrimaryAllowance is not null;

        public bool HasAllowanceFact => AiGatewayLedger.HasAllowanceFact(PrimaryAllowance);

        public bool HasAllowanceProgress => PrimaryAllowance?.HasRemainingBar == true;

        public double AllowanceProgress => PrimaryAllowance?.RemainingBarValue ?? 0.0;

        /// <summary>
        /// Only the non-blank parts are joined, so an allowance with neither a remaining display
        /// nor a window name yields an empty string.
        /// </summary>
        public string AllowanceSummary =>
            PrimaryAllowance is null
                ? "ai.gateway.allowance.unknown"
                : string.Join(" · ",
                    new[]
                        {
                            PrimaryAllowance.SummaryRemainingDisplay,
                            PrimaryAllowance.WindowDisplayName
                        }
                        .Where(s => !string.IsNullOrWhiteSpace(s)));

        public bool IsAllowanceStale => PrimaryAllowance?.ShowsStaleBadge == true;

        public string AllowanceStaleText =>
            IsAllowanceStale ? PrimaryAllowance!.LocalizedFreshness : string.Empty;

        /// <summary>
        /// Requires HasAllowanceFact as well as a formatted date, so a date alone does not show the
        /// expiry line.
        /// </summary>
        public bool HasAllowanceExpiry =>
            HasAllowanceFact && !string.IsNullOrEmpty(PrimaryAllowance?.FormattedExpiresAt);

        public string AllowanceExpiryDisplay =>
            !HasAllowanceExpiry
                ? string.Empty
                : $"{PrimaryAllowance!.ExpiryLabel}: {PrimaryAllowance.FormattedExpiresAt}";

        /// <summary>
        /// The gray fallback covers both a missing allowance and one without a remaining bar.
        /// </summary>
        public IBrush AllowanceBarBrush =>
            PrimaryAllowance?.HasRemainingBar == true
                ? Brush.Parse(PrimaryAllowance.RemainingBarBrushHex)
                : Brush.Parse("#9E9E9E");

        /// <summary>
        /// The allowance colors apply only in Allowance mode and only when the allowance is not
        /// stale; every other case gets the muted hex.
        /// </summary>
        public IBrush LedgerPrimaryBrush =>
            LedgerMode == AiGatewayLedgerMode.Allowance && !IsAllowanceStale
                ? LedgerAllowanceBrush(PrimaryAllowance, PrimaryAllowance?.HasDisplayableRemaining == true)
                : Brush.Parse("#9A9590");

        private static IBrush LedgerAllowanceBrush(AiAllowance? allowance, bool hasDisplayableRemaining)
        {
            if (allowance is null || !hasDisplayableRemaining)
            {
                return Brush.Parse("#9A9590");
            }

            // Warns when the allowance reports a trusted low at 0.1 or when at most a quarter
            // remains. For example, a RemainingFraction of 0.2 takes the warning hex even if
            // IsTrustedLow returns false.
            if (allowance.IsTrustedLow(0.1) || allowance.RemainingFraction <= 0.25)
            {
                return Brush.Parse("#FFB340");
            }

            return Brush.Parse("#3DCB75");
        }

        /// <summary>
        /// Resolved again on each read, so the properties that call it several times, such as
        /// LedgerSecondaryText and ShowsEstimatedBadge, each repeat the resolution.
        /// </summary>
        public AiGatewayLedgerMode LedgerMode =>
            AiGatewayLedger.ResolveMode(
                PrimaryAllowance,
                UsageStat,
                LifetimeUsageKnown,
                LifetimeUsageStat);

        public string LedgerPrimaryText
        {
            get
            {
                // The placeholder card shows fixed help text whatever its ledger mode.
                if (IsEmptySubscriptionEntry)
                {
                    return LanguageManager.GetTranslatedText("ai.gateway.subscription.empty.detail");
                }

                // Amount mode dereferences UsageStat without a null check, so that mode must only
                // be chosen while UsageStat is set. API channels show cost here, and account cards
                // show the usage figures.
                return LedgerMode switch
                {
                    AiGatewayLedgerMode.Allowance => AllowanceSummary,
                    AiGatewayLedgerMode.Amount => IsApiEntry
                        ? AiGatewayLedger.FormatAmount(UsageStat!.TotalCost)
                        : AiGatewayLedger.FormatUsage(UsageStat!),
                    AiGatewayLedgerMode.NoSpend => AiGatewayLedger.NoSpendText(),
                    _ => AiGatewayLedger.UnknownText()
                };
            }
        }

        public string LedgerSecondaryText
        {
            get
            {
                var mode = LedgerMode;
                if (mode is AiGatewayLedgerMode.NoSpend or AiGatewayLedgerMode.Unknown)
                {
                    return string.Empty;
                }

                // Account cards already show usage as the primary text in Amount mode, so the
                // secondary line is left empty there.
                if (LedgerMode == AiGatewayLedgerMode.Amount && !IsApiEntry)
                {
                    return string.Empty;
                }

                // In Allowance mode, and for API channels in Amount mode, this second line carries
                // the usage figures when a stat is present.
                return UsageStat is null ? string.Empty : AiGatewayLedger.FormatUsage(UsageStat);
            }
        }

        public bool ShowsLedgerSecondary => !string.IsNullOrEmpty(LedgerSecondaryText);

        /// <summary>
        /// True for any kind that is neither an account nor a placeholder, which includes every
        /// Channel entry.
        /// </summary>
        private bool IsApiEntry => !IsAccountEntry && !IsEmptySubscriptionEntry;

        /// <summary>
        /// The estimated badge appears only beside an API cost amount, never beside account usage
        /// or an allowance.
        /// </summary>
        public bool ShowsEstimatedBadge =>
            LedgerMode == AiGatewayLedgerMode.Amount
            && IsApiEntry
            && AiGatewayLedger.ShowsEstimatedBadge(UsageStat);

        public string EstimatedBadgeText =>
            ShowsEstimatedBadge ? AiGatewayLedger.EstimatedText() : string.Empty;

        /// <summary>
        /// Accounts delegate the active test to AiGatewayCardSorting, while channels count as
        /// active whenever Enabled is true.
        /// </summary>
        public bool IsActiveEntry =>
            IsAccountEntry
                ? AiGatewayCardSorting.AccountIsActive(Account!)
                : Enabled;

        /// <summary>Primary sort bucket.</summary>
        public int SortRank => AiGatewayCardSorting.Rank(IsActiveEntry, HasAllowanceFact);

        /// <summary>
        /// An account counts as available when it is enabled and either active or expired. A
        /// channel needs Enabled and a derived status equal to "available" under an ordinal,
        /// case-sensitive comparison.
        /// </summary>
        public bool IsAvailableEntry =>
            IsAccountEntry
                ? Account!.Enabled && Account.Status is SubscriptionAccount.StatusActive or SubscriptionAccount.StatusExpired
                : !IsEmptySubscriptionEntry
                    && Enabled
                    && string.Equals(
                        AiGatewayUiSafety.ChannelDerivedStatus(DerivedStatus, Enabled, HealthStatus),
                        "available",
                        StringComparison.Ordinal);

        /// <summary>Defaults to 1.0 when the remaining fraction is unknown.</summary>
        public double SortRemainingFraction => PrimaryAllowance?.RemainingFraction ?? 1.0;

        /// <summary>
        /// Uses cost when it is positive and the request count otherwise; for example, a cost of 0
        /// with 42 requests gives 42. The two units share one scale.
        /// </summary>
        public double SortSpend =>
            UsageStat is null
                ? 0
                : (UsageStat.TotalCost > 0 ? UsageStat.TotalCost : UsageStat.RequestCount);

        public string RouteUsageSummary
        {
            get
            {
                // The key is chosen by whether ConsumerCount is zero, and the count is then passed
                // as format argument {0} to either string.
                return string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    LanguageManager.GetTranslatedText(ConsumerCount == 0 ? "ai.gateway.card.notInUseLong" : "ai.gateway.card.inUseLong"),
                    ConsumerCount);
            }
        }

        public IBrush RouteUsageBrush =>
            Brush.Parse(ConsumerCount > 0 ? "#34C759" : "#9E9E9E");

        /// <summary>
        /// Returns resource key names, not icons, selecting pause for enabled cards and resume for
        /// disabled ones.
        /// </summary>
        public string ToggleIcon => Enabled ? "IconPauseRegular" : "IconResumeRegular";

        public IBrush TogglePressedBackground =>
            ResourceBrush(Enabled ? "VelraNo.AI.CardToggleActive" : "VelraNo.AI.CardToggleInactive");

        private static IBrush ResourceBrush(string key)
        {
            // Looks the key up under the application's current theme variant, so the brush follows
            // light or dark theme. A missing application, a missing key or a non-brush resource
            // all return Transparent.
            if (Avalonia.Application.Current?.TryGetResource(key, Avalonia.Application.Current.ActualThemeVariant, out var resource) == true
                && resource is IBrush brush)
            {
                return brush;
            }

            return Brushes.Transparent;
        }

        public bool HasUsageSummary => !string.IsNullOrWhiteSpace(UsageSummary);

        public string UsageSummary
        {
            get
            {
                // Quota figures take priority; the usage stat is used only when no quota with a
                // limit and a concrete type is set.
                if (HasQuotaProgress)
                {
                    // A "usd" type has no case of its own and takes the generic usage label,
                    // though FormatQuotaValue still formats its numbers as dollars.
                    var typeLabel = QuotaType switch
                    {
                        "tokens" => LanguageManager.GetTranslatedText("ai.gateway.quota.tokens"),
                        "requests" => LanguageManager.GetTranslatedText("ai.gateway.quota.requests"),
                        "credits" => LanguageManager.GetTranslatedText("ai.gateway.quota.credits"),
                        "cost" => LanguageManager.GetTranslatedText("ai.gateway.quota.cost"),
                        _ => LanguageManager.GetTranslatedText("ai.gateway.quota.usage")
                    };
                    var used = FormatQuotaValue(QuotaUsed, QuotaType);
                    var limit = FormatQuotaValue(QuotaLimit!.Value, QuotaType);
                    return $"{typeLabel}: {used} / {limit}";
                }

                if (UsageStat is null)
                {
                    return string.Empty;
                }

                var requestLabel = LanguageManager.GetTranslatedText("ai.gateway.stat.requests");
                var tokenLabel = LanguageManager.GetTranslatedText("ai.gateway.stat.tokens");
                var costLabel = LanguageManager.GetTranslatedText("ai.gateway.stat.cost");
                // For example, 12 requests, 3400 tokens and a cost of 0.567 give "12 <requests> ·
                // 3400 <tokens> · <cost> $0.57", with each bracket filled from the translations.
                // The culture decides the decimal mark.
                return string.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    "{0} {1} · {2} {3} · {4} ${5:0.00}",
                    UsageStat.RequestCount,
                    requestLabel,
                    UsageStat.TotalTokens,
                    tokenLabel,
                    costLabel,
                    UsageStat.TotalCost);
            }
        }

        /// <summary>
        /// "unlimited" and "unknown" carry no meaningful limit, so they are excluded even when
        /// QuotaLimit is set.
        /// </summary>
        private bool HasQuotaProgress =>
            QuotaLimit.HasValue && QuotaType is not null
            && QuotaType != "unlimited"
            && QuotaType != "unknown";

        private static string FormatQuotaValue(long value, string? quotaType)
        {
            // Any type other than "usd", including "cost", is shown as a whole number with group
            // separators; for example, 1234567 gives "1,234,567" under an English culture.
            if (quotaType != "usd")
            {
                return value.ToString("N0", System.Globalization.CultureInfo.CurrentCulture);
            }

            // USD values are held in millionths: 2500000 gives "$2.50". The invariant culture
            // keeps the decimal point regardless of locale.
            return string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "${0:0.00}",
                value / 1_000_000.0);
        }
    }
}

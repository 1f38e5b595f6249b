/*
 * Holds the rules behind each gateway card: which allowance is primary, which display mode
 * applies, how values are formatted and how cards rank. AiGatewayLedgerUsageCache loads usage for
 * a range through a caller-supplied fetch. It runs one query grouped by channel and one grouped by
 * account, and stores the result under that range. If a query fails, the failure is logged and
 * shown through the availability flags instead of being thrown. This lets a card tell missing data
 * apart from zero spend.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public static class AiGatewayLedger
    {
        public const string EmDash = "—";
        public static readonly string[] ChannelResourceTypes = [AiGatewayText.AiResourceTypeManagedKey, AiGatewayText.AiResourceTypeKeyBalance];
        /// <summary>
        /// Builder passes these lists as the resource types that count when it picks the primary
        /// allowance for channel cards and for account cards.
        /// </summary>
        public static readonly string[] AccountResourceTypes = [AiGatewayText.AiResourceTypeAccount];

        public static bool HasAllowanceFact(AiAllowance? allowance) => allowance is { HasAnyValue: true };
        /// <summary>
        /// A stat counts as spend only with at least one request or a positive cost; an all-zero
        /// stat does not.
        /// </summary>
        public static bool HasSpend(UsageStat? stat) => stat is not null && (stat.RequestCount > 0 || stat.TotalCost > 0);

        /// <summary>
        /// The checks run in order, and an allowance fact outranks any spend. A range stat with
        /// nothing in it gives NoSpend, as does a missing range stat when lifetime spend is known.
        /// For example, no allowance plus a range stat with 0 requests and 0 cost gives NoSpend.
        /// </summary>
        public static AiGatewayLedgerMode ResolveMode(AiAllowance? allowance, UsageStat? rangeStat, bool lifetimeKnown, UsageStat? lifetimeStat)
        {
            if (HasAllowanceFact(allowance)) return AiGatewayLedgerMode.Allowance;
            if (HasSpend(rangeStat)) return AiGatewayLedgerMode.Amount;
            if (rangeStat is not null) return AiGatewayLedgerMode.NoSpend;
            if (lifetimeKnown && HasSpend(lifetimeStat)) return AiGatewayLedgerMode.NoSpend;
            return AiGatewayLedgerMode.Unknown;
        }

        /// <summary>
        /// A null stat or a null EstimatedCostRequests makes the comparison false, so no badge is
        /// shown.
        /// </summary>
        public static bool ShowsEstimatedBadge(UsageStat? stat) => stat?.EstimatedCostRequests.GetValueOrDefault() > 0;
        public static string FormatAmount(double cost) => string.Format(CultureInfo.InvariantCulture, AiGatewayText.MonetaryAmountFormat, cost);
        /// <summary>
        /// The format receives the request count first and the total tokens second, in the current
        /// culture; amounts above use the invariant culture.
        /// </summary>
        public static string FormatUsage(UsageStat stat) => string.Format(CultureInfo.CurrentCulture, Helpers.LanguageManager.GetTranslatedText(AiGatewayText.UsageSummaryFormat), stat.RequestCount, stat.TotalTokens);
        public static string NoSpendText() => Helpers.LanguageManager.GetTranslatedText(AiGatewayText.NoSpend);
        public static string EstimatedText() => Helpers.LanguageManager.GetTranslatedText(AiGatewayText.Estimated);
        public static string UnknownText() => Helpers.LanguageManager.GetTranslatedText(AiGatewayText.Unknown);

        /// <summary>
        /// Returns null for a null list or empty id. Otherwise it keeps exact ordinal matches on id
        /// and type, then picks the lowest WindowIndex, with ties going to the earlier position.
        /// For example, window 2 at position 0 loses to window 1 at position 3.
        /// </summary>
        public static AiAllowance? SelectPrimaryAllowance(IReadOnlyList<AiAllowance>? allowances, string resourceId, params string[] resourceTypes)
        {
            if (allowances is null || string.IsNullOrEmpty(resourceId)) return null;
            return allowances.Select((Value, Index) => (Value, Index))
                .Where(item => string.Equals(item.Value.ResourceId, resourceId, StringComparison.Ordinal)
                    && resourceTypes.Contains(item.Value.ResourceType, StringComparer.Ordinal))
                .OrderBy(item => item.Value.WindowIndex)
                .ThenBy(item => item.Index)
                .Select(item => item.Value)
                .FirstOrDefault();
        }
    }

    public sealed class AiGatewayLedgerUsage
    {
        public IReadOnlyDictionary<string, UsageStat> ByChannel { get; init; } = new Dictionary<string, UsageStat>(StringComparer.Ordinal);
        public IReadOnlyDictionary<string, UsageStat> ByAccount { get; init; } = new Dictionary<string, UsageStat>(StringComparer.Ordinal);
        public bool ChannelBucketsAvailable { get; init; }
        public bool AccountBucketsAvailable { get; init; }
        /// <summary>
        /// A shared instance with both availability flags false and empty dictionaries.
        /// </summary>
        public static AiGatewayLedgerUsage Empty { get; } = new();
    }

    public sealed class AiGatewayLedgerUsageCache
    {
        /// <summary>
        /// One entry per range, which stays until Clear is called.
        /// </summary>
        readonly Dictionary<AiGatewayLedgerRange, AiGatewayLedgerUsage> _usageByRange = [];

        public bool TryGet(AiGatewayLedgerRange range, out AiGatewayLedgerUsage? usage) => _usageByRange.TryGetValue(range, out usage);
        public AiGatewayLedgerUsage? Get(AiGatewayLedgerRange range) => _usageByRange.TryGetValue(range, out var usage) ? usage : null;
        /// <summary>
        /// Null until the Total range has been loaded successfully.
        /// </summary>
        public AiGatewayLedgerUsage? Lifetime => Get(AiGatewayLedgerRange.Total);
        public void Clear() => _usageByRange.Clear();

        public async Task<AiGatewayLedgerUsage> LoadAsync(AiGatewayLedgerRange range, Func<AiUsageQuery, Task<List<UsageStat>>> fetch, DateTimeOffset localNow)
        {
            // A cached entry is returned regardless of localNow, so its start time stays as first
            // computed until Clear.
            if (_usageByRange.TryGetValue(range, out var cached)) return cached;
            var start = AiGatewayLedgerRanges.StartRfc3339(range, localNow);
            var byChannel = new Dictionary<string, UsageStat>(StringComparer.Ordinal);
            var channelOk = false;
            // channelOk turns true only after every stat is processed. If the fetch throws, the
            // flag stays false, the dictionary may be partly filled, and only the exception type
            // name is logged.
            try { foreach (var stat in await fetch(new() { GroupBy = AiGatewayText.AiUsageGroupChannel, Start = start })) CacheIfPresent(stat, byChannel); channelOk = true; }
            catch (Exception ex) { Utils.DebugLog.Log(AiGatewayText.AiUsageLoadFailedPrefix + ex.GetType().Name, AiGatewayText.AiUsageComponent, AiGatewayText.AiUsageSeverityWarning); }
            var byAccount = new Dictionary<string, UsageStat>(StringComparer.Ordinal);
            var accountOk = false;
            try { foreach (var stat in await fetch(new() { GroupBy = AiGatewayText.AiResourceTypeAccount, Start = start })) CacheIfPresent(stat, byAccount); accountOk = true; }
            catch (Exception ex) { Utils.DebugLog.Log(AiGatewayText.AiUsageLoadFailedPrefix + ex.GetType().Name, AiGatewayText.AiUsageComponent, AiGatewayText.AiUsageSeverityWarning); }
            var usage = new AiGatewayLedgerUsage { ByChannel = byChannel, ByAccount = byAccount, ChannelBucketsAvailable = channelOk, AccountBucketsAvailable = accountOk };
            // A result is cached when at least one query succeeded; if both fail, the result is
            // returned uncached so the next load queries again.
            if (channelOk || accountOk) _usageByRange[range] = usage;
            return usage;
        }

        /// <summary>
        /// The first stat seen for a group is kept and later duplicates are ignored; stats with a
        /// blank group are skipped.
        /// </summary>
        static void CacheIfPresent(UsageStat stat, IDictionary<string, UsageStat> target)
        { if (!string.IsNullOrWhiteSpace(stat.Group) && !target.ContainsKey(stat.Group)) target[stat.Group] = stat; }
    }

    public static class AiGatewayCardSorting
    {
        public const int RankAllowance = 0;
        public const int RankSpend = 1;
        public const int RankInactive = 2;

        /// <summary>
        /// Active cards with an allowance rank 0, active cards without one rank 1, and inactive
        /// cards rank 2, which matches the constants above.
        /// </summary>
        public static int Rank(bool active, bool hasAllowanceFact) => active ? (hasAllowanceFact ? 0 : 1) : 2;
        /// <summary>
        /// An account is active only if it is enabled and its status is neither the expired nor the
        /// disabled text, compared ordinally and so case-sensitively.
        /// </summary>
        public static bool AccountIsActive(SubscriptionAccount account) => account.Enabled && !string.Equals(account.Status, AiGatewayText.AiAccountStatusExpired, StringComparison.Ordinal) && !string.Equals(account.Status, AiGatewayText.Disabled, StringComparison.Ordinal);
    }
}

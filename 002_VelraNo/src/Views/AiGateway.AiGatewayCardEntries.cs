/*
 * Turns AI channels and subscription accounts into the ordered list of card items that the gateway
 * view shows. Expand keeps the caller's channel order. It replaces each channel that has accounts
 * with one entry per account, and marks each channel without accounts as an inactive projection or
 * a regular channel. Build calls Expand, looks up each entry's channel by id and fills an item
 * from the channel. It adds allowance, usage and sparkline data, keyed by account id for account
 * cards and by channel id for regular cards, then orders the list with Sort. Build sets no
 * allowance, usage or sparkline for inactive projection cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems
{
    /// <summary>
    /// The unfilled form of one card; Build sets Account only when Kind is SubscriptionAccount and
    /// dereferences it then.
    /// </summary>
    public sealed class AiGatewayCardEntryDescriptor
    {
        public AiGatewayCardEntryKind Kind { get; init; }

        public string ChannelId { get; init; } = string.Empty;

        public SubscriptionAccount? Account { get; init; }
    }

    public static class AiGatewayCardEntryExpander
    {
        /// <summary>
        /// Collects the distinct non-blank ProviderChannelId values with ordinal comparison; a null
        /// sequence gives an empty set.
        /// </summary>
        public static HashSet<string> ProjectionChannelIds(
            IEnumerable<SubscriptionAccount>? accounts)
        {
            var ids = new HashSet<string>(StringComparer.Ordinal);
            foreach (var account in accounts ?? Enumerable.Empty<SubscriptionAccount>())
            {
                if (!string.IsNullOrWhiteSpace(account.ProviderChannelId)) ids.Add(account.ProviderChannelId);
            }
            return ids;
        }

        public static IReadOnlyList<AiGatewayCardEntryDescriptor> Expand(
            IEnumerable<string> channelIds,
            IReadOnlyList<SubscriptionAccount> accounts,
            IReadOnlyCollection<string>? knownProjectionChannelIds = null)
        {
            // Groups accounts by ProviderChannelId; accounts with a blank id are dropped here and
            // never produce a card.
            var accountsByChannel = new Dictionary<string, List<SubscriptionAccount>>(StringComparer.Ordinal);
            foreach (var account in accounts ?? Array.Empty<SubscriptionAccount>())
            {
                if (string.IsNullOrWhiteSpace(account.ProviderChannelId)) continue;
                if (!accountsByChannel.TryGetValue(account.ProviderChannelId, out var group))
                {
                    accountsByChannel[account.ProviderChannelId] = group = [];
                }
                group.Add(account);
            }

            // A channel counts as a projection if it has accounts now or is listed in
            // knownProjectionChannelIds, so a channel whose accounts are gone becomes an inactive
            // projection rather than a regular channel.
            var projectionIds = new HashSet<string>(accountsByChannel.Keys, StringComparer.Ordinal);
            foreach (var known in knownProjectionChannelIds ?? Array.Empty<string>())
            {
                if (!string.IsNullOrWhiteSpace(known)) projectionIds.Add(known);
            }

            var entries = new List<AiGatewayCardEntryDescriptor>();
            // Entries follow the order of channelIds, and a repeated id yields repeated entries.
            foreach (var channelId in channelIds)
            {
                if (accountsByChannel.TryGetValue(channelId, out var derived) && derived.Count > 0)
                {
                    // Accounts sort by Priority ascending, then by case-insensitive display name:
                    // priorities 1 "beta", 1 "Alpha", 0 "zeta" give zeta, Alpha, beta.
                    foreach (var account in derived.OrderBy(b => b.Priority).ThenBy(b => b.DisplayName, StringComparer.CurrentCultureIgnoreCase))
                        entries.Add(new AiGatewayCardEntryDescriptor { Kind = AiGatewayCardEntryKind.SubscriptionAccount, ChannelId = channelId, Account = account });
                }
                else
                {
                    entries.Add(new AiGatewayCardEntryDescriptor { Kind = projectionIds.Contains(channelId) ? AiGatewayCardEntryKind.InactiveProjectionChannel : AiGatewayCardEntryKind.RegularChannel, ChannelId = channelId });
                }
            }
            return entries;
        }
    }

    public static class AiGatewayCardEntryAssembler
    {
        public static List<AiGatewayChannelItem> Build(
            IReadOnlyList<AiChannel> channels,
            IReadOnlyList<SubscriptionAccount> accounts,
            IReadOnlyCollection<string>? knownProjectionChannelIds,
            IReadOnlyList<AiAllowance> allowances,
            AiGatewayLedgerUsage usage,
            AiGatewayLedgerUsage lifetimeUsage,
            Func<string, int>? consumerCount = null,
            IReadOnlyDictionary<string, IReadOnlyList<double>>? sparklines = null)
        {
            var byId = new Dictionary<string, AiChannel>(StringComparer.Ordinal);
            // If two channels share an Id, the later one wins the lookup, but both ids still reach
            // Expand, so both resulting items use the later channel.
            foreach (var channel in channels) byId[channel.Id] = channel;

            var descriptors = AiGatewayCardEntryExpander.Expand(
                channels.Select(d => d.Id), accounts, knownProjectionChannelIds);
            var items = new List<AiGatewayChannelItem>(descriptors.Count);
            foreach (var entry in descriptors)
            {
                if (!byId.TryGetValue(entry.ChannelId, out var channel)) continue;

                // Account cards take their icon from the account and read the account bucket flag
                // for LifetimeUsageKnown; other cards resolve the icon from channel type, name and
                // base URL and read the channel flag.
                var isAccount = entry.Kind == AiGatewayCardEntryKind.SubscriptionAccount;
                var item = new AiGatewayChannelItem
                {
                    EntryKind = entry.Kind, Account = entry.Account,
                    Id = channel.Id, Name = channel.Name, ChannelType = channel.ChannelType,
                    ProviderIconName = isAccount ? entry.Account!.ProviderIconName : AiGatewayProvider.ResolveIconName(channel.ChannelType, channel.Name, channel.BaseUrl),
                    Enabled = channel.Enabled, HealthStatus = channel.HealthStatus ?? AiGatewayText.Unknown,
                    DerivedStatus = channel.DerivedStatus, QuotaType = channel.QuotaType,
                    QuotaLimit = channel.QuotaLimit, QuotaUsed = channel.QuotaUsed, QuotaPeriod = channel.QuotaPeriod,
                    DetectedProtocols = channel.DetectedProtocols, ConsumerCount = consumerCount?.Invoke(channel.Id) ?? 0,
                    LifetimeUsageKnown = lifetimeUsage is not null && (isAccount ? lifetimeUsage.AccountBucketsAvailable : lifetimeUsage.ChannelBucketsAvailable)
                };
                // Account cards use only the account resource type and account-keyed usage, and
                // always get a null sparkline.
                if (isAccount)
                {
                    var accountId = entry.Account!.Id;
                    item.PrimaryAllowance = AiGatewayLedger.SelectPrimaryAllowance(allowances, accountId, AiGatewayLedger.AccountResourceTypes);
                    item.UsageStat = Stat(usage?.ByAccount, accountId);
                    item.LifetimeUsageStat = Stat(lifetimeUsage?.ByAccount, accountId);
                    item.Sparkline = null;
                }
                else if (entry.Kind == AiGatewayCardEntryKind.RegularChannel)
                {
                    // Regular channel cards look up allowance, usage and sparkline by channel id,
                    // matching either channel resource type.
                    item.PrimaryAllowance = AiGatewayLedger.SelectPrimaryAllowance(allowances, channel.Id, AiGatewayLedger.ChannelResourceTypes);
                    item.UsageStat = Stat(usage?.ByChannel, channel.Id);
                    item.LifetimeUsageStat = Stat(lifetimeUsage?.ByChannel, channel.Id);
                    item.Sparkline = Spark(sparklines, channel.Id);
                }
                items.Add(item);
            }
            return Sort(items);
        }

        /// <summary>
        /// Orders cards by rank first. Within the allowance rank, the smallest remaining fraction
        /// comes first; within the spend rank, the highest spend comes first. Other ranks use 0 for
        /// these keys, so they fall through to a case-insensitive title order.
        /// </summary>
        public static List<AiGatewayChannelItem> Sort(IEnumerable<AiGatewayChannelItem> items) =>
            items.OrderBy(d => d.SortRank)
                .ThenBy(d => d.SortRank == AiGatewayCardSorting.RankAllowance ? d.SortRemainingFraction : 0)
                .ThenByDescending(d => d.SortRank == AiGatewayCardSorting.RankSpend ? d.SortSpend : 0)
                .ThenBy(d => d.CardTitle, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

        /// <summary>
        /// Each helper returns null when the dictionary is null or lacks the key, so absent data
        /// never throws.
        /// </summary>
        static UsageStat? Stat(IReadOnlyDictionary<string, UsageStat>? source, string key) => source is not null && source.TryGetValue(key, out var value) ? value : null;
        static IReadOnlyList<double>? Spark(IReadOnlyDictionary<string, IReadOnlyList<double>>? source, string key) => source is not null && source.TryGetValue(key, out var value) ? value : null;
    }
}

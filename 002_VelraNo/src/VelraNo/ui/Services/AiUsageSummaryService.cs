/*
 * Turns AI channels and allowance rows into display rows for coding-plan channels. Build keeps
 * only channels whose billing structure names one of the listed providers, or whose plan detection
 * kind is coding_plan. For each kept channel it attaches one preferred allowance for the single
 * bar, plus every window or term allowance for that channel, then sorts the rows by name with
 * ordinal comparison. The record's computed properties supply localized text, the icon name and
 * the health brush for binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNo.Models;

namespace VelraNo.Services
{
    public sealed record CodingPlanChannelRow(
        string ChannelId,
        string Name,
        string ChannelType,
        bool Enabled,
        string DerivedStatus,
        AiAllowance? Allowance,
        IReadOnlyList<AiAllowance>? Allowances = null,
        string? PlanLevel = null,
        long? PlanParallelLimit = null)
    {
        public string ProviderIconName =>
            AiGatewayProvider.ResolveIconName(ChannelType, Name, null);

        public string LocalizedChannelType =>
            string.IsNullOrEmpty(ChannelType) ? string.Empty : Helpers.LanguageManager.GetTranslatedText(AiGatewayProvider.ChannelTypePrefix + ChannelType);

        public bool HasChannelType => !string.IsNullOrEmpty(ChannelType);

        /// <summary>
        /// The derived status is passed as both the status and the fallback argument.
        /// </summary>
        public string LocalizedHealthStatus => Helpers.AiGatewayUiSafety.ChannelHealthText(DerivedStatus, Enabled, DerivedStatus);

        public Avalonia.Media.IBrush HealthTextBrush => Avalonia.Media.Brush.Parse(Helpers.AiGatewayUiSafety.ChannelHealthTextColorHex(DerivedStatus, Enabled, DerivedStatus));

        public bool HasPlanLevel => !string.IsNullOrWhiteSpace(PlanLevel);

        /// <summary>
        /// A null limit or one of zero or less hides the limit, e.g. 0 gives false and 4 gives
        /// true.
        /// </summary>
        public bool HasParallelLimit => PlanParallelLimit is > 0;

        /// <summary>
        /// The localized format string gets 0 when the limit is null.
        /// </summary>
        public string ParallelLimitText => string.Format(Helpers.LanguageManager.GetTranslatedText("ai_pool_plan_parallel_limit_value"), PlanParallelLimit ?? 0);
    }

    public static class AiGatewayCodingPlanCatalog
    {
        private const string BillingStructureCodingPlan = "coding_plan";
        private static readonly string[] CodingPlanProviderIds = new[] { "volcengine", "zhipu" };

        public static IReadOnlyList<CodingPlanChannelRow> Build(IEnumerable<AiChannel> channels, IEnumerable<AiAllowance> allowances)
        {
            // The allowances are copied to a list once, because each channel scans them twice.
            var rows = allowances.ToList();
            return channels
                .Where(IsCodingPlanChannel)
                .Select(channel => new CodingPlanChannelRow(
                    channel.Id,
                    channel.Name,
                    channel.ChannelType,
                    channel.Enabled,
                    channel.DerivedStatus ?? channel.HealthStatus,
                    SelectPreferredWindow(rows, channel.Id),
                    Windows(rows, channel.Id),
                    channel.PlanLevel,
                    channel.PlanParallelLimit))
                .OrderBy(row => row.Name, StringComparer.Ordinal)
                .ToList();
        }

        private static bool IsCodingPlanChannel(AiChannel channel)
        {
            // The billing structure is compared, ignoring case, against provider ids and not
            // against the coding_plan kind.
            if (CodingPlanProviderIds.Any(provider => string.Equals(channel.BillingStructure, provider, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            // A null PlanDetection makes the comparison false, so the channel is excluded.
            return string.Equals(channel.PlanDetection?.Kind, BillingStructureCodingPlan, StringComparison.OrdinalIgnoreCase);
        }

        // The channel list shows ONE bar; when the channel has both a refreshing-window row
        // and a term row, prefer the window one.
        private static AiAllowance? SelectPreferredWindow(IReadOnlyList<AiAllowance> rows, string channelId)
        {
            return Find(rows, channelId, "refreshing_window")
                ?? Find(rows, channelId, "term");
        }

        /// <summary>
        /// Every allowance row for the channel of either type is returned in input order, and the
        /// list may be empty.
        /// </summary>
        private static IReadOnlyList<AiAllowance> Windows(IReadOnlyList<AiAllowance> rows, string channelId)
        {
            return rows.Where(row => string.Equals(row.ResourceId, channelId, StringComparison.Ordinal)
                && row.ResourceType is "refreshing_window" or "term").ToList();
        }

        private static AiAllowance? Find(IReadOnlyList<AiAllowance> rows, string channelId, string resourceType)
        {
            // The first row in input order wins when several share the type and channel.
            return rows.FirstOrDefault(row => string.Equals(row.ResourceType, resourceType, StringComparison.Ordinal)
                && string.Equals(row.ResourceId, channelId, StringComparison.Ordinal));
        }
    }
}

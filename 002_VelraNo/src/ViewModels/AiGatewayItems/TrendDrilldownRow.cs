/*
 * Turns usage stats into display rows: Fold keeps the first five in the given order, each titled
 * by ResolveTitle and priced by FormatAmount, and sums any remaining stats into one extra row.
 */
using System.Collections.Generic;
using System.Linq;
using VelraNo.Helpers;
using VelraNo.Models;
namespace VelraNo.ViewModels.AiGatewayItems
{
    public sealed class TrendDrilldownRow
    {
        public string Title { get; init; } = string.Empty;
        public string AmountDisplay { get; init; } = string.Empty;

        /// <summary>
        /// A group equal to the fold key gets translated text; under the channel dimension, a
        /// non-blank mapped name replaces the group.
        /// </summary>
        private static string ResolveTitle(string group, string dimension, IReadOnlyDictionary<string, string>? channelNames)
        {
            if (group == daa.eqy.afp())
            {
                return LanguageManager.GetTranslatedText(daa.eqy.afP());
            }

            if (dimension == daa.eqy.aiu())
            {
                return channelNames != null
                       && channelNames.TryGetValue(group, out string? name)
                       && !string.IsNullOrWhiteSpace(name)
                    ? name
                    : group;
            }

            return group;
        }

        public static List<TrendDrilldownRow> Fold(IReadOnlyList<UsageStat> stats, string dimension, IReadOnlyDictionary<string, string>? channelNames = null)
        {
            var rows = new List<TrendDrilldownRow>();
            // Nothing is sorted here, so the caller's order decides which stats get their own row.
            foreach (var stat in stats.Take(5))
            {
                rows.Add(new TrendDrilldownRow
                {
                    Title = ResolveTitle(stat.Group, dimension, channelNames),
                    AmountDisplay = AiGatewayLedger.FormatAmount(stat.TotalCost)
                });
            }

            if (stats.Count <= 5)
            {
                return rows;
            }

            // Example: eight stats give five rows plus one row summing stats six to eight.
            var rest = stats.Skip(5)
                            .ToList();
            rows.Add(new TrendDrilldownRow
            {
                Title = ResolveTitle(daa.eqy.afp(), dimension, channelNames),
                AmountDisplay = AiGatewayLedger.FormatAmount(rest.Sum(stat => stat.TotalCost))
            });
            return rows;
        }
    }
}

/*
 * Maps the usage-history windows (today, week, month, total) to list positions, to start instants,
 * to label tokens and to sparkline range constants. The position in Ordered is the index used by
 * the selectors. Bad indexes and unknown values fall back to Month. LocalStart gives the local
 * start of a window, and StartRfc3339 formats that start in UTC. Total has no start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VelraNo.ViewModels.AiGatewayItems
{
    /// <summary>Human-readable history windows for AI Gateway key usage.</summary>
    public static class AiGatewayLedgerRanges
    {
        public const AiGatewayLedgerRange Default = AiGatewayLedgerRange.Month;
        public static int DefaultIndex => IndexOf(AiGatewayLedgerRange.Month);

        public static readonly IReadOnlyList<AiGatewayLedgerRange> Ordered =
        [
            AiGatewayLedgerRange.Today,
            AiGatewayLedgerRange.Week,
            AiGatewayLedgerRange.Month,
            AiGatewayLedgerRange.Total
        ];

        public static int IndexOf(AiGatewayLedgerRange range)
        {
            // An unknown value falls back to Month's index, which is 2. The recursion ends because
            // Month is in Ordered.
            for (var i = 0; i < Ordered.Count; i++) if (Ordered[i] == range) return i;
            return IndexOf(Default);
        }

        public static AiGatewayLedgerRange FromIndex(int index)
            => index < 0 || index >= Ordered.Count ? Default : Ordered[index];

        public static DateTimeOffset? LocalStart(AiGatewayLedgerRange range, DateTimeOffset localNow)
        {
            var day = localNow.Date;
            DateTime start;
            switch (range)
            {
                case AiGatewayLedgerRange.Today:
                    start = day;
                    break;
                case AiGatewayLedgerRange.Week:
                    // The week starts on Monday. For Sunday (0) the offset is (0+6)%7=6, so the
                    // start is six days back; for Wednesday (3) it is 2.
                    var mondayOffset = ((int)day.DayOfWeek + 6) % 7;
                    start = day.AddDays(-mondayOffset);
                    break;
                case AiGatewayLedgerRange.Month:
                    start = new DateTime(day.Year, day.Month, 1);
                    break;
                default:
                    return null;
            }
            // The local offset is taken at the start instant itself, so a daylight-saving change
            // between the start and now does not shift midnight.
            return new DateTimeOffset(start, TimeZoneInfo.Local.GetUtcOffset(start));
        }

        public static string? StartRfc3339(AiGatewayLedgerRange range, DateTimeOffset localNow)
        {
            var start = LocalStart(range, localNow);
            // Total gives null here, which means the history has no lower bound. Invariant culture
            // keeps the digits culture-independent.
            return start?.ToUniversalTime()
                .ToString(AiGatewayConstants.TimestampFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Any value other than the three named windows maps to the Total label, and
        /// SparklineRangeOf below follows the same rule.
        /// </summary>
        public static string LabelKey(AiGatewayLedgerRange range)
            => range switch
            {
                AiGatewayLedgerRange.Today => LanguageTokens.AiGatewayLedgerRangeToday,
                AiGatewayLedgerRange.Week => LanguageTokens.AiGatewayLedgerRangeWeek,
                AiGatewayLedgerRange.Month => LanguageTokens.AiGatewayLedgerRangeMonth,
                _ => LanguageTokens.AiGatewayLedgerRangeTotal
            };

        public static string SparklineRangeOf(AiGatewayLedgerRange range)
            => range switch
            {
                AiGatewayLedgerRange.Today => AiGatewayConstants.SparklineToday,
                AiGatewayLedgerRange.Week => AiGatewayConstants.SparklineWeek,
                AiGatewayLedgerRange.Month => AiGatewayConstants.SparklineMonth,
                _ => AiGatewayConstants.SparklineTotal
            };
    }
}

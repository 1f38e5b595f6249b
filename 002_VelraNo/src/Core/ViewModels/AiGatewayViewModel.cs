/*
 * Turns one group from a usage breakdown into filter values for the request list. The group value
 * goes into the field that matches the grouping, and every case also sets UseAllRetainedData. A
 * day group becomes a UTC time range that runs from that day's midnight to the next day's
 * midnight.
 */
using System;
using System.Globalization;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public sealed class AiRequestNavigation
    {
        public string TokenId { get; init; }
        public string ClientKind { get; init; }
        public string ChannelId { get; init; }
        public string Model { get; init; }
        public string RequestType { get; init; }
        public string Status { get; init; }
        public string ErrorCategory { get; init; }
        public bool? Fallback { get; init; }
        public string Start { get; init; }
        public string End { get; init; }
        public bool UseAllRetainedData { get; init; }

        /// <summary>
        /// Only the exact keys "token", "day" and "requestType" get their own case. Any other
        /// groupBy, null included, treats the group as a model name.
        /// </summary>
        public static AiRequestNavigation ForUsageDrilldown(string groupBy, string group)
        {
            return groupBy switch
            {
                "token" => new AiRequestNavigation { TokenId = group, UseAllRetainedData = true },
                "day" => new AiRequestNavigation { Start = group + "T00:00:00Z", End = NextDayIso(group), UseAllRetainedData = true },
                "requestType" => new AiRequestNavigation { RequestType = group, UseAllRetainedData = true },
                _ => new AiRequestNavigation { Model = group, UseAllRetainedData = true }
            };
        }

        /// <summary>
        /// If the key does not match yyyy-MM-dd exactly, this returns null and End stays unset,
        /// while Start is still built from the raw group. AddDays handles month and year rollover.
        /// </summary>
        private static string NextDayIso(string dateKey)
        {
            if (!DateTime.TryParseExact(dateKey, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var parsed))
                return null;
            return parsed.AddDays(1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "T00:00:00Z";
        }
    }
}

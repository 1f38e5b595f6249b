/*
 * Caches per-group cost series for channel sparklines, keyed by the sparkline range derived from a
 * ledger range. LoadAsync skips fetching when that range is already loaded; otherwise it calls the
 * supplied delegate and replaces both properties, clearing them on failure so the next call
 * retries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public sealed class AiGatewayChannelSparklineCache
{
    public IReadOnlyDictionary<string, IReadOnlyList<double>>? Series { get; private set; }
    public string? Range { get; private set; }

    public async Task LoadAsync(AiGatewayLedgerRange range,
        Func<string, int, string, string, Task<AiChannelTimeseries?>> fetch,
        int tzOffsetMinutes)
    {
        var want = AiGatewayLedgerRanges.SparklineRangeOf(range);

        // A null series never counts as loaded, so a fetch that returned nothing is retried next
        // time.
        if (Range == want && Series != null) return;

        try
        {
            AiChannelTimeseries? t = await fetch(want, tzOffsetMinutes, DebugLog.SkipHeaderName, null!);
            // Ordinal keys keep group names that differ only in case apart.
            Series = t?.CostSeriesByGroup().ToDictionary(b => b.Key, b => (IReadOnlyList<double>)b.Value, StringComparer.Ordinal);
            Range = want;
        }
        catch (Exception ex)
        {
            DebugLog.Log($"[AiGateway] channel sparkline range={want} fetch failed: {ex.GetType().Name}",
                DebugLog.SkipHeaderName, DebugLog.SkipHeaderName);
            Series = null;
            Range = null;
        }
    }
}

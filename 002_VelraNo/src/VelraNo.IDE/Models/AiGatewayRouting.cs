using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace VelraNo.Models;

/// <summary>
/// Plan record returned by <c>/ai/route_plans/*</c>.
/// </summary>
public sealed class AiGatewayRoutePlan
{
    [JsonPropertyName("id")] public string Id { get; set; } = String.Empty;
    [JsonPropertyName("name")] public string Name { get; set; } = String.Empty;
    /// <summary>Short blurb shown under the plan name (lane row / modal card).</summary>
    [JsonPropertyName("description")] public string Description { get; set; } = String.Empty;
    /// <summary>
    /// POST /apply mode: <c>overwrite</c> or <c>append</c>.
    /// </summary>
    [JsonPropertyName("mode")]
    public string Mode { get; set; } = AiMirrorState.ApplyModeOverwrite;
    [JsonPropertyName("channelIds")] public List<string> ChannelIds { get; set; } = new();
    /// <summary>
    /// When set (and <see cref="ChannelIds"/> has 2+ entries), the chosen leader (channel_ids[0])
    /// allowance threshold in USD. If its effective remaining balance strictly
    /// falls below this value, routing switches to channel_ids[1].
    /// </summary>
    [JsonPropertyName("lowAllowanceThreshold")]
    public double? LowAllowanceThreshold { get; set; }
    /// <summary>
    /// Client targets this plan was applied to (e.g. "codex", "claude-code").
    /// </summary>
    [JsonPropertyName("targetIds")] public List<string> TargetIds { get; set; } = new();
    [JsonPropertyName("createdAt")] public string? CreatedAt { get; set; }
    [JsonPropertyName("updatedAt")] public string? UpdatedAt { get; set; }
}

/// <summary>
/// Same writable fields as AiGatewayRoutePlan, without Id, CreatedAt and UpdatedAt.
/// </summary>
public sealed class SaveAiGatewayRoutePlanRequest
{
    [JsonPropertyName("name")] public string Name { get; set; } = String.Empty;
    [JsonPropertyName("description")] public string Description { get; set; } = String.Empty;
    [JsonPropertyName("mode")] public string Mode { get; set; } = AiMirrorState.ApplyModeOverwrite;
    [JsonPropertyName("channelIds")] public List<string> ChannelIds { get; set; } = new();
    [JsonPropertyName("lowAllowanceThreshold")]
    public double? LowAllowanceThreshold { get; set; }
    [JsonPropertyName("targetIds")]
    public List<string> TargetIds { get; set; } = new();
}

/// <summary>
/// Only the client targets are sent with this request.
/// </summary>
public sealed class ApplyAiGatewayRoutePlanRequest
{
    [JsonPropertyName("targetIds")] public List<string> TargetIds { get; set; } = new();
}

public sealed class AiChannelTimeseries
{
    [JsonPropertyName("channel_id")] public string? ChannelId { get; set; }
    [JsonPropertyName("range")] public string Range { get; set; } = String.Empty;
    [JsonPropertyName("bucket")] public string Bucket { get; set; } = String.Empty;
    /// <summary>
    /// Browser timezone offset (minutes, UTC+) the server used to anchor bucket
    /// boundaries. Clients may echo this back to align x-axis labels.
    /// </summary>
    [JsonPropertyName("tz_offset_minutes")] public int TzOffsetMinutes { get; set; }
    [JsonPropertyName("window_start")] public string WindowStart { get; set; } = String.Empty;
    [JsonPropertyName("window_end")] public string WindowEnd { get; set; } = String.Empty;
    [JsonPropertyName("series")] public List<AiTimeseriesSeries> Series { get; set; } = new();
    [JsonPropertyName("buckets")] public List<AiTimeseriesBucket> Buckets { get; set; } = new();

    /// <summary>
    /// Pivot per-bucket segments into one cost array per model. Only models that
    /// contribute positive cost anywhere make it into the result.
    /// </summary>
    public Dictionary<string, double[]> CostSeriesByGroup()
    {
        var buckets = Buckets;
        // Keys are ordinal, so model names that differ only in case become separate series.
        var dict = new Dictionary<string, double[]>(StringComparer.Ordinal);
        for (var i = 0; i < buckets.Count; i++)
        {
            foreach (var seg in buckets[i].Segments)
            {
                // Segments without a model name cannot be put in any series, so their cost is left
                // out.
                if (String.IsNullOrEmpty(seg.Model))
                    continue;
                if (!dict.TryGetValue(seg.Model, out var arr))
                {
                    // One slot per bucket so index i lines up with Buckets[i]; buckets where the
                    // model never appears stay 0.
                    arr = new double[buckets.Count];
                    dict[seg.Model] = arr;
                }
                // Add rather than assign, because a model may have several segments in one bucket
                // and their costs are summed.
                arr[i] += seg.Cost;
            }
        }
        // Keep only models with some bucket above zero: [0, 0.4, 0] stays, [0, 0, 0] is dropped.
        // No buckets yields an empty dictionary.
        return dict
            .Where(kv => kv.Value.Any(v => v > 0))
            .ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.Ordinal);
    }
}

public sealed class AiTimeseriesSeries
{
    public const string OtherModelKey = "__other__";
    [JsonPropertyName("model")] public string Model { get; set; } = String.Empty;
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("slot")] public int Slot { get; set; }
}

public sealed class AiTimeseriesBucket
{
    [JsonPropertyName("start")] public string Start { get; set; } = String.Empty;
    [JsonPropertyName("total_cost")] public double TotalCost { get; set; }
    [JsonPropertyName("total_tokens")] public long TotalTokens { get; set; }
    [JsonPropertyName("request_count")] public long RequestCount { get; set; }
    [JsonPropertyName("segments")] public List<AiTimeseriesSegment> Segments { get; set; } = new();
}

public sealed class AiTimeseriesSegment
{
    [JsonPropertyName("model")] public string Model { get; set; } = String.Empty;
    [JsonPropertyName("cost")] public double Cost { get; set; }
    [JsonPropertyName("tokens")] public long Tokens { get; set; }
    [JsonPropertyName("request_count")] public long RequestCount { get; set; }
}

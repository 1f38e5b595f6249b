/*
 * Wraps one grouped usage statistic for a row in the overview list. Its computed properties turn
 * counts, tokens, cost and latency into localized summary strings. Optional multimodal and
 * token-split figures are shown only when the statistic carries them. Its observable properties
 * hold the row's sparkline, its expand state and its expanded chart state. When the row collapses,
 * the hover bubble is hidden and its rows are reset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class UsageStatItem(UsageStat stat, string groupBy) : ObservableObject
{
    public UsageStat Stat { get; } = stat;

    public string GroupBy { get; } = groupBy;

    /// <summary>
    /// Only request_type groups are translated, through a key built from the group value; model and
    /// other groupings show the raw group text.
    /// </summary>
    public string LocalizedGroup => GroupBy is "request_type"
        ? LanguageManager.GetTranslatedText(
            AiGatewayUiSafety.RequestTypeKey(Stat.Group))
        : Stat.Group;

    /// <summary>
    /// Any grouping other than request_type or model falls back to the WebNetwork icon.
    /// </summary>
    public string GroupIconName => GroupBy switch
    {
        "request_type" => "Convex",
        "model" => "ModelSearch",
        _ => "WebNetwork"
    };

    /// <summary>
    /// The template itself goes through translation so a translation can change the wording and
    /// order. A missing average latency prints as 0ms, and "{1:0}" rounds, so 123.6 becomes 124ms.
    /// </summary>
    public string RequestsLatencySummary => string.Format(
        CultureInfo.CurrentCulture,
        LanguageManager.GetTranslatedText(
            "{0} 次 · {1:0}ms"),
        RequestCount,
        Stat.AvgLatencyMs ?? 0);

    public string TokensDisplay => string.Format(
        CultureInfo.CurrentCulture,
        "{0:N0} token",
        TotalTokens);

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator whatever the UI culture is, so 1.5
    /// becomes "$1.50".
    /// </summary>
    public string CostDisplay => string.Format(
        CultureInfo.InvariantCulture,
        "${0:0.00}",
        TotalCost);

    public long RequestCount => Stat.RequestCount;

    public long TotalTokens => Stat.TotalTokens;

    public double TotalCost => Stat.TotalCost;

    public long? InputTokens => Stat.InputTokens;

    public long? OutputTokens => Stat.OutputTokens;

    public long? ImageCount => Stat.ImageCount;

    public long? AudioInputUnits => Stat.AudioInputUnits;

    public long? AudioOutputUnits => Stat.AudioOutputUnits;

    /// <summary>
    /// A split needs both sides; if only one side is reported, no split is shown.
    /// </summary>
    public bool HasTokenSplit =>
        InputTokens.HasValue &&
        OutputTokens.HasValue;

    public string TokenSplitSummary
    {
        get
        {
            // Returns an empty string rather than a partial split, so the summary text stays blank
            // when HasTokenSplit is false.
            if (!HasTokenSplit)
            {
                return string.Empty;
            }

            var input = LanguageManager.GetTranslatedText("输入");
            var output = LanguageManager.GetTranslatedText("输出");
            return string.Format(
                CultureInfo.CurrentCulture,
                "{0} {1:N0} · {2} {3:N0}",
                input,
                InputTokens!.Value,
                output,
                OutputTokens!.Value);
        }
    }

    public string RequestSummary
    {
        get
        {
            var requests = LanguageManager.GetTranslatedText("请求");
            var avgLatency = LanguageManager.GetTranslatedText("平均延迟");
            // When no average latency is reported, a fixed placeholder literal is used in place of
            // a millisecond figure.
            var latency = Stat.AvgLatencyMs is { } value
                ? string.Format(
                    CultureInfo.CurrentCulture,
                    "{0:0}ms",
                    value)
                : "暂未提供";
            return string.Format(
                CultureInfo.CurrentCulture,
                "{0:N0} {1} · {2} {3}",
                RequestCount,
                requests,
                avgLatency,
                latency);
        }
    }

    public string TokenCostSummary
    {
        get
        {
            var tokens = LanguageManager.GetTranslatedText("tokens");
            var cost = LanguageManager.GetTranslatedText("费用");
            // The cost uses the same invariant two-decimal dollar format as CostDisplay, so the
            // two displays agree.
            var costValue = string.Format(
                CultureInfo.InvariantCulture,
                "${0:0.00}",
                TotalCost);
            return string.Format(
                CultureInfo.CurrentCulture,
                "{0:N0} {1} · {2} {3}",
                TotalTokens,
                tokens,
                cost,
                costValue);
        }
    }

    /// <summary>
    /// True if any one of the three multimodal counts is present.
    /// </summary>
    public bool HasMultimodal =>
        ImageCount.HasValue ||
        AudioInputUnits.HasValue ||
        AudioOutputUnits.HasValue;

    /// <summary>
    /// Returns a new collection on each call, with transparent separators and ticks, so every row's
    /// ExpandedXAxes default gets its own axis object.
    /// </summary>
    internal static System.Collections.ObjectModel.ObservableCollection<
        LiveChartsCore.SkiaSharpView.Axis> CreateClearAxes() =>
    [
        new LiveChartsCore.SkiaSharpView.Axis
        {
            SeparatorsPaint = new SolidColorPaint(SKColors.Transparent),
            TicksPaint = new SolidColorPaint(SKColors.Transparent),
            TextSize = 10
        }
    ];

    /// <summary>
    /// Timestamps for the hover bubble, empty by default; they are set alongside
    /// HoverBubbleHeights.
    /// </summary>
    internal IReadOnlyList<string> HoverBubbleTimestamps { get; set; } =
        Array.Empty<string>();

    internal IReadOnlyList<double> HoverBubbleHeights { get; set; } =
        Array.Empty<double>();

    public string MultimodalSummary
    {
        get
        {
            // Only the counts that are present are added, so with none of them the summary is an
            // empty string.
            var parts = new List<string>();
            if (ImageCount.HasValue)
            {
                parts.Add($"{LanguageManager.GetTranslatedText("图像")} {ImageCount.Value:N0}");
            }

            if (AudioInputUnits.HasValue)
            {
                parts.Add($"{LanguageManager.GetTranslatedText("音频输入")} {AudioInputUnits.Value:N0}");
            }

            if (AudioOutputUnits.HasValue)
            {
                parts.Add($"{LanguageManager.GetTranslatedText("音频输出")} {AudioOutputUnits.Value:N0}");
            }

            return string.Join(" · ", parts);
        }
    }

    [ObservableProperty]
    public partial IReadOnlyList<double>? Sparkline { get; set; }

    /// <summary>The row's recent values (its sparkline's points) that the row chart's hover indexes.</summary>
    public IReadOnlyList<double> RecentValues => Sparkline ?? Array.Empty<double>();

    [ObservableProperty]
    public partial bool ShowsSparkline { get; set; }

    [ObservableProperty]
    public partial bool IsExpandable { get; set; }

    [ObservableProperty]
    public partial bool IsExpanded { get; set; }

    [ObservableProperty]
    public partial System.Collections.ObjectModel.ObservableCollection<
        ISeries> ExpandedSeries { get; set; } = [];

    [ObservableProperty]
    public partial System.Collections.ObjectModel.ObservableCollection<
        LiveChartsCore.SkiaSharpView.Axis> ExpandedXAxes { get; set; } =
        CreateClearAxes();

    /// <summary>
    /// Unlike the X axis, the default Y axis keeps its default separator and tick paints.
    /// </summary>
    [ObservableProperty]
    public partial LiveChartsCore.SkiaSharpView.Axis[] ExpandedYAxes { get; set; } =
        [new LiveChartsCore.SkiaSharpView.Axis { TextSize = 10 }];

    [ObservableProperty]
    public partial bool ShowsNotProvided { get; set; }

    [ObservableProperty]
    public partial bool IsExpandedLoading { get; set; }

    [ObservableProperty]
    public partial string? ExpandedError { get; set; }

    [ObservableProperty]
    public partial bool ShowsEmptyRange { get; set; }

    /// <summary>
    /// Runs after IsExpanded changes. Expanding leaves the hover state untouched; collapsing clears
    /// it so a stale bubble cannot reappear on the next expand.
    /// </summary>
    partial void OnIsExpandedChanged(bool value)
    {
        if (value)
        {
            return;
        }

        IsHoverBubbleVisible = false;
        // Assigns a new empty collection instead of clearing the old one, which raises a change
        // notification for HoverBubbleRows.
        HoverBubbleRows = [];
    }

    [ObservableProperty]
    public partial bool IsHoverBubbleVisible { get; set; }

    [ObservableProperty]
    public partial System.Collections.ObjectModel.ObservableCollection<
        AiGatewayOverviewHoverRow> HoverBubbleRows { get; set; } = [];

    [ObservableProperty]
    public partial double HoverBubbleLeft { get; set; }

    [ObservableProperty]
    public partial double HoverBubbleTop { get; set; }
}

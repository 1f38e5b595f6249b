using Avalonia;
#nullable enable

using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Platform;
using System.Globalization;
using System.Runtime.CompilerServices;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Highlighting.Xshd;
using AvaloniaEdit.Indentation;
using AvaloniaEdit.Indentation.CSharp;
using AvaloniaEdit.Rendering;
using AvaloniaEdit.Search;
using AvaloniaEdit.Utils;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using VelraNo.ViewModels.ConfigItems.Actions;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// Read-only view model for one redacted AI Gateway logged request.
/// </summary>
public partial class AiRequestDiagnosticItemViewModel : ViewModelBase
{
    /// <summary>
    /// Parsed on every read, so StatusBrush returns a new brush each time, and a bad hex string
    /// throws only at read time. In StatusBrush, 0 means no status and is grey. 2xx is green and
    /// 500 or above is red. Everything else, including 1xx, 3xx, 4xx and negative values, falls
    /// through to amber.
    /// </summary>
    private static IBrush Brush(string hex) => Avalonia.Media.Brush.Parse(hex);

    /// <summary>
    /// Final HTTP status with a semantic color (green for 2xx, red for 5xx,
    /// amber for other – the rare 4xx client error).
    /// </summary>
    public IBrush StatusBrush => StatusCode switch
    {
        >= 200 and < 300 => Brush("#69B34C"),
        >= 500           => Brush("#E74C3C"),
        0                => Brush("#9E9E9E"),
        _                => Brush("#F0B429"),
    };

    /// <summary>Start time rendered in the user's local timezone.</summary>
    public string StartedAtDisplay => StartedAt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

    /// <summary>End-to-end latency rendered as `latency / ttft`.</summary>
    public string LatencyDisplay => $"总 {LatencyMs}ms / 首 Token {TtftMs}ms";

    /// <summary>Pre-formatted estimated cost, or `--` when pricing was unknown.</summary>
    public string CostDisplay => EstimatedCostUsd > 0.0
        ? "$" + EstimatedCostUsd.ToString("0.0000", CultureInfo.InvariantCulture)
        : "--";
}

using Avalonia;
using Avalonia.Media;
using VelraNo.Helpers;
using VelraNo.Views.AiGatewayItems;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>One row of the horizontal overview-chart legend.</summary>
public sealed class AiGatewayOverviewLegendItem
{
    /// <summary>
    /// Rendering surface for this series. The legend row itself tells the user which
    /// element style to look for in the plot.
    /// </summary>
    public TimeseriesChartGroup Group { get; init; }

    public int Slot { get; init; }
    public string Model { get; init; } = string.Empty;
    public bool IsOther { get; init; }
    public double Amount { get; init; }
    public long Tokens { get; init; }
    public long Requests { get; init; }
    public TimeseriesMetric Metric { get; init; }
    public IBrush ColorBrush { get; init; } = Brushes.Transparent;

    /// <summary>
    /// The "other" bucket shows a translated label and ignores Model.
    /// </summary>
    public string DisplayName => IsOther
        ? LanguageManager.GetTranslatedText("AiGatewayOverviewLegendOther")
        : Model;

    /// <summary>
    /// Only the Tokens metric formats Tokens. Every other metric formats Amount, so Requests never
    /// appears in this text.
    /// </summary>
    public string AmountDisplay => Metric == TimeseriesMetric.Tokens
        ? AiGatewayChannelTimeseriesViewModel.FormatTokens(Tokens)
        : AiGatewayLedger.FormatAmount(Amount);

    /// <summary>
    /// Line-series entries are drawn as a short, thin segment; other series get a small
    /// square swatch.
    /// </summary>
    public bool IsLineSwatch => Group == TimeseriesChartGroup.Lines;
    /// <summary>
    /// Line entries get a 12×2 bar and other entries get a 9×9 square, so both stay on the same row
    /// height.
    /// </summary>
    public double SwatchWidth => IsLineSwatch ? 12 : 9;
    public double SwatchHeight => IsLineSwatch ? 2 : 9;
    public CornerRadius SwatchCornerRadius => IsLineSwatch
        ? new CornerRadius(1)
        : new CornerRadius(2);
}

using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// A legend entry. Each entry carries its own swatch, so the legend paints
/// each model in a distinct colour.
/// </summary>
public sealed class TimeseriesLegendItem
{
    public string Model { get; init; } = string.Empty;
    /// <summary>
    /// When set, DisplayName shows the localized Other label and Model is not shown.
    /// </summary>
    public bool IsOther { get; init; }
    public double Amount { get; init; }
    public long Tokens { get; init; }
    public long Requests { get; init; }
    /// <summary>
    /// Transparent by default, so an entry built without a brush paints no visible swatch.
    /// </summary>
    public IBrush ColorBrush { get; init; } = Brushes.Transparent;

    /// <summary>The display name; the synthesized <c>Other</c> entry is localized.</summary>
    public string DisplayName
        => IsOther ? LanguageManager.GetTranslatedText("Other") : Model;

    /// <summary>
    /// The value rendered in the legend chip. It follows the metric the chart is plotting, so a
    /// Tokens chart does not label its swatches with a dollar figure.
    /// </summary>
    public TimeseriesMetric Metric { get; init; }

    /// <summary>
    /// A Tokens chart shows the token count, and every other metric falls back to the money amount.
    /// </summary>
    public string AmountDisplay
        => Metric == TimeseriesMetric.Tokens
            ? AiGatewayChannelTimeseriesViewModel.FormatTokens(Tokens)
            : AiGatewayLedger.FormatAmount(Amount);
}

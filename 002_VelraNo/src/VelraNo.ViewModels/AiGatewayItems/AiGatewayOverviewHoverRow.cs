using Avalonia.Media;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>One separate series block in the hover card.</summary>
public sealed class AiGatewayOverviewHoverRow
{
    /// <summary>
    /// Slot this row belongs to, or <c>null</c> when the row has no slot.
    /// </summary>
    public int? Slot { get; init; }
    public string Text { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to transparent, so a row whose brush is never set shows no visible dot.
    /// </summary>
    public IBrush DotBrush { get; init; } = Brushes.Transparent;
}

/*
 * Turns one stored channel health-check record into display text and brushes. Every display
 * property is recomputed on each read and raises no change notification.
 */
using System;
using Avalonia.Media;
using VelraNo.Helpers;

namespace VelraNo.ViewModels.AiGatewayItems;

public sealed class AiChannelHealthHistoryItemViewModel
{
    public string Status { get; init; } = string.Empty;
    public long? LatencyMs { get; init; }
    public string ProbeKind { get; init; } = string.Empty;
    public string CheckedAt { get; init; } = string.Empty;
    public string? Detail { get; init; }

    /// <summary>
    /// Text that does not parse as a DateTimeOffset is shown as-is; parsed values are converted to
    /// local time.
    /// </summary>
    public string CheckedAtDisplay =>
        DateTimeOffset.TryParse(CheckedAt, out var value)
            ? value.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss")
            : CheckedAt;

    public string LatencyDisplay => LatencyMs.HasValue
        ? $"{LatencyMs.Value} ms"
        : string.Empty;

    public IBrush StatusBrush => Brush.Parse(Status == "active" ? "#1D6F42" : "#9A3412");

    /// <summary>
    /// Detail gets the warning brush only on non-active rows that actually carry detail text.
    /// </summary>
    public IBrush DetailBrush => Brush.Parse(Status != "active" && !string.IsNullOrWhiteSpace(Detail)
        ? "#9A3412"
        : "#94A3B8");
}

namespace VelraNo.Views.AiGatewayItems;

using System;
using System.Collections.Generic;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

/// <summary>
/// Stacked column series that sets corner rounding, a gap inset between stacked segments and the
/// highlight opacity on each of its columns:
/// - When <see cref="Auto"/> is on, a segment rounds its top only when no sibling series stacks a
///   positive value above it, and gets the gap inset when a sibling stacks a positive value below it.
/// - When <see cref="Auto"/> is off, <see cref="IsTop"/> decides the top rounding and
///   <see cref="IsBottom"/> decides whether the gap inset is left out.
/// </summary>
public class TimeseriesStackedColumnSeries : StackedColumnSeries<double, TimeseriesColumnGeometry, LabelGeometry>
{
    private bool _isBottom;
    private int _slot = 0;
    private TimeseriesChartGroup? _highlightedGroup;
    private int? _highlightedSlot;
    private float _radius = 4f;
    private float _gapPx = 2f;
    private bool _auto = true;
    private bool _isTop = true;

    /// <summary>
    /// An index past the end of Values counts as not visible, and so does a zero or negative value.
    /// Only a strictly positive value stacks.
    /// </summary>
    private static bool IsVisible(TimeseriesStackedColumnSeries s, int timeseriesIndex) =>
        timeseriesIndex < s.Values.Count && Convert.ToDouble(s.Values.ElementAt(timeseriesIndex)) > 0d;

    public float Radius
    {
        get => _radius;
        set => _radius = value;
    }

    public float GapPx
    {
        get => _gapPx;
        set => _gapPx = value;
    }

    public bool Auto
    {
        get => _auto;
        set => _auto = value;
    }

    public bool IsTop
    {
        get => _isTop;
        set => _isTop = value;
    }

    public bool IsBottom
    {
        get => _isBottom;
        set => _isBottom = value;
    }

    public int Slot
    {
        get => _slot;
        set => _slot = value;
    }

    public TimeseriesChartGroup? HighlightedGroup
    {
        get => _highlightedGroup;
        set => _highlightedGroup = value;
    }

    public int? HighlightedSlot
    {
        get => _highlightedSlot;
        set => _highlightedSlot = value;
    }

    public override void Invalidate(Chart chart)
    {
        base.Invalidate(chart);

        // With Auto on, the sibling stacked series decide where this segment sits in its stack.
        List<TimeseriesStackedColumnSeries>? siblings = null;
        var mySibling = 0;
        if (Auto && chart is CartesianChartEngine cart2)
        {
            // The chart's series order is the stack order. Siblings before this one count as below
            // it, and those after it count as above.
            siblings = [.. cart2.Series.OfType<TimeseriesStackedColumnSeries>()];
            mySibling = siblings.IndexOf(this);
        }

        // Computed once per pass because every column of this series gets the same opacity.
        var opacity = (float)TimeseriesHighlight.OpacityFor(
            TimeseriesChartGroup.Bars, Slot, HighlightedGroup, HighlightedSlot, 0.3);

        var pointIndex = 0;
        // This runs after base.Invalidate, so the values set here are the ones left on the
        // geometries.
        foreach (var point in Fetch(chart))
        {
            // pointIndex still advances here so it stays aligned with the Values index used by
            // IsVisible.
            if (point.Context.Visual is not TimeseriesColumnGeometry geometry) { pointIndex++; continue; }
            geometry.Radius = Radius;
            // If the chart is not a CartesianChartEngine, siblings stays null and the manual
            // IsTop/IsBottom path is used even with Auto on.
            if (Auto && siblings is not null)
            {
                // Example: siblings A, B, C, this is B, and at this point A=0 and C=5. Then
                // stackedBelow is false and stackedAbove is true, so B gets neither top rounding
                // nor the gap inset.
                var stackedBelow = siblings.Take(mySibling).Any(s => IsVisible(s, pointIndex));
                var stackedAbove = siblings.Skip(mySibling + 1).Any(s => IsVisible(s, pointIndex));

                // Only the visible top segment of a stack is rounded; a segment that sits on a
                // visible one below it gets the gap inset.
                geometry.RoundTop = !stackedAbove;
                // Bottoms are never rounded on either path.
                geometry.RoundBottom = false;
                geometry.BottomInset = stackedBelow ? GapPx : 0f;
            }
            else
            {
                geometry.RoundTop = IsTop;
                geometry.RoundBottom = false;
                // IsBottom defaults to false, so in manual mode the gap inset applies unless
                // IsBottom is set.
                geometry.BottomInset = IsBottom ? 0f : GapPx;
            }
            geometry.Opacity = opacity;
            pointIndex++;
        }
    }
}

/// <summary>
/// Line series whose stroke and point paints fade with the highlight opacity. Only solid colour
/// paints that use <see cref="BaseColor"/> are restyled.
/// </summary>
public class TimeseriesLineSeries : LineSeries<double>
{
    private SKColor _baseColor;
    private int _slot;
    private TimeseriesChartGroup? _highlightedGroup;
    private int? _highlightedSlot;

    public SKColor BaseColor
    {
        get => _baseColor;
        set => _baseColor = value;
    }

    public int Slot
    {
        get => _slot;
        set => _slot = value;
    }

    public TimeseriesChartGroup? HighlightedGroup
    {
        get => _highlightedGroup;
        set => _highlightedGroup = value;
    }

    public int? HighlightedSlot
    {
        get => _highlightedSlot;
        set => _highlightedSlot = value;
    }

    public override void Invalidate(Chart chart)
    {
        base.Invalidate(chart);
        // One opacity is shared by the stroke and both point paints.
        var opacity = TimeseriesHighlight.OpacityFor(
            TimeseriesChartGroup.Lines, Slot, HighlightedGroup, HighlightedSlot, 0.3);
        StyleSolidColorPaint(Stroke, opacity);
        StyleSolidColorPaint(GeometryFill, opacity);
        StyleSolidColorPaint(GeometryStroke, opacity);
    }

    /// <summary>
    /// Alpha is left out of the match, so a paint already faded by an earlier pass still matches
    /// BaseColor and is restyled again.
    /// </summary>
    private void StyleSolidColorPaint(Paint? paint, double opacity)
    {
        if (paint is not SolidColorPaint solid) return;

        var base2 = solid.Color;
        if (!SameRgb(base2)) return;

        // The opacity is applied to the stored base colour, not to the paint's current colour.
        solid.Color = WithOpacity(BaseColor, opacity);
    }

    private bool SameRgb(SKColor color) =>
        color.Red == BaseColor.Red && color.Green == BaseColor.Green && color.Blue == BaseColor.Blue;

    /// <summary>
    /// Opacity is clamped to 0..1 before scaling. Math.Round rounds half to even, e.g. alpha 255 at
    /// 0.3 gives 76.5, which becomes 76.
    /// </summary>
    internal static SKColor WithOpacity(SKColor color, double opacity)
    {
        var clamped = Math.Clamp(opacity, 0d, 1d);
        return new SKColor(color.Red, color.Green, color.Blue, (byte)Math.Round(color.Alpha * clamped));
    }
}

/*
 * Support code for a time-series chart that combines stacked bars and lines. It scales the axis
 * with headroom, dims series outside a hover highlight, hit-tests a data-space y value against bar
 * segments and line values, builds tooltip rows, and resolves slot colours. Slot 0 is always the
 * grey "other" colour. Ramp colours take slots 1 and up. A hover target of group and slot feeds
 * the highlight opacity functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace VelraNo.Views.AiGatewayItems;

public readonly record struct TimeseriesHoverTarget(TimeseriesChartGroup Group, int Slot);

public static class TimeseriesChartScale
{
    public const double ChartHeight = 140d;
    public const double TopHeadroom = 12d;

    /// <summary>
    /// Stretches the axis so the peak sits TopHeadroom below the top: a peak of 64 with height 140
    /// gives 64*140/128 = 70. Math.Max keeps the divisor at least 1 when the height is 12 or less.
    /// </summary>
    public static double AxisMaxFor(double peak, double chartHeight = ChartHeight)
    {
        if (peak <= 0d || chartHeight <= 0d)
        {
            return 0d;
        }

        return peak * chartHeight / Math.Max(chartHeight - TopHeadroom, 1d);
    }
}

public static class TimeseriesHighlight
{
    public const double DimOpacity = 0.3;

    public static double SlotOpacity(int slot, int? highlighted, double dim = DimOpacity)
    {
        if (highlighted.HasValue && slot != highlighted.Value)
        {
            return dim;
        }

        return 1d;
    }

    public static double GroupOpacity(TimeseriesChartGroup group, TimeseriesChartGroup? highlighted, double dim = DimOpacity)
    {
        if (highlighted.HasValue && group != highlighted.Value)
        {
            return dim;
        }

        return 1d;
    }

    /// <summary>
    /// Dimming multiplies, so an item in another group and another slot gets 0.3*0.3 = 0.09.
    /// </summary>
    public static double OpacityFor(TimeseriesChartGroup group, int slot, TimeseriesChartGroup? highlightedGroup,
        int? highlightedSlot, double dim = DimOpacity)
        => GroupOpacity(group, highlightedGroup, dim) * SlotOpacity(slot, highlightedSlot, dim);
}

public static class TimeseriesHoverMath
{
    public static bool InRange<T>(IReadOnlyList<T> values, int index) => index >= 0 && index < values.Count;

    public static TimeseriesHoverTarget? NearestEntity(double dataY, IReadOnlyList<(int, double)> barSegments)
        => NearestEntity(dataY, barSegments, Array.Empty<(int, double)>());

    /// <summary>
    /// Bars stack upward from 0 in list order. Zero or negative segments are skipped and do not
    /// raise the stack. For segments (1,10),(2,5) and dataY 12, slot 1 spans 0..10 at distance 2
    /// and slot 2 spans 10..15 at distance 0, so bar slot 2 wins.
    /// </summary>
    public static TimeseriesHoverTarget? NearestEntity(double dataY, IReadOnlyList<(int, double)> barSegments,
        IReadOnlyList<(int, double)> lineValues)
    {
        TimeseriesHoverTarget? nearest = null;
        var bestDistance = double.MaxValue;
        var stackTop = 0d;

        foreach (var (slot, value) in barSegments)
        {
            var height = Math.Max(value, 0d);
            if (height <= 0d)
            {
                continue;
            }

            var bottom = stackTop;
            var top = stackTop + height;
            stackTop = top;
            var distance = dataY < bottom ? bottom - dataY : dataY > top ? dataY - top : 0d;
            // Strict < keeps the earlier bar on ties.
            if (nearest is null || distance < bestDistance)
            {
                nearest = new TimeseriesHoverTarget(TimeseriesChartGroup.Bars, slot);
                bestDistance = distance;
            }
        }

        foreach (var (slot, value) in lineValues)
        {
            // Lines are measured against their value clamped at 0, not against a stacked height.
            var distance = Math.Abs(dataY - Math.Max(value, 0d));
            // <= lets a line beat a bar at equal distance, and a later line beat an earlier one.
            if (nearest is null || distance <= bestDistance)
            {
                nearest = new TimeseriesHoverTarget(TimeseriesChartGroup.Lines, slot);
                bestDistance = distance;
            }
        }

        return nearest;
    }
}

public readonly partial record struct TimeseriesHoverRow(int? Slot, string Text)
{
    public static TimeseriesHoverRow Plain(string text) => new(null, text);
}

public static class TimeseriesHoverRows
{
    /// <summary>
    /// The label row always comes first. At most one more row is added, from the first entry whose
    /// slot equals hit. A null hit yields the label alone.
    /// </summary>
    public static List<TimeseriesHoverRow> FocusedColumn(string label, IReadOnlyList<(int, string)> entries, int? hit)
    {
        var rows = new List<TimeseriesHoverRow> { TimeseriesHoverRow.Plain(label) };
        if (hit is not { } focusedSlot)
        {
            return rows;
        }

        foreach (var (slot, text) in entries)
        {
            if (slot == focusedSlot)
            {
                rows.Add(new TimeseriesHoverRow(focusedSlot, text));
                break;
            }
        }

        return rows;
    }
}

public static class TimeseriesLinePalette
{
    public const string OtherHex = "#808080";

    public static string[] Current(bool isDark) => isDark ? Dark : Light;

    /// <summary>
    /// Prepending OtherHex puts grey at index 0 and ramp entry i at slot i+1.
    /// </summary>
    public static string[] SlotTable(string[] ramp) => new[] { OtherHex }.Concat(ramp).ToArray();

    public static string[] SlotTableFor(bool isDark) => SlotTable(Current(isDark));

    /// <summary>
    /// With 5 ramp colours the valid slots are 0 to 5; slot 6 or -1 falls back to colours[0], the
    /// grey.
    /// </summary>
    public static SKColor Resolve(int slot, bool isDark)
    {
        var colors = isDark ? DarkSlotColors : LightSlotColors;
        if (slot < 0 || slot >= colors.Length)
        {
            return colors[0];
        }

        return colors[slot];
    }

    public static readonly string[] Light = { "#1F5FBF", "#2E9E6B", "#D98A1C", "#B0418F", "#6B4FC8" };

    public static readonly string[] Dark = { "#6FA3F0", "#5CC99A", "#F0B35A", "#E07CC0", "#A08CF0" };

    /// <summary>
    /// Static initializers run in textual order, so Light and Dark must stay declared above these
    /// fields or SlotTableFor would read null.
    /// </summary>
    private static readonly SKColor[] LightSlotColors = SlotTableFor(false).Select(SKColor.Parse).ToArray();

    private static readonly SKColor[] DarkSlotColors = SlotTableFor(true).Select(SKColor.Parse).ToArray();
}

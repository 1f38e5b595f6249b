/*
 * Draws small trend charts. The static helper turns a list of values into points inside a given
 * width and height, then into a filled area and an open line. The control calls the helper on each
 * render with its bounds. It paints the area with a vertical fade of the line colour and the line
 * with a round pen, or draws a dot when there is only one point. Nothing is drawn when the values
 * are empty or all non-positive, or when the line brush is not a solid colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace VelraNo.Views.AiGatewayItems;

/// <summary>
/// 可复用的小型趋势折线图。
/// </summary>
public static class AiGatewaySparklineGeometry
{
    public const double LineWidth = 1.5;
    public const double SinglePointRadius = 1.5;
    /// <summary>
    /// Fraction of the height kept empty above the highest point; the drawable height is height *
    /// (1 - 0.14).
    /// </summary>
    public const double TopInsetRatio = 0.14;
    public const double FillTopOpacity = 0.24;
    public const double FillBottomOpacity = 0.04;

    /// <summary>
    /// Spreads x evenly across the width and measures y down from the bottom, scaled so the largest
    /// sample reaches the top inset. Example: values [0, 5, 10], width 100, height 50 give a
    /// drawable height of 43 and a denominator of 2, so the points are (0,50), (50,28.5), (100,7).
    /// </summary>
    public static IReadOnlyList<Point> Normalize(
        IReadOnlyList<double> values,
        double width,
        double height)
    {
        if (values is null || values.Count == 0)
        {
            return Array.Empty<Point>();
        }

        if (width <= 0 || height <= 0)
        {
            return Array.Empty<Point>();
        }

        // NaN, infinities and negative values become 0, so they sit on the bottom edge and can
        // never become the maximum.
        var samples = values.Select(value => value.IsFinite() && value > 0 ? value : 0)
            .ToArray();
        var maximum = samples.Max();
        // Returns no points when every sample is zero, which also prevents dividing by a zero
        // maximum below.
        if (maximum <= 0)
        {
            return Array.Empty<Point>();
        }

        // Keeps at least one unit of drawable height, even for very short bounds.
        var drawableHeight = Math.Max(height * (1 - TopInsetRatio), 1);
        var denominator = Math.Max(samples.Length - 1, 1);
        var points = new Point[samples.Length];

        for (var index = 0; index < samples.Length; index++)
        {
            // A single sample is centred horizontally; the denominator is clamped to 1 so the
            // division stays valid in that case too.
            var x = samples.Length == 1
                ? width / 2
                : width * index / denominator;
            var y = height - (samples[index] / maximum * drawableHeight);
            points[index] = new Point(x, y);
        }

        return points;
    }

    private static bool IsFinite(this double value) =>
        !double.IsNaN(value) && !double.IsInfinity(value);

    /// <summary>
    /// Uses the same test that decides whether Normalize finds a positive maximum, so for a
    /// positive size it is true exactly when Normalize returns points.
    /// </summary>
    public static bool HasShape(IReadOnlyList<double> values) =>
        values?.Any(value => value.IsFinite() && value > 0) == true;

    /// <summary>
    /// Builds a closed polygon from the bottom edge under the first point, through every point,
    /// down to the bottom under the last point. Fewer than two points give an empty geometry.
    /// </summary>
    public static StreamGeometry BuildFill(IReadOnlyList<Point> points, double height)
    {
        var geometry = new StreamGeometry();

        if (points.Count < 2)
        {
            return geometry;
        }

        using var context = geometry.Open();
        context.BeginFigure(new Point(points[0].X, height), isFilled: true);

        foreach (var point in points)
        {
            context.LineTo(point);
        }

        context.LineTo(new Point(points[^1].X, height));
        context.EndFigure(isClosed: true);

        return geometry;
    }

    /// <summary>
    /// Builds an open polyline; the first point starts the figure, so only the remaining points are
    /// added as segments.
    /// </summary>
    public static StreamGeometry BuildLine(IReadOnlyList<Point> points)
    {
        var geometry = new StreamGeometry();

        if (points.Count < 2)
        {
            return geometry;
        }

        using var context = geometry.Open();
        context.BeginFigure(points[0], isFilled: false);

        foreach (var point in points.Skip(1))
        {
            context.LineTo(point);
        }

        context.EndFigure(isClosed: false);

        return geometry;
    }
}

/// <summary>
/// 用渐变面积和轻柔描边表达请求趋势。
/// </summary>
public sealed class AiGatewaySparkline : Control
{
    public static readonly StyledProperty<IReadOnlyList<double>> ValuesProperty =
        AvaloniaProperty.Register<AiGatewaySparkline, IReadOnlyList<double>>(nameof(Values));

    public static readonly StyledProperty<IBrush?> LineBrushProperty =
        AvaloniaProperty.Register<AiGatewaySparkline, IBrush?>(nameof(LineBrush));

    static AiGatewaySparkline()
    {
        // Setting Values or LineBrush invalidates the visual, so Render runs again with the new
        // data.
        AffectsRender<AiGatewaySparkline>(ValuesProperty, LineBrushProperty);
    }

    public IReadOnlyList<double> Values
    {
        get => GetValue(ValuesProperty);
        set => SetValue(ValuesProperty, value);
    }

    public IBrush? LineBrush
    {
        get => GetValue(LineBrushProperty);
        set => SetValue(LineBrushProperty, value);
    }

    public bool HasShape => AiGatewaySparklineGeometry.HasShape(Values);

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        var width = Bounds.Width;
        var height = Bounds.Height;
        var points = AiGatewaySparklineGeometry.Normalize(Values, width, height);
        if (points.Count == 0)
        {
            return;
        }

        // A solid colour is required because the fill gradient is derived from its Color value.
        if (LineBrush is not ISolidColorBrush solidLineBrush)
        {
            return;
        }

        // The fill is drawn first so that the line stroke sits on top of it.
        if (points.Count >= 2)
        {
            context.DrawGeometry(
                CreateFillBrush(solidLineBrush.Color),
                null,
                AiGatewaySparklineGeometry.BuildFill(points, height));

            context.DrawGeometry(
                null,
                CreateLinePen(LineBrush),
                AiGatewaySparklineGeometry.BuildLine(points));
            return;
        }

        // A single point would give an empty line geometry, so it is drawn as a dot with radius
        // 1.5.
        var point = points[0];
        context.DrawEllipse(
            LineBrush,
            null,
            point,
            AiGatewaySparklineGeometry.SinglePointRadius,
            AiGatewaySparklineGeometry.SinglePointRadius);
    }

    private static IBrush CreateFillBrush(Color color)
    {
        // Relative points make the gradient run from the top to the bottom of the fill geometry's
        // own bounds, not the control's.
        var brush = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
        };

        brush.GradientStops.Add(
            new GradientStop(ApplyOpacity(color, AiGatewaySparklineGeometry.FillTopOpacity), 0));
        brush.GradientStops.Add(
            new GradientStop(ApplyOpacity(color, AiGatewaySparklineGeometry.FillBottomOpacity), 1));
        return brush;
    }

    /// <summary>
    /// Scales the colour's existing alpha instead of replacing it; for example, A = 255 with
    /// opacity 0.24 gives round(61.2) = 61.
    /// </summary>
    private static Color ApplyOpacity(Color color, double opacity)
    {
        return Color.FromArgb(
            (byte)Math.Round(color.A * Math.Clamp(opacity, 0, 1)),
            color.R,
            color.G,
            color.B);
    }

    private static IPen CreateLinePen(IBrush brush) =>
        new Pen(
            brush: brush,
            thickness: AiGatewaySparklineGeometry.LineWidth,
            lineCap: PenLineCap.Round,
            lineJoin: PenLineJoin.Round);
}

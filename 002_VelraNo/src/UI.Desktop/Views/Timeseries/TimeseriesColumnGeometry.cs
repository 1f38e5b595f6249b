/*
 * Draws one chart column on a Skia canvas. Its box comes from the bounded geometry's X, Y and
 * Width, with the Height shortened by BottomInset. The top pair and the bottom pair of corners can
 * each be rounded, and with no rounding the column falls back to a plain rectangle.
 */
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using SkiaSharp;
using System;

namespace VelraNo.Views.AiGatewayItems;

/// <summary>
/// 时序图表柱子：自定义 DrawnGeometry 走 SKPath，可分别圆顶部角和底部角。
/// </summary>
public class TimeseriesColumnGeometry : BoundedDrawnGeometry, IDrawnElement<SkiaSharpDrawingContext>
{
    /// <summary>圆角半径。</summary>
    public float Radius { get; set; }

    /// <summary>圆顶部角；false 退化为直角顶。</summary>
    public bool RoundTop { get; set; }

    /// <summary>圆底部角。</summary>
    public bool RoundBottom { get; set; }

    /// <summary>从 Height 中扣除的底部让位。</summary>
    public float BottomInset { get; set; }

    public void Draw(SkiaSharpDrawingContext context)
    {
        var canvas = context.Canvas;
        var paint = context.ActiveSkiaPaint;

        var left = X;
        var top = Y;
        var width = Width;
        // The inset is taken off the bottom and clamped at zero; for example, Height 10 with
        // BottomInset 4 draws a column 6 tall.
        var height = Math.Max(0f, Height - BottomInset);

        if (width <= 0 || height <= 0) return;

        var rect = new SKRect(left, top, left + width, top + height);
        // The radius is capped at half the smaller side so opposite arcs cannot overlap; for
        // example, width 8, height 30 and Radius 6 give a radius of 4.
        var radius = Math.Min(Radius, Math.Min(width / 2f, height / 2f));

        // A radius of 0.01 or less is treated as square, the same as when neither pair of corners
        // is rounded.
        if (radius <= 0.01f || (!RoundTop && !RoundBottom))
        {
            // 顶底都不圆：直角矩形
            canvas.DrawRect(rect, paint);
            return;
        }

        using var path = new SKPath();
        // 底边起点
        path.MoveTo(RoundBottom ? rect.Left + radius : rect.Left, rect.Bottom);
        // Each corner arc is a 90-degree sweep of the 2r-square oval sitting in that corner, and
        // passing false for forceMoveTo connects the arc to the current point instead of starting
        // a new contour.
        if (RoundBottom) path.ArcTo(
            new SKRect(rect.Left, rect.Bottom - 2f * radius, rect.Left + 2f * radius, rect.Bottom),
            90f, 90f, false);
        path.LineTo(rect.Left, RoundTop ? rect.Top + radius : rect.Top);
        if (RoundTop) path.ArcTo(
            new SKRect(rect.Left, rect.Top, rect.Left + 2f * radius, rect.Top + 2f * radius),
            180f, 90f, false);
        path.LineTo(rect.Right - (RoundTop ? radius : 0f), rect.Top);
        if (RoundTop) path.ArcTo(
            new SKRect(rect.Right - 2f * radius, rect.Top, rect.Right, rect.Top + 2f * radius),
            270f, 90f, false);
        path.LineTo(rect.Right, RoundBottom ? rect.Bottom - radius : rect.Bottom);
        if (RoundBottom) path.ArcTo(
            new SKRect(rect.Right - 2f * radius, rect.Bottom - 2f * radius, rect.Right, rect.Bottom),
            0f, 90f, false);
        path.Close();

        canvas.DrawPath(path, paint);
    }
}

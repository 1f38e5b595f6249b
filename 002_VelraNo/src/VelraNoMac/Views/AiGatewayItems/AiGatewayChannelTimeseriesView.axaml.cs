/*
 * Turns the cursor position on the chart into a bucket index and the nearest entity, hands that to
 * the view model, and redraws the chart only when the view model reports that its hover state
 * changed. The handlers are attached only if a chart named TimeseriesChart is found. If the
 * pixel-to-data conversion fails or lands outside the buckets, the move is ignored and the
 * previous hover state is kept.
 */
using System;
using Avalonia.Controls;
using LiveChartsCore.SkiaSharpView.Avalonia;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

/// <summary>
/// Renders the channel timeseries chart with hover-only entity tracking.
///
/// Every PointerMoved computes the (bucketIndex, hoveredEntity) pair from the
/// cursor's nearest-bucket X and closest-entity Y, and PointerExited resets
/// everything to "no tooltip".
/// </summary>
public partial class AiGatewayChannelTimeseriesView : UserControl
{
    public AiGatewayChannelTimeseriesView()
    {
        InitializeComponent();

        if (this.FindControl<CartesianChart>("TimeseriesChart") is { } chart)
        {
            chart.PointerMoved += OnChartPointerMoved;
            chart.PointerExited += OnChartPointerExited;
        }
    }

    private AiGatewayChannelTimeseriesViewModel? ViewModel
        => DataContext as AiGatewayChannelTimeseriesViewModel;

    private void OnChartPointerMoved(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        if (sender is not CartesianChart chart || ViewModel is not { } viewModel)
        {
            return;
        }

        var point = e.GetPosition(chart);
        var bounds = chart.Bounds.Size;
        if (bounds.Width <= 0.0 || bounds.Height <= 0.0)
        {
            return;
        }

        (int? bucketIndex, TimeseriesHoverTarget? target) = ComputeHoverTarget(chart, viewModel, point.X, point.Y);
        // No usable bucket means the move is ignored, so the previous hover stays until the
        // pointer exits or lands on a valid bucket.
        if (bucketIndex is not { } index)
        {
            return;
        }

        // The pixel position and the chart size are passed along with the target; a true result
        // means the hover changed and the chart must repaint.
        if (viewModel.SetPointerHover(index, target, point.X, point.Y, bounds.Width, bounds.Height))
        {
            RefreshChart(chart);
        }
    }

    private void OnChartPointerExited(object? sender, Avalonia.Input.PointerEventArgs e)
    {
        if (sender is not CartesianChart chart || ViewModel is not { } viewModel)
        {
            return;
        }

        if (viewModel.ClearPointerHover())
        {
            RefreshChart(chart);
        }
    }

    private static (int? bucketIndex, TimeseriesHoverTarget? target) ComputeHoverTarget(
        CartesianChart chart,
        AiGatewayChannelTimeseriesViewModel viewModel,
        double pixelX,
        double pixelY)
    {
        LiveChartsCore.Drawing.LvcPointD dataPoint;
        try
        {
            // The pixel point is mapped through the first X and Y axes (index 0, 0); any failure
            // in the conversion is treated as no target.
            dataPoint = ((LiveChartsCore.Kernel.Sketches.ICartesianChartView)chart).ScalePixelsToData(new LiveChartsCore.Drawing.LvcPointD(pixelX, pixelY), 0, 0);
        }
        catch (Exception)
        {
            return (null, null);
        }

        if (double.IsNaN(dataPoint.X) || double.IsInfinity(dataPoint.X))
        {
            return (null, null);
        }

        // The X axis is treated as bucket positions, so the nearest bucket is taken by rounding:
        // 2.4 gives 2 and 2.6 gives 3, while 2.5 gives 2 because Math.Round rounds halves to even
        // by default.
        var bucketIndex = (int)Math.Round(dataPoint.X);
        // Valid indices run from 0 to BucketCount - 1; the left or right margin past the last
        // bucket yields no target.
        if (bucketIndex < 0 || bucketIndex >= viewModel.BucketCount)
        {
            return (null, null);
        }

        var target = viewModel.NearestEntityAt(bucketIndex, dataPoint.Y);
        return (bucketIndex, target);
    }

    private static void RefreshChart(CartesianChart chart)
    {
        try
        {
            // Throttling is turned off so the tooltip change shows immediately; any exception from
            // the update is ignored and the chart simply isn't redrawn.
            chart.CoreChart.Update(new LiveChartsCore.Kernel.ChartUpdateParams { Throttling = false });
        }
        catch (Exception)
        {
        }
    }
}

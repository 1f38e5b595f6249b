/*
 * Turns pointer movement over the cost chart and over legend items into hover state on the usage
 * summary view model. It redraws the chart only when the view model reports that this state
 * changed. Chart pixel positions are scaled to data coordinates and rounded to a time bucket. The
 * data Y value then picks the nearest entity in that bucket. Legend entries set or clear hover by
 * group and slot and redraw the chart that contains them. Failures while scaling or redrawing are
 * swallowed.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView.Avalonia;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayOverviewUsageSummaryView : UserControl
{
    public AiGatewayOverviewUsageSummaryView()
    {
        InitializeComponent();

        // Handlers attach only if the named chart exists; otherwise the chart has no hover
        // behaviour.
        if (this.FindControl<CartesianChart>("CostChart") is { } chart)
        {
            chart.PointerMoved += Chart_PointerMoved;
            chart.PointerExited += Chart_PointerExited;
        }
    }

    private AiGatewayOverviewUsageSummaryViewModel? ViewModel
        => DataContext as AiGatewayOverviewUsageSummaryViewModel;

    private void Chart_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (sender is not CartesianChart chart || ViewModel is not { } vm)
        {
            return;
        }

        var point = e.GetPosition(chart);
        var size = chart.Bounds.Size;
        // A zero-sized chart, e.g. before layout, cannot map pixels, so the move is ignored.
        if (size.Width <= 0 || size.Height <= 0)
        {
            return;
        }

        var (bucketIndex, target) = ResolveChartHover(chart, vm, point.X, point.Y);
        // Positions outside every bucket leave the current hover unchanged instead of clearing it.
        if (bucketIndex is not { } slot)
        {
            return;
        }

        if (vm.SetPointerHover(slot, target, point.X, point.Y, size.Width, size.Height))
        {
            RefreshChart(chart);
        }
    }

    private void Chart_PointerExited(object? sender, PointerEventArgs e)
    {
        if (sender is not CartesianChart chart || ViewModel is not { } vm)
        {
            return;
        }

        if (vm.ClearPointerHover())
        {
            RefreshChart(chart);
        }
    }

    private static (int? BucketIndex, TimeseriesHoverTarget? Target) ResolveChartHover(
        CartesianChart chart,
        AiGatewayOverviewUsageSummaryViewModel vm,
        double pixelX,
        double pixelY)
    {
        LvcPointD location;
        try
        {
            // Scales against the first X and Y axes; any exception here is treated as no hit.
            location = ((ICartesianChartView)chart).ScalePixelsToData(
                new LvcPointD(pixelX, pixelY), 0, 0);
        }
        catch (Exception)
        {
            return (null, null);
        }

        if (double.IsNaN(location.X) || double.IsInfinity(location.X))
        {
            return (null, null);
        }

        // Rounding picks the nearest bucket: X 2.4 gives 2 and 2.6 gives 3; with 5 buckets, 4.6
        // rounds to 5 and is rejected.
        var bucket = (int)Math.Round(location.X);
        if (bucket < 0 || bucket >= vm.BucketCount)
        {
            return (null, null);
        }

        return (bucket, vm.NearestEntityAt(bucket, location.Y));
    }

    private static void RefreshChart(CartesianChart chart)
    {
        try
        {
            // Turning throttling off asks for the update without throttling, so the changed hover
            // shows at once.
            chart.CoreChart?.Update(new ChartUpdateParams { Throttling = false });
        }
        catch (Exception)
        {
        }
    }

    private void LegendItem_PointerEntered(object? sender, PointerEventArgs e)
    {
        if (sender is not Control { DataContext: AiGatewayOverviewLegendItem item } element
            || ViewModel is not { } vm)
        {
            return;
        }

        if (vm.SetLegendHover(item.Group, item.Slot))
        {
            RefreshEnclosingChart(element);
        }
    }

    private void LegendItem_PointerExited(object? sender, PointerEventArgs e)
    {
        if (sender is not Control { DataContext: AiGatewayOverviewLegendItem item } element
            || ViewModel is not { } vm)
        {
            return;
        }

        if (vm.ClearLegendHover(item.Group, item.Slot))
        {
            RefreshEnclosingChart(element);
        }
    }

    private static void RefreshEnclosingChart(Control element)
    {
        // Uses the nearest chart above the legend item in the visual tree; if there is none,
        // nothing is redrawn.
        if (element.GetVisualAncestors().OfType<CartesianChart>().FirstOrDefault() is { } chart)
        {
            RefreshChart(chart);
        }
    }
}

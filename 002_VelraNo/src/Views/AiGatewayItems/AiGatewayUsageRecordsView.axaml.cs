/*
 * Code-behind for an Avalonia user control that links a usage-records view model to modal sheet
 * windows (request detail, retention settings, budget management) and to pointer interaction on
 * LiveCharts cartesian charts. Hook and Unhook keep one subscription to the requests view model's
 * PropertyChanged, so that when IsShowingDetail becomes true a detail sheet is posted to the UI
 * thread. The chart handlers convert pointer pixels to data coordinates through TryChartDataPoint
 * and round X to an index. They bounds-check that index and pass it to the statistics view model.
 * The chart is redrawn only when the view model reports that the hover state changed.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView.Avalonia;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayUsageRecordsView : UserControl
{
    /// <summary>
    /// The instance currently subscribed to, kept so Unhook detaches from the same RequestsVM it
    /// attached to.
    /// </summary>
    private AiGatewayUsageRecordsViewModel? _vm;
    /// <summary>
    /// Non-null while a detail dialog is open; OpenDetailSheet uses it to refuse a second sheet.
    /// </summary>
    private AiGatewayRequestDetailSheetWindow? _detailSheet;

    public AiGatewayUsageRecordsView()
    {
        InitializeComponent();

        // Hooking on both context change and attachment re-subscribes after a detach/reattach
        // cycle; Hook's reference check stops the two events from subscribing twice.
        DataContextChanged += (_, _) => Hook(DataContext as AiGatewayUsageRecordsViewModel);
        AttachedToVisualTree += (_, _) => Hook(DataContext as AiGatewayUsageRecordsViewModel);
        DetachedFromVisualTree += (_, _) => Unhook();

        // Chart handlers are wired once here and only if a control with that name exists.
        var chart = this.FindControl<CartesianChart>(nameof(CostTrendChart));
        if (chart is not null)
        {
            chart.PointerMoved += OnCostTrendPointerMoved;
            chart.PointerExited += OnCostTrendPointerExited;
            chart.PointerPressed += OnCostTrendPointerPressed;
        }
    }

    /// <summary>
    /// Falls back to a DataContext that is itself the statistics view model, so the chart handlers
    /// still work when no usage-records view model is hooked.
    /// </summary>
    private AiGatewayStatisticsViewModel? Statistics =>
        _vm?.StatisticsVM ?? DataContext as AiGatewayStatisticsViewModel;

    private void Hook(AiGatewayUsageRecordsViewModel? vm)
    {
        // Same instance, including null to null, returns early so no duplicate handler is added.
        if (ReferenceEquals(_vm, vm))
        {
            return;
        }

        Unhook();
        _vm = vm;

        if (_vm is not null)
        {
            _vm.RequestsVM.PropertyChanged += OnRequestsVmPropertyChanged;
        }
    }

    private void Unhook()
    {
        if (_vm is not null)
        {
            _vm.RequestsVM.PropertyChanged -= OnRequestsVmPropertyChanged;
        }

        _vm = null;
    }

    private void OnRequestsVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(AiGatewayRequestDiagnosticsViewModel.IsShowingDetail))
        {
            return;
        }

        // Only a change to true opens a sheet; a change to false is ignored here. Posting defers
        // the open until after this notification returns.
        if (_vm?.RequestsVM.IsShowingDetail ?? false)
        {
            Dispatcher.UIThread.Post(OpenDetailSheet);
        }
    }

    private async void OnRetentionSettingsClicked(object? sender, RoutedEventArgs e)
    {
        if (_vm is null)
        {
            return;
        }

        // ShowDialog needs an owning Window; a control not hosted in one opens nothing.
        if (TopLevel.GetTopLevel(this) is not Window window)
        {
            return;
        }

        var sheet = new AiGatewayRequestRetentionSheetWindow
        {
            DataContext = _vm.RequestsVM
        };
        await sheet.ShowDialog(window);
    }

    private async void OnManageBudgetClicked(object? sender, RoutedEventArgs e)
    {
        if (_vm is null)
        {
            return;
        }

        if (TopLevel.GetTopLevel(this) is not Window window)
        {
            return;
        }

        // Set before the sheet is shown and not reset by this handler.
        _vm.StatisticsVM.IsBudgetManageVisible = true;

        var sheet = new AiGatewayBudgetManageSheetWindow
        {
            DataContext = _vm.StatisticsVM
        };

        await sheet.ShowDialog(window);
    }

    private async void OpenDetailSheet()
    {
        // Snapshot of _vm so the checks below use one instance even if Hook replaces the field.
        var vm = _vm;
        if (vm is null)
        {
            return;
        }

        // Ignore if already open or if the item has been deselected
        if (_detailSheet is not null || vm.RequestsVM.IsShowingDetail != true)
        {
            return;
        }

        if (TopLevel.GetTopLevel(this) is not Window owner)
        {
            return;
        }

        _detailSheet = new AiGatewayRequestDetailSheetWindow(vm.RequestsVM);

        try
        {
            await _detailSheet.ShowDialog(owner);
        }
        finally
        {
            // Cleared in finally so a later IsShowingDetail change can open a new sheet, even if
            // ShowDialog throws.
            _detailSheet = null;
        }
    }

    private void OnCostTrendPointerMoved(object? sender, PointerEventArgs e)
    {
        if (sender is not CartesianChart chart || Statistics is not { } statistics)
        {
            return;
        }

        var p = e.GetPosition(chart);
        var size = chart.Bounds.Size;
        // A chart with no laid-out size has nothing to hit-test.
        if (size.Width <= 0 || size.Height <= 0)
        {
            return;
        }

        var dataPoint = TryChartDataPoint(chart, p.X, p.Y);
        if (dataPoint is null)
        {
            return;
        }

        // Data X is rounded to the nearest bucket; for example, 2.4 gives 2 and 2.6 gives 3, and
        // with 7 buckets only 0 to 6 pass the check below.
        int index = (int)System.Math.Round(dataPoint.Value.X);
        if (index < 0 || index >= statistics.CostTrendBucketCount)
        {
            return;
        }

        // Redraws only when the view model reports a change, avoiding an update on every pointer
        // move within the same bucket.
        if (statistics.SetCostTrendPointerHover(index, dataPoint.Value.Y, p.X, p.Y, size.Width, size.Height))
        {
            RefreshCostTrendChart(chart);
        }
    }

    private void OnCostTrendPointerExited(object? sender, PointerEventArgs e)
    {
        if (sender is not CartesianChart chart || Statistics is not { } statistics)
        {
            return;
        }

        if (statistics.ClearCostTrendPointerHover())
        {
            RefreshCostTrendChart(chart);
        }
    }

    private void OnCostTrendPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not CartesianChart chart || Statistics is not { } statistics)
        {
            return;
        }

        var info = e.GetCurrentPoint(chart);
        // Only a left press selects a day.
        if (!info.Properties.IsLeftButtonPressed)
        {
            return;
        }

        var p = e.GetPosition(chart);
        var dataPoint = TryChartDataPoint(chart, p.X, p.Y);
        if (dataPoint is null)
        {
            return;
        }

        int index = (int)System.Math.Round(dataPoint.Value.X);
        if (index < 0 || index >= statistics.CostTrendBucketCount)
        {
            return;
        }

        // A bucket without a day selects nothing.
        var day = statistics.CostTrendDayAt(index);
        if (day is null)
        {
            return;
        }

        statistics.SelectCostTrendDay(day);
    }

    /// <summary>
    /// Updates a usage row's hover bubble for the data index nearest the pointer.
    /// </summary>
    private void OnUsageRowPointerMoved(object? sender, PointerEventArgs e)
    {
        if (sender is not CartesianChart chart || Statistics is not { } statistics)
        {
            return;
        }

        if (chart.DataContext is not UsageStatItem item)
        {
            return;
        }

        var pointerPos = e.GetPosition(chart);
        var size = chart.Bounds.Size;
        if (size.Width <= 0 || size.Height <= 0)
        {
            return;
        }

        var dataPoint = TryChartDataPoint(chart, pointerPos.X, pointerPos.Y);
        if (dataPoint is null)
        {
            return;
        }

        int index = (int)System.Math.Round(dataPoint.Value.X);
        // Each row chart is bounded by its own item's RecentValues count, not the cost-trend
        // bucket count.
        if (index < 0 || index >= item.RecentValues.Count)
        {
            return;
        }

        if (statistics.SetUsageRowPointerHover(item, index, dataPoint.Value.Y,
                pointerPos.X, pointerPos.Y, size.Width, size.Height))
        {
            // Despite its name, the helper redraws whichever chart is passed, here the row chart.
            RefreshCostTrendChart(chart);
        }
    }

    private void OnUsageRowHoverExited(object? sender, PointerEventArgs e)
    {
        if (sender is not CartesianChart chart || chart.DataContext is not UsageStatItem item)
        {
            return;
        }

        // Skips the collection swap and redraw when no bubble is showing.
        if (!item.IsHoverBubbleVisible)
        {
            return;
        }

        item.IsHoverBubbleVisible = false;
        // A new empty collection is assigned rather than clearing the existing one.
        item.HoverBubbleRows = new ObservableCollection<AiGatewayOverviewHoverRow>();
        RefreshCostTrendChart(chart);
    }

    private static LvcPointD? TryChartDataPoint(CartesianChart chart, double x, double y)
    {
        LvcPointD dataPoint;
        try
        {
            // UI coordinate: origin = top-left of chart, Y increases downward.
            dataPoint = chart.ScalePixelsToData(new LvcPointD(x, y));
        }
        catch (System.Exception)
        {
            // Any scaling failure is reported as no point, so callers simply ignore the event.
            return null;
        }

        // Only X is validated because callers index by X; Y can still be NaN.
        if (double.IsNaN(dataPoint.X) || double.IsInfinity(dataPoint.X))
        {
            return null;
        }

        return dataPoint;
    }

    private static void RefreshCostTrendChart(CartesianChart chart)
    {
        try
        {
            // Throttling is off so the hover change is drawn at once; any exception from the
            // update is swallowed.
            chart.CoreChart.Update(new LiveChartsCore.Kernel.ChartUpdateParams { Throttling = false });
        }
        catch (System.Exception)
        {
        }
    }
}

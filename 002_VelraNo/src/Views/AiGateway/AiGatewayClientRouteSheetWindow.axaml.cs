/*
 * Shows a view model's route channels in a window that stays tied to the model's channel-changing
 * mode. When the window opens, it posts one deferred scroll to the first selected channel row.
 * When the model leaves that mode, the window closes itself. If the window closes while the mode
 * is still on, it runs the model's cancel command. A key-mapping sheet can be opened as a modal
 * child, one at a time, and every handler is detached once the window has closed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayClientRouteSheetWindow : Window
{
    private AiGatewayClientsViewModel? _viewModel;
    /// <summary>
    /// Set while a scroll callback is queued, so repeated requests post only one callback.
    /// </summary>
    private bool _scrollRequested;
    private AiGatewayModelMappingSheetWindow? _keyMappingSheetWindow;

    public AiGatewayClientRouteSheetWindow()
    {
        InitializeComponent();
        Opened += OnOpened;
        Closing += OnClosing;
        Closed += OnClosed;
    }

    public AiGatewayClientRouteSheetWindow(AiGatewayClientsViewModel viewModel) : this()
    {
        _viewModel = viewModel;
        DataContext = viewModel;

        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    private void OnOpened(object? sender, EventArgs e)
    {
        ScheduleScrollToFirstSelectedRow();
    }

    private void ScheduleScrollToFirstSelectedRow()
    {
        if (_scrollRequested)
        {
            return;
        }

        _scrollRequested = true;
        // Loaded priority runs after layout, when row containers should exist; run earlier,
        // ContainerFromItem could find none.
        Dispatcher.UIThread.Post(ScrollToFirstSelectedRow, DispatcherPriority.Loaded);
    }

    private void ScrollToFirstSelectedRow()
    {
        // Cleared first, so a later request can queue a new scroll even if this one finds no row.
        _scrollRequested = false;

        var row = _viewModel?.ChangeRouteChannels.FirstOrDefault(item => item.IsSelected);
        if (row is null)
        {
            return;
        }

        // Rows with no realized container are skipped without scrolling.
        if (RouteChannelsItemsControl.ContainerFromItem(row) is Control container)
        {
            container.BringIntoView();
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Reacts only to the mode turning off, such as a commit or cancel made through the view
        // model.
        if (e.PropertyName == nameof(AiGatewayClientsViewModel.IsChangingChannels)
            && _viewModel is { IsChangingChannels: false })
        {
            Close();
        }
    }

    private void OnCancelRouteClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnKeyMappingClick(object? sender, RoutedEventArgs e)
    {
        // The task is discarded; the sheet guards itself against being opened twice.
        _ = OpenKeyMappingSheetAsync();
    }

    private async Task OpenKeyMappingSheetAsync()
    {
        // Does nothing if a sheet is already open, the key snapshot has no non-empty Id, or no
        // owner Window is found.
        if (_keyMappingSheetWindow is not null
            || _viewModel?.ChangeKeySnapshot?.Id is not { Length: > 0 } keyId
            || TopLevel.GetTopLevel(this) as Window is not { } owner)
        {
            return;
        }

        _keyMappingSheetWindow = new AiGatewayModelMappingSheetWindow(keyId);
        try
        {
            await _keyMappingSheetWindow.ShowDialog(owner);
        }
        finally
        {
            // Cleared in finally so a new sheet can open after this dialog ends, even if showing
            // it threw.
            _keyMappingSheetWindow = null;
        }
    }

    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        // Any close, from the button or the window frame, cancels an unfinished change when the
        // command allows it.
        if (_viewModel is { IsChangingChannels: true } viewModel
            && viewModel.CancelChangeChannelsCommand.CanExecute(null))
        {
            viewModel.CancelChangeChannelsCommand.Execute(null);
        }
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        // Unsubscribing stops the view model from calling into a closed window.
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        Opened -= OnOpened;
        Closing -= OnClosing;
        Closed -= OnClosed;
    }
}

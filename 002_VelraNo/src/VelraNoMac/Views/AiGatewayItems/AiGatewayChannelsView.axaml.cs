/*
 * Hosts the services page and, while the view model reports that a channel is being added or
 * edited, opens a modal editor window over the owning Window. The field _channelEditorHost allows
 * at most one editor at a time and is cleared when the dialog closes, so a later add or edit can
 * open a new one. The view model is bound again when DataContext changes or the view is attached,
 * and unbound when it is detached. With hideCatalog set, the first-tile controls are hidden and no
 * events are subscribed, so no editor ever opens.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

/// <summary>
/// Hosts the AI gateway services page and opens the channel editor sheet
/// (AiGatewayChannelEditorSheetWindow) as a dialog on the owning window while
/// a channel is being added or edited.
/// </summary>
public partial class AiGatewayChannelsView : UserControl
{
    private readonly bool _hideCatalog;
    private AiGatewayChannelsViewModel? _viewModel;
    private AiGatewayChannelEditorSheetWindow? _channelEditorHost;

    public AiGatewayChannelsView()
        : this(false)
    {
    }

    internal AiGatewayChannelsView(bool hideCatalog)
    {
        _hideCatalog = hideCatalog;
        InitializeComponent();

        if (!_hideCatalog)
        {
            Content = new AiGatewayServicesPageView();
        }

        if (_hideCatalog)
        {
            FirstTile.IsVisible = false;
            FirstTileGridHeader.IsVisible = false;
            FirstTileDivider.IsVisible = false;
            FirstTileGridEmpty.IsVisible = false;
            FirstTileGridBottom.IsVisible = false;
            return;
        }

        FirstTileSheet.Content = null;
        FirstTileGridSheet.Content = null;

        DataContextChanged += OnDataContextChanged;
        AttachedToVisualTree += OnAttachedToVisualTree;
        DetachedFromVisualTree += OnDetachedFromVisualTree;
        BindViewModel(DataContext as AiGatewayChannelsViewModel);
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        BindViewModel(DataContext as AiGatewayChannelsViewModel);
    }

    private void BindViewModel(AiGatewayChannelsViewModel? viewModel)
    {
        // Rebinding the same instance would add a second PropertyChanged handler, so it is
        // skipped.
        if (ReferenceEquals(_viewModel, viewModel))
        {
            return;
        }

        // The old view model's handler is removed before switching, so events from it no longer
        // reach this view.
        UnbindViewModel();
        _viewModel = viewModel;
        if (_viewModel is null)
        {
            return;
        }

        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        RefreshChannelEditorOverlay();
    }

    private void UnbindViewModel()
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        _viewModel = null;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these two flags matter, and only a true value acts here; nothing in this view
        // closes the editor when they turn false.
        if (e.PropertyName == nameof(AiGatewayChannelsViewModel.IsEditingChannel)
            || e.PropertyName == nameof(AiGatewayChannelsViewModel.IsAddingChannel))
        {
            var isAdding = _viewModel?.IsAddingChannel == true;
            var isEditing = _viewModel?.IsEditingChannel == true;
            if (isAdding || isEditing)
            {
                // Posting defers the open until after the current property-change notification has
                // finished on the UI thread.
                Dispatcher.UIThread.Post(RefreshChannelEditorOverlay);
            }
        }
    }

    private async void RefreshChannelEditorOverlay()
    {
        // A dialog that is already open blocks a second one while the flags are still true.
        if (_hideCatalog || _channelEditorHost is not null)
        {
            return;
        }

        var shouldShow = _viewModel is { IsAddingChannel: true } || _viewModel is { IsEditingChannel: true };
        if (!shouldShow)
        {
            return;
        }

        // An owner Window is required; before the view is attached there is none, and
        // OnAttachedToVisualTree retries then.
        var topLevel = TopLevel.GetTopLevel(this) as Window;
        if (topLevel is null)
        {
            return;
        }

        _channelEditorHost = new AiGatewayChannelEditorSheetWindow(_viewModel!);
        try
        {
            // Awaiting keeps _channelEditorHost set for as long as the dialog is open; the finally
            // block clears it even if ShowDialog throws.
            await _channelEditorHost.ShowDialog(topLevel);
        }
        finally
        {
            _channelEditorHost = null;
        }
    }

    private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        BindViewModel(DataContext as AiGatewayChannelsViewModel);
        // A flag set while the view was detached is honoured here once an owner window exists.
        RefreshChannelEditorOverlay();
    }

    private void OnDetachedFromVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // The handler is removed while detached; reattaching binds the DataContext view model
        // again.
        UnbindViewModel();
    }
}

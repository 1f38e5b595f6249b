/*
 * Hosts client setup in a window. Setup content and a receipt view share one view model. The
 * receipt area is rebuilt whenever LastSetupReceipt changes. The window closes itself once setup
 * is neither running nor showing a receipt. Closing is refused while a receipt is shown or setup
 * is being applied. Otherwise, closing cancels a setup that is still running.
 */
using System;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayClientSetupSheetWindow : Window
{
    private AiGatewayClientsViewModel? _viewModel;

    public AiGatewayClientSetupSheetWindow()
    {
        InitializeComponent();
    }

    public AiGatewayClientSetupSheetWindow(AiGatewayClientsViewModel viewModel) : this()
    {
        _viewModel = viewModel;
        DataContext = viewModel;
        // The setup content gets the view model as its own DataContext before the receipt is first
        // filled.
        SetupContent.Content = new AiGatewayClientSetupSheetContent
        {
            DataContext = viewModel
        };
        UpdateSetupReceiptContent();
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        Closing += OnClosing;
        Closed += OnClosed;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AiGatewayClientsViewModel.LastSetupReceipt))
        {
            UpdateSetupReceiptContent();
        }

        // Both conditions must hold: either watched property changed, and there is no running
        // setup and no receipt left to show.
        if (e.PropertyName is nameof(AiGatewayClientsViewModel.IsSettingUpClient)
            or nameof(AiGatewayClientsViewModel.LastSetupReceipt)
            && _viewModel is { IsSettingUpClient: false, LastSetupReceipt: null })
        {
            Close();
        }
    }

    private void UpdateSetupReceiptContent()
    {
        // A new receipt view is built for each receipt; a null receipt empties the area.
        ReceiptContent.Content = _viewModel?.LastSetupReceipt is { } receipt
            ? new AiGatewayClientSetupReceiptView
            {
                DataContext = receipt
            }
            : null;
    }

    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        // A shown receipt keeps the window open until the view model clears it.
        if (_viewModel?.LastSetupReceipt is not null)
        {
            e.Cancel = true;
            return;
        }

        if (_viewModel?.IsApplyingSetup == true)
        {
            e.Cancel = true;
            return;
        }

        // Otherwise, cancel a running setup only if the command currently allows it.
        if (_viewModel is not { IsSettingUpClient: true } viewModel
            || !viewModel.CancelSetupClientCommand.CanExecute(null))
        {
            return;
        }

        viewModel.CancelSetupClientCommand.Execute(null);
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // Dropping both contents releases their views and the view model they hold.
        SetupContent.Content = null;
        ReceiptContent.Content = null;
        Closing -= OnClosing;
        Closed -= OnClosed;
    }
}

/*
 * Binds to a keys view model and opens modal dialogs from its state. While IsAddingKey is true, it
 * shows an add-key sheet. When NewKeyReceipt is set, it shows a receipt dialog. Closing the sheet
 * leads straight to a receipt attempt. The _sheetWindow and _receiptWindowOpen fields act as
 * guards, so only one of the two dialogs is open at a time. In design preview, all three panels
 * are hidden and nothing is bound or shown.
 */
using System;
using System.ComponentModel;
using Avalonia.Controls;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayKeysView : UserControl
{
    /// <summary>
    /// Set only by the internal constructor; when true, every binding and dialog path returns
    /// early.
    /// </summary>
    private readonly bool _isDesignPreview;
    private AiGatewayKeysViewModel? _viewModel;
    /// <summary>
    /// Non-null exactly while the add-key sheet is showing; both show methods check it before
    /// opening anything.
    /// </summary>
    private AiGatewayProjectKeySheetWindow? _sheetWindow;
    private bool _receiptWindowOpen;

    public AiGatewayKeysView() : this(false)
    {
    }

    internal AiGatewayKeysView(bool isDesignPreview)
    {
        _isDesignPreview = isDesignPreview;
        InitializeComponent();

        // Design preview returns before any event wiring, so no handlers are attached in that
        // mode.
        if (_isDesignPreview)
        {
            KeysRoot.IsVisible = false;
            EmptyState.IsVisible = false;
            ReceiptState.IsVisible = false;
            return;
        }

        ReceiptSurface.Content = null;
        // Rebinding on DataContext change and on attach, and unbinding on detach, means a detached
        // view no longer reacts to the view model.
        DataContextChanged += (_, _) => BindViewModel(DataContext as AiGatewayKeysViewModel);
        AttachedToVisualTree += (_, _) =>
        {
            BindViewModel(DataContext as AiGatewayKeysViewModel);
            ShowSheetWindowAsync();
        };
        DetachedFromVisualTree += (_, _) => UnbindViewModel();
        // Picks up a DataContext that is already set when the constructor runs.
        BindViewModel(DataContext as AiGatewayKeysViewModel);
    }

    private void BindViewModel(AiGatewayKeysViewModel? viewModel)
    {
        // Binding the same instance again would add a second PropertyChanged handler and open
        // dialogs twice, so it returns.
        if (ReferenceEquals(_viewModel, viewModel))
        {
            return;
        }

        UnbindViewModel();
        _viewModel = viewModel;
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            ShowSheetWindowAsync();
        }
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
        if (e.PropertyName == nameof(AiGatewayKeysViewModel.IsAddingKey))
        {
            if (_viewModel?.IsAddingKey == true)
            {
                // Posting defers the dialog until the current change notification has returned,
                // and runs it on the UI thread.
                Avalonia.Threading.Dispatcher.UIThread.Post(() => ShowSheetWindowAsync());
            }
        }
        if (e.PropertyName == nameof(AiGatewayKeysViewModel.NewKeyReceipt))
        {
            if (_viewModel?.NewKeyReceipt is not null)
            {
                Avalonia.Threading.Dispatcher.UIThread.Post(() => ShowReceiptWindowAsync());
            }
        }
    }

    private async void ShowSheetWindowAsync()
    {
        // ShowDialog needs an owner Window, so a view hosted in any other TopLevel, or not
        // attached yet, shows nothing.
        if (_isDesignPreview || _sheetWindow is not null || _receiptWindowOpen || _viewModel?.IsAddingKey != true ||
            TopLevel.GetTopLevel(this) is not Window parent)
        {
            return;
        }

        _sheetWindow = new AiGatewayProjectKeySheetWindow(_viewModel);
        try
        {
            await _sheetWindow.ShowDialog(parent);
        }
        finally
        {
            // Cleared in finally so a failed ShowDialog does not block later sheets.
            _sheetWindow = null;
        }

        // A receipt that arrived while the sheet was open was rejected by the guard below, so this
        // call is what shows it.
        ShowReceiptWindowAsync();
    }

    private async void ShowReceiptWindowAsync()
    {
        var receipt = _viewModel?.NewKeyReceipt;
        if (_isDesignPreview || _sheetWindow is not null || _receiptWindowOpen || receipt is null ||
            TopLevel.GetTopLevel(this) is not Window parent)
        {
            return;
        }

        // Captured before awaiting because _viewModel can be replaced or cleared while the dialog
        // is open.
        var viewModel = _viewModel;
        _receiptWindowOpen = true;
        try
        {
            await new AiGatewayKeyReceiptSheetWindow(receipt).ShowDialog(parent);
            // The dismiss command goes to the view model that was bound when the dialog opened,
            // even if the view has rebound since.
            viewModel.DismissNewKeyCommand.Execute(null);
        }
        finally
        {
            _receiptWindowOpen = false;
        }
    }
}

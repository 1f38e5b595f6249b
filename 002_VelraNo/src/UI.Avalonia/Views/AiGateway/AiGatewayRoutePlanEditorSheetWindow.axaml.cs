/*
 * Shows the route-plan editor as a window bound to the shared view model, and keeps the window and
 * the view model's editor-open flag in step both ways. When the view model clears the flag, the
 * window closes itself on the UI thread. When the window is closed some other way while the flag
 * is still set, it runs the cancel command. It also unsubscribes on close, so a closed window
 * stops reacting to property changes.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayRoutePlanEditorSheetWindow : Window
{
    private AiGatewayRoutePlansViewModel? _viewModel;

    public AiGatewayRoutePlanEditorSheetWindow()
    {
        InitializeComponent();
    }

    public AiGatewayRoutePlanEditorSheetWindow(
        AiGatewayRoutePlansViewModel viewModel)
        : this()
    {
        _viewModel = viewModel;
        DataContext = viewModel;
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    private void OnViewModelPropertyChanged(
        object? sender,
        System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(
                AiGatewayRoutePlansViewModel.IsEditorOpen) &&
            _viewModel?.IsEditorOpen == false)
        {
            // Posting instead of closing inline lets the property-change notification finish
            // before the window is torn down.
            Dispatcher.UIThread.Post(Close);
        }
    }

    private void OnCancelClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _viewModel?.CancelEditorCommand.Execute(null);
        Close();
    }

    protected override void OnClosed(System.EventArgs e)
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            // Cancels only while the editor is still marked open, so a close started by the view
            // model clearing the flag does not cancel a second time.
            if (_viewModel.IsEditorOpen)
            {
                _viewModel.CancelEditorCommand.Execute(null);
            }
        }

        base.OnClosed(e);
    }
}

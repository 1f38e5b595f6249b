/*
 * Watches the view model bound as DataContext, and when its editor-open flag turns true, opens the
 * editor sheet as a modal dialog over the window that hosts this view. The subscription is made
 * whenever the data context changes or the control joins the visual tree. It is dropped when the
 * control leaves the tree, so a detached view opens no dialogs. At most one sheet is tracked at a
 * time, and the field holding it is cleared once the dialog closes.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

/// <summary>
/// AI 模型分流子页。
/// </summary>
public partial class AiGatewayRoutePlansView : UserControl
{
    private AiGatewayRoutePlansViewModel? _viewModel;
    private AiGatewayRoutePlanEditorSheetWindow? _editorSheetWindow;

    public AiGatewayRoutePlansView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        AttachedToVisualTree += OnAttachedToVisualTree;
        DetachedFromVisualTree += OnDetachedFromVisualTree;
    }

    private void AttachViewModel(AiGatewayRoutePlansViewModel? viewModel)
    {
        // Both DataContextChanged and AttachedToVisualTree can deliver the same instance, and
        // re-subscribing it would attach the handler twice.
        if (ReferenceEquals(_viewModel, viewModel))
        {
            return;
        }

        DetachCurrentViewModel();

        _viewModel = viewModel;
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void DetachCurrentViewModel()
    {
        if (_viewModel is not null)
        {
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        _viewModel = null;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AiGatewayRoutePlansViewModel.IsEditorOpen) &&
            _viewModel?.IsEditorOpen == true)
        {
            // Posted so the sheet opens after the notification completes; ShowEditorSheetAsync
            // checks its conditions again because they may change before it runs.
            Dispatcher.UIThread.Post(ShowEditorSheetAsync);
        }
    }

    private async void ShowEditorSheetAsync()
    {
        // Returns when a sheet is already showing, the flag was cleared in the meantime, or the
        // view is not hosted in a Window (for example, it has no top level yet).
        if (_editorSheetWindow is not null ||
            _viewModel?.IsEditorOpen != true ||
            TopLevel.GetTopLevel(this) is not Window ownerWindow)
        {
            return;
        }

        _editorSheetWindow = new AiGatewayRoutePlanEditorSheetWindow(_viewModel);

        try
        {
            await _editorSheetWindow.ShowDialog(ownerWindow);
        }
        finally
        {
            // The finally block clears the field even if ShowDialog throws, so a later flag change
            // can open a new sheet.
            _editorSheetWindow = null;
        }
    }

    private void OnDataContextChanged(object? sender, System.EventArgs e) =>
        AttachViewModel(DataContext as AiGatewayRoutePlansViewModel);

    private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e) =>
        AttachViewModel(DataContext as AiGatewayRoutePlansViewModel);

    private void OnDetachedFromVisualTree(object? sender, VisualTreeAttachmentEventArgs e) =>
        DetachCurrentViewModel();
}

/*
 * Keeps a client list view in step with its view model and opens one modal sheet at a time: a
 * setup sheet while the view model reports a client being set up, or a route sheet while channels
 * are being changed. Used as an embedded preview (page header or drop zone shown), it hides panels
 * and never attaches a view model, so no sheet opens. Otherwise it re-attaches on data-context
 * changes and on attach to the visual tree, and unsubscribes on detach. A sheet opens only when an
 * owning Window is found.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayClientsView : UserControl
{
    private readonly bool isEmbeddedPreview;
    private AiGatewayClientsViewModel? viewModel;
    private AiGatewayClientSetupSheetWindow? setupSheetWindow;
    private AiGatewayClientRouteSheetWindow? clientRouteSheetWindow;

    public AiGatewayClientsView()
        : this(false)
    {
    }

    internal AiGatewayClientsView(bool showPageHeader, bool showDropZone = false)
    {
        // Either option makes the view a preview, and the sheet methods then return at once.
        isEmbeddedPreview = showPageHeader || showDropZone;
        InitializeComponent();
        if (isEmbeddedPreview)
        {
            PageHeaderBorder.IsVisible = false;
            if (showDropZone)
            {
                OperationsPanel.IsVisible = false;
                ActivityPanel.IsVisible = false;
            }
            else
            {
                SkillsPanel.IsVisible = false;
                ResourcesPanel.IsVisible = false;
                OperationsScrollView.Padding = new Avalonia.Thickness(22, 16);
            }
        }
        else
        {
            OperationsScrollView.Content = null;
            SelectionScroll.Content = null;
            DataContextChanged += OnDataContextChanged;
            AttachedToVisualTree += OnAttachedToVisualTree;
            DetachedFromVisualTree += OnDetachedFromVisualTree;
            // DataContext may already be set before the handlers run, so attach once here as well.
            AttachViewModel(DataContext as AiGatewayClientsViewModel);
        }
    }

    private void OnDataContextChanged(object? sender, System.EventArgs e)
    {
        AttachViewModel(DataContext as AiGatewayClientsViewModel);
    }

    private void AttachViewModel(AiGatewayClientsViewModel? value)
    {
        // Re-attaching the same view model would add a second PropertyChanged handler, so return
        // early.
        if (ReferenceEquals(viewModel, value))
        {
            return;
        }

        DetachViewModel();
        viewModel = value;
        if (viewModel != null)
        {
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            // Opens a sheet right away if the new view model already has a flag set, since no
            // change notification will follow for it.
            ToggleSetupSheetAsync();
            ToggleClientRouteSheetAsync();
        }
    }

    private void DetachViewModel()
    {
        if (viewModel != null)
        {
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }
        viewModel = null;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AiGatewayClientsViewModel.IsSettingUpClient))
        {
            // Reacts only when the flag turns true; clearing it does nothing here.
            if (viewModel?.IsSettingUpClient == true)
            {
                // Post runs the method later from the UI queue, after the current notification
                // returns, not inside the setter's call.
                Dispatcher.UIThread.Post(ToggleSetupSheetAsync);
            }
        }

        if (e.PropertyName == nameof(AiGatewayClientsViewModel.IsChangingChannels))
        {
            if (viewModel?.IsChangingChannels == true)
            {
                Dispatcher.UIThread.Post(ToggleClientRouteSheetAsync);
            }
        }
    }

    private async void ToggleSetupSheetAsync()
    {
        // Both sheet fields are checked, so a setup sheet and a route sheet are never open
        // together.
        if (isEmbeddedPreview || setupSheetWindow != null || clientRouteSheetWindow != null)
        {
            return;
        }

        if (viewModel?.IsSettingUpClient != true)
        {
            return;
        }

        var owner = TopLevel.GetTopLevel(this) as Window;
        if (owner == null)
        {
            return;
        }

        // The field is set before the first await, so a second call in the same pass (as in
        // OnAttachedToVisualTree) sees it and returns.
        setupSheetWindow = new AiGatewayClientSetupSheetWindow(viewModel);
        try
        {
            await setupSheetWindow.ShowDialog(owner);
        }
        finally
        {
            // Clearing in finally lets a later call open a sheet again, even if ShowDialog throws.
            // A flag still true after closing does not reopen the sheet until a new true
            // notification or a re-attach.
            setupSheetWindow = null;
        }
    }

    private async void ToggleClientRouteSheetAsync()
    {
        if (isEmbeddedPreview || clientRouteSheetWindow != null || setupSheetWindow != null)
        {
            return;
        }

        if (viewModel?.IsChangingChannels != true)
        {
            return;
        }

        var owner = TopLevel.GetTopLevel(this) as Window;
        if (owner == null)
        {
            return;
        }

        clientRouteSheetWindow = new AiGatewayClientRouteSheetWindow(viewModel);
        try
        {
            await clientRouteSheetWindow.ShowDialog(owner);
        }
        finally
        {
            clientRouteSheetWindow = null;
        }
    }

    private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // After a detach viewModel is null, so this subscribes again. The two calls below also
        // cover an unchanged view model, which AttachViewModel returns early for.
        AttachViewModel(DataContext as AiGatewayClientsViewModel);
        ToggleSetupSheetAsync();
        ToggleClientRouteSheetAsync();
    }

    private void OnDetachedFromVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        DetachViewModel();
    }
}

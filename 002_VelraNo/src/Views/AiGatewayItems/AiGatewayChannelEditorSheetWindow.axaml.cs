/*
 * Hosts the add/edit channel workflow in a window whose content follows flags on a shared
 * AiGatewayChannelsViewModel. The view-model constructor hooks property-change, Closing and Closed
 * handlers, then renders the current step. Each relevant flag change rebuilds four content hosts,
 * and the window closes itself once neither adding nor editing is active. Closing is refused while
 * busy or on the receipt step; otherwise it cancels any open add or edit, and Closed unhooks
 * everything.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems
{
    public partial class AiGatewayChannelEditorSheetWindow : Window
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, so methods that can run without
        /// it check for null first.
        /// </summary>
        private AiGatewayChannelsViewModel? _viewModel;

        public AiGatewayChannelEditorSheetWindow()
        {
            InitializeComponent();
        }

        public AiGatewayChannelEditorSheetWindow(AiGatewayChannelsViewModel viewModel) : this()
        {
            _viewModel = viewModel;
            DataContext = viewModel;
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
            Closing += OnWindowClosing;
            Closed += OnWindowClosed;
            // Needed because PropertyChanged only reports later changes; without this call the
            // hosts stay empty until the first flag changes.
            UpdateStepSurfaces();
        }

        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(AiGatewayChannelsViewModel.IsEditingChannel)
                or nameof(AiGatewayChannelsViewModel.IsAddingChannel)
                or nameof(AiGatewayChannelsViewModel.IsChannelEntryStep)
                or nameof(AiGatewayChannelsViewModel.IsDestinationApplyStep)
                or nameof(AiGatewayChannelsViewModel.IsWorkflowReceiptStep)
                or nameof(AiGatewayChannelsViewModel.IsChannelWorkflowBusy))
            {
                UpdateStepSurfaces();
            }

            // The "is ... or ..." pattern binds tighter than &&, so this closes only when one of
            // the two mode flags changed and both are now false. If the workflow is busy or on the
            // receipt step at that moment, OnWindowClosing cancels this close.
            if (e.PropertyName is nameof(AiGatewayChannelsViewModel.IsAddingChannel)
                or nameof(AiGatewayChannelsViewModel.IsEditingChannel)
                && _viewModel is { IsAddingChannel: false, IsEditingChannel: false })
            {
                Close();
            }
        }

        /// <summary>
        /// Editing takes priority over the entry step for the two sheet hosts; the destination and
        /// receipt hosts are decided independently.
        /// </summary>
        private void UpdateStepSurfaces()
        {
            if (_viewModel is null)
            {
                return;
            }

            if (_viewModel.IsEditingChannel)
            {
                // ??= keeps an existing instance, so repeated flag changes while editing do not
                // replace the sheet control.
                ContextSheetHost.Content ??= new AiGatewayChannelEditSheetContent
                {
                    DataContext = _viewModel
                };
                EntrySheetHost.Content = null;
            }
            else if (_viewModel.IsChannelEntryStep)
            {
                ContextSheetHost.Content = null;
                EntrySheetHost.Content ??= new AiGatewayChannelAddSheetContent
                {
                    DataContext = _viewModel
                };
            }
            else
            {
                ContextSheetHost.Content = null;
                EntrySheetHost.Content = null;
            }

            if (_viewModel.IsDestinationApplyStep)
            {
                // Picks client-setup or project-key content from IsClientDestination; a null child
                // view model empties the host. Unlike the ??= hosts, this builds a new control on
                // every call.
                DestinationHost.Content = _viewModel.IsClientDestination
                    ? _viewModel.DestinationClientsViewModel is { } clients
                        ? new AiGatewayClientSetupSheetContent { DataContext = clients }
                        : null
                    : _viewModel.DestinationProjectViewModel is { } project
                        ? new AiGatewayProjectKeySheetContent { DataContext = project }
                        : null;
            }
            else
            {
                DestinationHost.Content = null;
            }

            if (_viewModel.IsWorkflowReceiptStep)
            {
                // A client receipt wins if both exist; with neither, plain text shows
                // WorkflowReceiptSummary.
                if (_viewModel.WorkflowClientReceipt is { } clientReceipt)
                {
                    WorkflowReceiptHost.Content = new AiGatewayClientSetupReceiptView { DataContext = clientReceipt };
                }
                else if (_viewModel.WorkflowProjectReceipt is { } projectReceipt)
                {
                    WorkflowReceiptHost.Content = new AiGatewayKeyReceiptView { DataContext = projectReceipt };
                }
                else
                {
                    WorkflowReceiptHost.Content = new Border
                    {
                        Margin = new Avalonia.Thickness(22),
                        Padding = new Avalonia.Thickness(16),
                        CornerRadius = new Avalonia.CornerRadius(8),
                        Background = Brushes.Transparent,
                        Child = new TextBlock
                        {
                            Text = _viewModel.WorkflowReceiptSummary,
                            TextWrapping = TextWrapping.Wrap
                        }
                    };
                }
            }
            else
            {
                WorkflowReceiptHost.Content = null;
            }
        }

        private void CloseWindow_Click(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The same two states that make OnWindowClosing cancel a close.
            if (_viewModel is { IsChannelWorkflowBusy: true } or { IsWorkflowReceiptStep: true })
            {
                return;
            }

            Close();
        }

        private void OnWindowClosing(object? sender, WindowClosingEventArgs e)
        {
            // On the receipt step every close attempt is cancelled, including Close() from the
            // flag handler.
            if (_viewModel?.IsWorkflowReceiptStep == true)
            {
                e.Cancel = true;
                return;
            }

            if (_viewModel?.IsChannelWorkflowBusy == true && _viewModel.IsWorkflowReceiptStep != true)
            {
                e.Cancel = true;
                return;
            }

            // Runs the cancel commands so the view model leaves add or edit mode; both run if both
            // flags are set.
            if (_viewModel?.IsEditingChannel == true)
            {
                _viewModel.CancelEditChannelCommand.Execute(null);
            }

            if (_viewModel?.IsAddingChannel == true)
            {
                _viewModel.CancelAddChannelCommand.Execute(null);
            }
        }

        private void OnWindowClosed(object? sender, System.EventArgs e)
        {
            // Unsubscribing stops the shared view model from holding a reference back to this
            // window.
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            }

            // Clearing the hosts and DataContext detaches the child controls from the view model.
            ContextSheetHost.Content = null;
            EntrySheetHost.Content = null;
            DestinationHost.Content = null;
            WorkflowReceiptHost.Content = null;
            DataContext = null;
            Closing -= OnWindowClosing;
            Closed -= OnWindowClosed;
        }
    }
}

/*
 * Dialog window bound to a keys view model. It closes itself as soon as key adding ends, refuses
 * to close while a save is running, and cancels an unfinished add when the user closes it. The
 * handlers hooked up in the view-model constructor are removed when the window closes, so the
 * longer-lived view model does not keep a reference to a closed window.
 */
using Avalonia.Controls;
using VelraNo.ViewModels.AiGatewayItems;
using System.ComponentModel;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayProjectKeySheetWindow : Window
{
    private AiGatewayKeysViewModel? viewModel;

    public AiGatewayProjectKeySheetWindow()
    {
        InitializeComponent();
    }

    public AiGatewayProjectKeySheetWindow(AiGatewayKeysViewModel viewModel) : this()
    {
        this.viewModel = viewModel;
        DataContext = viewModel;
        this.viewModel.PropertyChanged += OnViewModelPropertyChanged;
        Closing += OnWindowClosing;
        Closed += OnWindowClosed;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        // Either flag changing triggers this check, so the window closes once IsAddingKey is
        // false, whether the add ended through a save or a cancel.
        if (args.PropertyName is nameof(AiGatewayKeysViewModel.IsSavingKey) or nameof(AiGatewayKeysViewModel.IsAddingKey)
            && viewModel?.IsAddingKey == false)
        {
            Close();
        }
    }

    private void CloseWindow(object? sender, Avalonia.Interactivity.RoutedEventArgs args)
    {
        if (viewModel?.IsSavingKey != true)
        {
            Close();
        }
    }

    private void OnWindowClosing(object? sender, WindowClosingEventArgs args)
    {
        if (viewModel?.IsSavingKey == true)
        {
            args.Cancel = true;
            return;
        }

        // The add is cancelled only if it is still in progress and the command allows it, which
        // lets closing the window act as a cancel.
        if (viewModel != null && viewModel.IsAddingKey && viewModel.CancelAddKeyCommand.CanExecute(null))
        {
            viewModel.CancelAddKeyCommand.Execute(null);
        }
    }

    private void OnWindowClosed(object? sender, System.EventArgs args)
    {
        if (viewModel != null)
        {
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        Closing -= OnWindowClosing;
        Closed -= OnWindowClosed;
        DataContext = null;
    }
}

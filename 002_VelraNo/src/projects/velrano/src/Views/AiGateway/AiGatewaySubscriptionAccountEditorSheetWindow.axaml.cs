/*
 * Modal sheet for editing one subscription account that stays in step with the shared accounts
 * view model. The two-argument constructor stores the view model, sets the account and data
 * context, and subscribes to its property changes. The window closes itself once the view model's
 * editing id becomes blank. However the window closes, it unsubscribes and, if an edit is still
 * open, cancels it, so no edit outlives the sheet.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.Models;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

/// <summary>
/// Sub Sheet 窗口。
/// </summary>
public partial class AiGatewaySubscriptionAccountEditorSheetWindow : Window
{
    public static readonly StyledProperty<SubscriptionAccount?> AccountProperty =
        AvaloniaProperty.Register<AiGatewaySubscriptionAccountEditorSheetWindow, SubscriptionAccount?>(
            nameof(Account));

    private readonly AiGatewaySubscriptionAccountsViewModel? _viewModel;

    public SubscriptionAccount? Account
    {
        get => GetValue(AccountProperty);
        set => SetValue(AccountProperty, value);
    }

    /// <summary>
    /// Used on its own, this leaves the view model null, so the handlers below never touch one.
    /// </summary>
    public AiGatewaySubscriptionAccountEditorSheetWindow()
    {
        InitializeComponent();
    }

    public AiGatewaySubscriptionAccountEditorSheetWindow(
        AiGatewaySubscriptionAccountsViewModel viewModel,
        SubscriptionAccount account)
        : this()
    {
        _viewModel = viewModel;
        Account = account;

        DataContext = viewModel;

        viewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AiGatewaySubscriptionAccountsViewModel.EditingAccountId))
        {
            if (string.IsNullOrWhiteSpace(_viewModel?.EditingAccountId))
            {
                Close();
            }
        }
    }

    private void HandleCancelClick(object? sender, RoutedEventArgs e)
    {
        _viewModel?.CancelEditCommand.Execute(null);
        Close();
    }

    protected override void OnClosed(EventArgs e)
    {
        if (_viewModel is not null)
        {
            // Unsubscribing before the cancel below keeps the resulting property change from
            // reaching OnViewModelPropertyChanged and calling Close during closing.
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;

            if (!string.IsNullOrWhiteSpace(_viewModel.EditingAccountId))
            {
                _viewModel.CancelEditCommand.Execute(null);
            }
        }

        base.OnClosed(e);
    }
}

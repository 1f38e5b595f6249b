/*
 * Page of subscription accounts whose buttons open modal sheets over the hosting window. Each
 * handler takes the provider or account from the clicked button's data context. It also needs the
 * accounts view model as this control's data context and a Window as the top level, and returns
 * silently if either is missing. The view model is prepared before each sheet opens: an OAuth
 * sheet request for adding or re-authorising, and a started edit for editing.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using VelraNo.Models;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewaySubscriptionAccountsPageView : UserControl
{
    public AiGatewaySubscriptionAccountsPageView()
    {
        InitializeComponent();
    }

    private async void OnAddProviderClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: SubscriptionProviderInfo provider }) return;

        var window = TopLevel.GetTopLevel(this) as Window;

        if (DataContext is not AiGatewaySubscriptionAccountsViewModel viewModel || window is null) return;

        viewModel.RequestOAuthSheet();
        // Awaiting ShowDialog suspends this handler until the sheet closes.
        await new AiGatewaySubscriptionOAuthSheetWindow(viewModel, provider).ShowDialog(window);
    }

    private async void OnEditAccountClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: SubscriptionAccount account }) return;

        var window = TopLevel.GetTopLevel(this) as Window;

        if (DataContext is not AiGatewaySubscriptionAccountsViewModel viewModel || window is null) return;

        viewModel.StartEditCommand.Execute(account);
        await new AiGatewaySubscriptionAccountEditorSheetWindow(viewModel, account).ShowDialog(window);
    }

    private async void OnReAuthorizeAccountClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: SubscriptionAccount account }) return;

        var window = TopLevel.GetTopLevel(this) as Window;

        if (DataContext is not AiGatewaySubscriptionAccountsViewModel viewModel || window is null) return;

        // Matches the account's Provider against each listed provider's Id; an account whose
        // provider isn't listed opens nothing.
        var provider = viewModel.Providers.FirstOrDefault(item => item.Id == account.Provider);
        if (provider is null) return;

        viewModel.RequestOAuthSheet();
        await new AiGatewaySubscriptionOAuthSheetWindow(viewModel, provider, account).ShowDialog(window);
    }
}

/*
 * Shows a sheet for connecting or re-authorizing a subscription account through OAuth, driving a
 * shared accounts view model. The constructor stores the view model, sets the provider and
 * account, prepares the view model's sheet state and makes it the DataContext. The start button
 * runs the connect or reauthorize command, the browser button reopens the latest authorization
 * URL, and accepting commits the pending result before closing. Closing by any path other than the
 * close button discards a result still pending.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia;
using VelraNo.Models;
using VelraNo.ViewModels.AiGatewayItems;
using VelraNo.Utils;
using VelraNo.Helpers;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewaySubscriptionOAuthSheetWindow : Window
{
    private AiGatewaySubscriptionAccountsViewModel? _viewModel;
    /// <summary>
    /// Set only by the close button; while false, OnClosed treats the close as abandoning the flow.
    /// </summary>
    private bool _allowProgrammaticClose;

    public static readonly StyledProperty<SubscriptionProviderInfo?> ProviderProperty =
        AvaloniaProperty.Register<AiGatewaySubscriptionOAuthSheetWindow, SubscriptionProviderInfo?>(nameof(Provider));

    public static readonly StyledProperty<SubscriptionAccount?> AccountProperty =
        AvaloniaProperty.Register<AiGatewaySubscriptionOAuthSheetWindow, SubscriptionAccount?>(nameof(Account));

    public static readonly StyledProperty<bool> IsReauthorizationProperty =
        AvaloniaProperty.Register<AiGatewaySubscriptionOAuthSheetWindow, bool>(nameof(IsReauthorization));

    public SubscriptionProviderInfo? Provider
    {
        get => GetValue(ProviderProperty);
        set => SetValue(ProviderProperty, value);
    }

    /// <summary>
    /// Recomputed on each read; with no provider the name slot gets an empty string.
    /// </summary>
    public string OAuthConnectTitleText =>
        string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            LanguageManager.GetTranslatedText("ai_gateway_subscriptions_oauth_connect_title_format"),
            Provider?.Name ?? "");

    /// <summary>
    /// Prefers the account returned by the OAuth flow, then the existing account's email, then
    /// empty text.
    /// </summary>
    public string OAuthConnectedHintText =>
        string.Format(
            System.Globalization.CultureInfo.CurrentCulture,
            LanguageManager.GetTranslatedText("ai_gateway_subscriptions_oauth_connected_hint_format"),
            _viewModel?.OAuthResultAccount?.DisplayName ?? Account?.AccountEmail ?? "");

    public SubscriptionAccount? Account
    {
        get => GetValue(AccountProperty);
        set => SetValue(AccountProperty, value);
    }

    public bool IsReauthorization
    {
        get => GetValue(IsReauthorizationProperty);
        set => SetValue(IsReauthorizationProperty, value);
    }

    public AiGatewaySubscriptionOAuthSheetWindow()
    {
        InitializeComponent();
    }

    public AiGatewaySubscriptionOAuthSheetWindow(
        AiGatewaySubscriptionAccountsViewModel viewModel,
        SubscriptionProviderInfo provider,
        SubscriptionAccount? account = null)
        : this()
    {
        _viewModel = viewModel;
        Provider = provider;
        Account = account;
        // A supplied account means re-authorizing it rather than adding a new connection.
        IsReauthorization = account != null;
        // Called before DataContext is assigned, so bindings first read the view model after it is
        // prepared for this provider and account.
        viewModel.PrepareManagedOAuthSheet(provider, account);
        DataContext = viewModel;
    }

    private async void StartButton_Click(object? sender, RoutedEventArgs e)
    {
        // The parameterless constructor leaves both unset, so the button does nothing then.
        if (_viewModel == null || Provider == null)
        {
            return;
        }

        // Already true while the command runs; it is not reset here afterwards.
        _viewModel.IsOAuthAwaitingCompletion = true;
        if (Account == null)
        {
            await _viewModel.ConnectProviderCommand.ExecuteAsync(Provider);
        }
        else
        {
            await _viewModel.ReauthorizeAccountCommand.ExecuteAsync(Account);
        }
    }

    private void BrowserButton_Click(object? sender, RoutedEventArgs e)
    {
        var url = _viewModel?.LatestAuthorizationUrl;
        // Nothing opens until an authorization URL exists.
        if (!string.IsNullOrWhiteSpace(url))
        {
            ProcessManager.OpenUrlInBrowser(url);
        }
    }

    private async void AcceptResultButton_Click(object? sender, RoutedEventArgs e)
    {
        if (_viewModel != null)
        {
            await _viewModel.AcceptPendingOAuthResultAsync();
        }

        Close();
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        // Without this, OnClosed would discard a pending result.
        _allowProgrammaticClose = true;
        Close();
    }

    protected override void OnClosed(System.EventArgs e)
    {
        if (!_allowProgrammaticClose && _viewModel?.PendingOAuthResult != null)
        {
            _viewModel.DiscardPendingOAuthResult();
        }

        base.OnClosed(e);
    }
}

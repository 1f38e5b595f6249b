using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

// What the OAuth sheet (AiGatewaySubscriptionOAuthSheetWindow) calls: it prepares the flow for a provider/account,
// marks the sheet as waiting for the browser step, and accepts or discards the account that step connected.
public partial class AiGatewaySubscriptionAccountsViewModel
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PendingOAuthResult))]
    private bool _isOAuthAwaitingCompletion;

    /// <summary>The account the browser step connected while the sheet waits for it.</summary>
    public SubscriptionAccount? PendingOAuthResult => IsOAuthAwaitingCompletion ? OAuthResultAccount : null;

    partial void OnOAuthResultAccountChanged(SubscriptionAccount value) => OnPropertyChanged(nameof(PendingOAuthResult));

    /// <summary>A sheet is about to open: no earlier flow is waiting any more.</summary>
    internal void RequestOAuthSheet() => IsOAuthAwaitingCompletion = false;

    internal void PrepareManagedOAuthSheet(SubscriptionProviderInfo provider, SubscriptionAccount? account) => ResetOAuthFlow(provider, account);

    internal async Task AcceptPendingOAuthResultAsync()
    {
        IsOAuthAwaitingCompletion = false;
        await RefreshAsync();
    }

    internal void DiscardPendingOAuthResult()
    {
        IsOAuthAwaitingCompletion = false;
        _ = CancelOAuthFlowAsync();
    }
}

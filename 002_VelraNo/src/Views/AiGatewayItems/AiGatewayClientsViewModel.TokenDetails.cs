/*
 * Opening the details for a client card loads the tokens, picks the card's token with
 * FindClientTokenId, and raises NavigateToRequests to filter the requests by that token. If no
 * token is found or loading throws, the filter falls back to the card's client kind and the error
 * is logged.
 */
using Avalonia.Controls;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayClientsViewModel : ViewModelBase
{
    #region Navigation

    private async Task OpenClientTokenDetailsAsync(AiGatewayClientCardViewModel row)
    {
        if (row is null)
        {
            return;
        }

        string? tokenId = null;
        try
        {
            var tokens = await tokenLoader();
            tokenId = FindClientTokenId(tokens, row);
        }
        catch (Exception ex)
        {
            DebugLog.Log("Unable to open client token details for " + row.DisplayName + ": " + ex.Message,
                         nameof(AiGatewayClientsViewModel),
                         nameof(OpenClientTokenDetailsAsync));
        }

        // ClientKind is set only when tokenId is blank, so the navigation filters by exactly one
        // of the two.
        NavigateToRequests?.Invoke(new AiRequestNavigation { ClientKind = string.IsNullOrWhiteSpace(tokenId) ? row.ClientKind : null, TokenId = tokenId });
    }

    #endregion

}

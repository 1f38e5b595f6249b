using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayClientsViewModel : ViewModelBase
{
    private async Task ShowChangeChannelsDialogAsync(AiGatewayClientCardViewModel? card)
    {
        if (card == null || card.IsBusy)
            return;

        card.IsBusy = true;
        card.SetMessage(null, AiClientMessageLevel.Neutral);
        try
        {
            var keys = await tokenLoader();
            var definition = FindBinding(card.ClientKind);
            TokenInfo? token = null;
            if (definition != null && !string.IsNullOrEmpty(definition.KeyId))
                token = keys.FirstOrDefault(x => string.Equals(x.Id,
                    definition.KeyId,
                    StringComparison.Ordinal));
            token ??= keys.FirstOrDefault(x => IsClientKey(x, card));
            token ??= keys.FirstOrDefault(x => IsFallbackClientKey(x, card));
            if (token == null || string.IsNullOrEmpty(token.Id))
            {
                card.SetMessage(Translate("ments.aiGateway.clients.changeChannels.noKey"), false);
                return;
            }

            var channelsTask = channelsLoader();
            var allowancesTask = allowancesLoader();
            await Task.WhenAll(channelsTask, allowancesTask);

            var channels = channelsTask.Result;
            _changeChannels = channels;
            ChangeChannelChips.Clear();
            foreach (var channel in channels)
            {
                ChangeChannelChips.Add(
                    new AiGatewayKeyChipViewModel(channel.Id, channel.Name)
                    {
                        IsSelected = token.AllowedChannels?.Contains(channel.Id) == true,
                    });
            }

            changeDraftPolicy = new AiGatewayRoutingPolicyDraft(token, channels, allowancesTask.Result, 0.1);
            RebuildChangeRouteChannels();
            _changeTokenId = token.Id;
            changeKey = token;
            changeClient = card;
            ChangeTitle = string.Format(Translate("ments.aiGateway.clients.changeChannels.title"), card.DisplayName);
            ChangeErrorMessage = null;
            IsChangingChannels = true;
        }
        catch (Exception exception)
        {
            card.SetMessage(Translate("ments.aiGateway.clients.changeChannels.loadFailed")
                + " " + exception.Message, false);
            DebugLog.Log($"[ChangeChannels] Failed to load catalog for {card.DisplayName}: {exception.Message}",
                "[AiGateway]",
                "BatchSetup");
        }
        finally
        {
            card.IsBusy = false;
        }
    }

    private async Task<bool> ShowChangeChannelsForClientAsync(string clientKind)
    {
        var card = Clients.FirstOrDefault(c => c.ClientKind == clientKind);
        if (card == null)
            return false;

        await ShowChangeChannelsDialogAsync(card);
        return IsChangingChannels;
    }
}

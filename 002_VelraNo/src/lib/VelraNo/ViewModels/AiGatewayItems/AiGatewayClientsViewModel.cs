using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public partial class AiGatewayClientsViewModel : ViewModelBase
    {
        private async Task RequestDisconnectAsync(AiGatewayClientCardViewModel card)
        {
            if (card == null || card.IsBusy) return;
            if (!await ConfirmDisconnectAsync(card)) return;
            await DisconnectClientAsync(card);
        }

        private async Task DisconnectClientAsync(AiGatewayClientCardViewModel card)
        {
            card.IsBusy = true;
            card.SetMessage(null, AiClientMessageLevel.Neutral);
            try
            {
                try
                {
                    var result = await card.DisconnectAsync();
                    card.SetMessage(result.Success
                            ? (result.Removed
                                ? Translate(daa.eqy.aGO() + card.I18nPrefix + daa.eqy.cZs())
                                : Translate(daa.eqy.aGO() + card.I18nPrefix + daa.eqy.cZS()))
                            : result.Detail ?? Translate(daa.eqy.aqv()),
                        result.Success);
                    if (result.Success)
                    {
                        try
                        {
                            if (UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings.Remove(card.ClientKind))
                            {
                                UISettingsService.Instance.SaveSync();
                            }
                        }
                        catch (Exception ex)
                        {
                            VelraNo.Utils.DebugLog.Log(daa.eqy.cZT() + ex.Message, daa.eqy.cZt(), daa.eqy.CWy());
                        }
                    }
                    RefreshCardAfterDisconnect(card);
                }
                catch (Exception ex)
                {
                    card.SetMessage(AdminErrorMessage(ex), false);
                    VelraNo.Utils.DebugLog.Log(daa.eqy.cZU() + card.DisplayName + daa.eqy.apG() + ex.Message, daa.eqy.cZt(), daa.eqy.CWy());
                }
            }
            finally
            {
                card.IsBusy = false;
            }
        }
    }
}

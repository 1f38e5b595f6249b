using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems {
    /// <summary>
    /// AI Gateway 客户端管理 ViewModel
    /// </summary>
    public partial class AiGatewayClientsViewModel : ViewModelBase {
        private async Task ChangeModelAsync() {
            if (string.IsNullOrEmpty(_changeTokenId)) {
                IsChangingChannels = false;
                return;
            }
            ChangeErrorMessage = null;
            try {
                await AiGatewayWriteGate.EnsureRuntimeFactAsync();
                var writeLease = AiGatewayWriteGate.CaptureLease();
                var guardReason = AiGatewayWriteGate.EvaluateLease(writeLease);
                if (guardReason != AiGatewayWriteBlockReason.None) {
                    ChangeErrorMessage = AiGatewayGatePrompt.Text(guardReason);
                    AiGatewayGatePrompt.Send(guardReason, this);
                    return;
                }
                var policy = changeDraftPolicy?.ToRoutingPolicy();
                if (policy == null) {
                    ChangeErrorMessage = Translate("ai_gateway.validation.model_required");
                    return;
                }
                var selectedChannelIds = policy.ChannelIds.ToList();
                if (changeKey == null) {
                    throw new InvalidOperationException("Model candidates are missing.");
                }

                if (changeClient == null) {
                    throw new InvalidOperationException("Selected token is missing.");
                }

                var selectedChannels = selectedChannelIds.ToHashSet(StringComparer.Ordinal);
                guardReason = AiGatewayWriteGate.EvaluateLease(writeLease);
                if (guardReason != AiGatewayWriteBlockReason.None) {
                    ChangeErrorMessage = AiGatewayGatePrompt.Text(guardReason);
                    AiGatewayGatePrompt.Send(guardReason, this);
                    return;
                }

                using (var onboardingCompletionLease = AiGatewayConnectService.OnboardingCompletionLease(writeLease)) {
                    await (tokenUpdater ?? ((id, request) => AiGatewayAdminClient.UpdateKeyAsync(id, request, writeLease)))(_changeTokenId, BuildRoutingUpdateRequest(changeKey, policy));
                    changeClient?.SetMessage(Translate("ai_gateway.change_model.saved"), AiClientMessageLevel.Success);
                    IsChangingChannels = false;
                    _changeTokenId = null;
                    changeKey = null;
                    changeClient = null;
                    changeDraftPolicy = null;
                    _changeChannels.Clear();
                    ChangeRouteChannels.Clear();
                }
            } catch (Exception ex) {
                ChangeErrorMessage = AdminErrorMessage(ex);
                DebugLog.Log($"[换模型] 保存失败：{ex.Message}", "ai_gateway_change_model");
            }
        }

        /// <summary>把客户端的 Key 记录到 UISettings</summary>
        private static async Task SaveClientBindingAsync(AiClientActionResult result, AiGatewayClientCardViewModel client, string keyName) {
            if (!result.Success || string.IsNullOrEmpty(result.TokenId)) return;
            try {
                UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings[client.ClientKind] = new AiGatewayClientBinding {
                    KeyId = result.TokenId,
                    KeyName = keyName,
                    CreatedAt = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                    LastWrittenModel = result.WrittenModel,
                    CreatedByTakeover = result.KeyCreated
                };
                UISettingsService.Instance.SaveSync();
            } catch (Exception ex) {
                DebugLog.Log("[ConnectClient] 保存绑定失败：" + ex.Message, "ai_gateway_client_binding");
            }
        }

        /// <summary>
        /// 为单个客户端生成配置
        ///
        /// 流程:
        /// 1. 加载可用通道
        /// 2. 打开 Connect 弹窗
        /// </summary>
        private async Task GenerateConfigForClientAsync(AiGatewayClientCardViewModel? client) {
            if (!await EnsureGatewayReadyAsync(1, null)) return;
            if (client == null || client.IsBusy) return;
            LastSetupReceipt = null;
            client.IsBusy = true;
            client.SetMessage(null, AiClientMessageLevel.Neutral);
            try {
                SetupIsBatch = false;
                foreach (var c in Clients) {
                    c.IsBatchSelected = false;
                }
                var channelsTask = AiGatewayAdminClient.GetChannelsAsync();
                var routingSettingsTask = AiGatewayAdminClient.GetRoutingSettingsAsync();
                var allowancesTask = AiGatewayAdminClient.GetAllowancesAsync();
                await Task.WhenAll(channelsTask, routingSettingsTask, allowancesTask);
                var channels = channelsTask.Result;
                _setupRoutingChannels = channels.Select(ToRoutingConnectChannel).ToList();
                _setupLoadBalanceStrategy = routingSettingsTask.Result.LoadBalanceStrategy;
                _setupClient = client;
                SetSetupClientKind(client.ClientKind);
                SetupNewName = $"{client.ClientKind}-{DateTime.Now:yyMMddHHmmss}";
                SetupUseAllChannels = false;
                var defaultChannel = channels
                    .Where(static channel => channel.Enabled && !string.IsNullOrWhiteSpace(channel.Id))
                    .OrderByDescending(static channel => channel.Priority)
                    .ThenBy(static channel => channel.Name, StringComparer.CurrentCultureIgnoreCase)
                    .FirstOrDefault();
                _setupPolicyDraft = new AiGatewayRoutingPolicyDraft(
                    new TokenInfo {
                        RoutingPolicy = new AiRoutingPolicy {
                            Mode = "balance",
                            ChannelIds = defaultChannel == null
                                ? new List<string>()
                                : new List<string> { defaultChannel.Id }
                        }
                    },
                    channels,
                    allowancesTask.Result,
                    0.1);
                SetupPrimaryModel = string.Empty;
                SetupSmallModel = null;
                SetupModelListRaw = string.Empty;
                RebuildChannelChips(channels);
                RebuildRouteRows();
                RefreshModelCandidates();
                SetupTitle = string.Format(Translate("ai_gateway.connect.title_fmt"), client.DisplayName);
                SetupHint = string.Format(Translate("ai_gateway.connect.hint_fmt"), client.ConfigPath, client.BaseUrl);
                SetupErrorMessage = null;
                RefreshSetupRoutingDecision();
                IsSettingUpClient = true;
            } catch (Exception ex) {
                client.SetMessage(AdminErrorMessage(ex), false);
                DebugLog.Log($"[ConnectClient] Failed for {client.DisplayName}: {ex.Message}", "ai_gateway_client_setup");
            } finally {
                client.IsBusy = false;
            }
        }

    }
}

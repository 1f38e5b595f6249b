/*
 * Manages AI Gateway client cards: saving a token's new routing policy, recording a client's key
 * binding, opening the connect dialog for one client and starting or verifying onboarding.
 * ChangeModelAsync reads the change state (_changeTokenId, changeKey, changeClient,
 * changeDraftPolicy, _changeChannels), which must be filled before it runs, and clears it only
 * after a successful save. GenerateConfigForClientAsync fills the _setup* state that the connect
 * dialog works from. The onboarding methods share onboardingCompletionGate, and each new round
 * replaces the previous gate.
 */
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
        /// <summary>
        /// Saves the drafted routing policy for the token being changed. Every failure is reported
        /// through ChangeErrorMessage, and each early return leaves the change state in place so
        /// the user can retry.
        /// </summary>
        private async Task ChangeModelAsync() {
            // Without a token id there is nothing to save, so the change panel is closed instead
            // of reporting an error.
            if (string.IsNullOrEmpty(_changeTokenId)) {
                IsChangingChannels = false;
                return;
            }
            ChangeErrorMessage = null;
            try {
                await AiGatewayWriteGate.EnsureRuntimeFactAsync();
                var writeLease = AiGatewayWriteGate.CaptureLease();
                // A block reason other than None stops the save before anything is written. The
                // reason is shown as text and also sent as a gate prompt.
                var guardReason = AiGatewayWriteGate.EvaluateLease(writeLease);
                if (guardReason != AiGatewayWriteBlockReason.None) {
                    ChangeErrorMessage = AiGatewayGatePrompt.Text(guardReason);
                    AiGatewayGatePrompt.Send(guardReason, this);
                    return;
                }
                // A null draft or a draft that produces no policy is treated as "no model chosen".
                var policy = changeDraftPolicy?.ToRoutingPolicy();
                if (policy == null) {
                    ChangeErrorMessage = Translate("ai_gateway.validation.model_required");
                    return;
                }
                var selectedChannelIds = policy.ChannelIds.ToList();
                if (changeKey == null) {
                    // These exceptions are caught by the outer handler below, which turns them
                    // into ChangeErrorMessage rather than letting them escape.
                    throw new InvalidOperationException("Model candidates are missing.");
                }

                if (changeClient == null) {
                    throw new InvalidOperationException("Selected token is missing.");
                }

                // Ordinal matching, so channel ids that differ only in case count as different
                // channels when filtering _changeChannels below.
                var selectedChannels = selectedChannelIds.ToHashSet(StringComparer.Ordinal);
                var geminiClient = string.Equals(changeClient.ClientKind, AiGatewayCli.Gemini, StringComparison.Ordinal);
                // The lease captured above is evaluated a second time, with the same prompt
                // handling, before the write section begins.
                guardReason = AiGatewayWriteGate.EvaluateLease(writeLease);
                if (guardReason != AiGatewayWriteBlockReason.None) {
                    ChangeErrorMessage = AiGatewayGatePrompt.Text(guardReason);
                    AiGatewayGatePrompt.Send(guardReason, this);
                    return;
                }

                using (var onboardingCompletionLease = AiGatewayConnectService.OnboardingCompletionLease(writeLease)) {
                    if (geminiClient) {
                        var geminiProtocolProblem = await _changeGeminiProtocolProblemAsync(_changeTokenId, changeClient.ClientKind, selectedChannelIds);
                        if (geminiProtocolProblem != null) {
                            ChangeErrorMessage = geminiProtocolProblem;
                            return;
                        }
                    }
                    // 取当前这一轮底表的"删专属"候选
                    var allowedChannels = changeKey.AllowedChannels;
                    // Uses the key's own channel list unless it is empty or contains "*". For
                    // example, ["a","b"] gives ["a","b"], while ["*"] gives the id of every loaded
                    // change channel.
                    var candidateChannels = allowedChannels is { Count: > 0 } && !allowedChannels.Contains("*")
                        ? allowedChannels.ToList()
                        : _changeChannels.Select(static c => c.Id).ToList();

                    // 正规性检查走连通逻辑（AiGatewayAdminClient.PreviewRouteAsync）
                    var modelMappingCandidates = AiGatewayClientModelMappings.ResolveCandidateModels(
                        changeClient.ClientKind,
                        changeKey.AllowedModels,
                        _changeChannels.Where(c => selectedChannels.Contains(c.Id)));
                    // Previews the route for each candidate source model against the unsaved
                    // policy. The first model that fails the relay check sets its message, builds
                    // diagnostics and returns, so nothing is written unless every model passes.
                    foreach (var sourceModel in modelMappingCandidates) {
                        // 正规性检查：按真实解析优先级链预览路由
                        var preview = await (AiGatewayRoutePreviewForTests
                            ?? (static request => AiGatewayAdminClient.PreviewRouteAsync(request)))(new RoutingSimulationRequest {
                                TokenId = _changeTokenId,
                                ClientKind = changeClient.ClientKind,
                                SourceProtocol = sourceModel.SourceProtocol,
                                SourceModel = sourceModel.SourceModel,
                                AllowedChannels = selectedChannelIds,
                                RoutingPolicy = policy
                            });
                        if (!AiGatewayClientModelMappings.PassesRelayCandidateCheck(preview, policy)) {
                            ChangeErrorMessage = AiGatewayClientModelMappings.BuildRelayCandidateFailureMessage(preview, sourceModel.SourceModel);
                            await BuildAndSetOnboardingDiagnosticsAsync();
                            return;
                        }
                    }

                    try {
                        // A test hook replaces the real UpdateKeyAsync when it is set. On failure,
                        // diagnostics are built first and the exception is then rethrown to the
                        // outer catch, which shows and logs it.
                        await (tokenUpdater ?? ((id, request) => AiGatewayAdminClient.UpdateKeyAsync(id, request, writeLease)))(_changeTokenId, BuildRoutingUpdateRequest(changeKey, policy));
                    } catch (Exception) {
                        await BuildAndSetOnboardingDiagnosticsAsync();
                        throw;
                    }
                    // After a successful save, the panel is closed and every piece of change state
                    // is cleared, so a later change starts from empty.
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
            // Failed results and results without a token id record nothing.
            if (!result.Success || string.IsNullOrEmpty(result.TokenId)) return;
            // Mappings are reconciled outside the try, so a failure here propagates to the caller
            // and no binding is stored.
            await AiGatewayConnectService.ReconcileClientModelMappingsAsync(client.ClientKind, result.TokenId);
            try {
                // One binding per client kind; a new connect replaces the earlier binding.
                // CreatedAt uses the round-trip "o" format in UTC.
                UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings[client.ClientKind] = new AiGatewayClientBinding {
                    KeyId = result.TokenId,
                    KeyName = keyName,
                    CreatedAt = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
                    LastWrittenModel = result.WrittenModel,
                    CreatedByTakeover = result.KeyCreated
                };
                // If the settings save fails, the error is only logged and the caller is not told.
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
            // The busy check comes after the readiness await, so a card that is already busy is
            // rejected only once the gateway is ready.
            if (!await EnsureGatewayReadyAsync(1, null)) return;
            if (client == null || client.IsBusy) return;
            LastSetupReceipt = null;
            client.IsBusy = true;
            client.SetMessage(null, AiClientMessageLevel.Neutral);
            try {
                SetupIsBatch = false;
                // Single-client setup clears any batch selection left over from an earlier batch
                // run.
                foreach (var c in Clients) {
                    c.IsBatchSelected = false;
                }
                // The three admin queries run concurrently. After WhenAll they have all completed,
                // so the .Result reads below do not block.
                var channelsTask = AiGatewayAdminClient.GetChannelsAsync();
                var routingSettingsTask = AiGatewayAdminClient.GetRoutingSettingsAsync();
                var allowancesTask = AiGatewayAdminClient.GetAllowancesAsync();
                await Task.WhenAll(channelsTask, routingSettingsTask, allowancesTask);
                var channels = channelsTask.Result;
                _setupRoutingChannels = channels.Select(ToRoutingConnectChannel).ToList();
                _setupLoadBalanceStrategy = routingSettingsTask.Result.LoadBalanceStrategy;
                _setupClient = client;
                SetSetupClientKind(client.ClientKind);
                // The suggested key name is the client kind plus a local yyMMddHHmmss timestamp,
                // such as kind X giving "X-" followed by 12 digits.
                SetupNewName = $"{client.ClientKind}-{DateTime.Now:yyMMddHHmmss}";
                SetupUseAllChannels = false;
                // Picks one enabled channel with a non-blank id. A default channel wins first,
                // then higher Priority, then name. For example, non-default channels with priority
                // 5 and 9 give the 9, but a default channel with priority 1 beats both.
                var defaultChannel = channels
                    .Where(static channel => channel.Enabled && !string.IsNullOrWhiteSpace(channel.Id))
                    .OrderBy(static channel => channel.IsDefault ? 0 : 1)
                    .ThenByDescending(static channel => channel.Priority)
                    .ThenBy(static channel => channel.Name, StringComparer.CurrentCultureIgnoreCase)
                    .FirstOrDefault();
                // The draft starts in "balance" mode with only the chosen default channel, or with
                // no channels when none qualified.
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
                // Model inputs are reset before the candidates and previews are rebuilt, so
                // nothing from a previous client carries over.
                SetupPrimaryModel = string.Empty;
                SetupSmallModel = null;
                SetupModelListRaw = string.Empty;
                RefreshModelCandidates();
                SetupTitle = string.Format(Translate("ai_gateway.connect.title_fmt"), client.DisplayName);
                SetupHint = string.Format(Translate("ai_gateway.connect.hint_fmt"), client.ConfigPath, client.BaseUrl);
                SetupErrorMessage = null;
                PrecheckPoolCoverage(channels);
                BuildReceiptTemplatePreview();
                ApplyInitialAccountTokenSelection();
                RefreshSetupReceiptPreview();
                // The dialog opens only after all setup state and previews are ready. Any
                // exception leaves it closed and shows the error on the card.
                IsSettingUpClient = true;
            } catch (Exception ex) {
                client.SetMessage(AdminErrorMessage(ex), false);
                DebugLog.Log($"[ConnectClient] Failed for {client.DisplayName}: {ex.Message}", "ai_gateway_client_setup");
            } finally {
                // Clears the busy flag on success and on failure, so the card can be used again.
                client.IsBusy = false;
            }
        }

        /// <summary>开始新一轮 Onboarding：取消旧的完成门，重置进度后执行</summary>
        private async Task<bool> BeginOnboardingAsync(IReadOnlyList<AiGatewayOnboardingTarget> targets) {
            // Cancelling the previous gate first stops an unfinished round from completing against
            // the new targets.
            onboardingCompletionGate?.Cancel();
            onboardingCompletionGate = new AiGatewayOnboardingCompletionGate(CreateOnboardingGateOptions());
            _onboardingTargets = targets;
            _onboardingIndex = 0;
            _onboardingFailures.Clear();
            // Progress restarts at the first target with no recorded failures.
            return await RunNextOnboardingStepAsync();
        }

        /// <summary>通过完成门校验 Key 能否真实生成</summary>
        private async Task<bool> VerifyOnboardingTokenAsync(string tokenId, string model, string protocol) {
            // Creates a gate on demand when verification is called without a prior
            // BeginOnboardingAsync.
            if (onboardingCompletionGate == null) {
                onboardingCompletionGate = new AiGatewayOnboardingCompletionGate(CreateOnboardingGateOptions());
            }
            // Verification asks for a real generation. When setupWriteLease has no value, the
            // lease type's default is passed.
            var outcome = await onboardingCompletionGate.VerifyAsync(new AiGatewayOnboardingVerifyRequest {
                TokenId = tokenId,
                Model = model,
                Protocol = protocol,
                PerformGeneration = true
            }, setupWriteLease.GetValueOrDefault());
            // Clears the setup error on success and shows the gate's message on failure. The two
            // dependent properties are notified by name so the dialog's error display and confirm
            // state refresh.
            SetupErrorMessage = outcome.Succeeded ? null : outcome.DisplayMessage;
            OnPropertyChanged("HasSetupError");
            OnPropertyChanged("CanConfirmSetup");
            return outcome.Succeeded;
        }
    }
}

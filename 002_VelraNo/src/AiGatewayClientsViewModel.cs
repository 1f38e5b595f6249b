/*
 * Applies the selected routing policy as one batch to every client card whose setup can be
 * applied, so that the batch either commits for all of them or is rolled back in full.
 * ApplyAllAsync guards against reentry and then calls ApplyActivePolicyAllAsync. That method
 * gathers one shared key choice and, only when needed, one model choice. It stops early if any
 * client needs a manual target path. It then runs each client's setup and rollback steps through
 * AiGatewayBatchClientSetupCoordinator. On success it records channel usage, refreshes the applied
 * policies and shows the completion view. ConfirmApplyAsync asks for consent for a single client,
 * through an injected handler when one is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems
{
    /// <summary>
    /// 已安装客户端卡片列表。加载 / 刷新 / 应用激活。
    /// </summary>
    public partial class AiGatewayClientsViewModel : ViewModelBase
    {
        // ===== 应用全部候选（套餐切换）=====

        /// <summary>
        /// 按 <see cref="_selectedPolicy"/> 逐一应用全部候选客户端；任一失败则全量回滚并写出报错，
        /// 全部成功后刷新已应用的路由政策并展示完成结果。
        /// </summary>
        private async Task ApplyActivePolicyAllAsync()
        {
            var clients = Clients.Where(c => c.IsApplySetupAvailable).ToList();
            var policy = _selectedPolicy?.ToRoutingPolicy();
            // With no applicable clients, or no selected policy to convert, nothing is attempted
            // and no message is set.
            if (clients.Count == 0 || policy == null)
            {
                return;
            }

            // ===== 批量统一取密钥 =====
            var keyRequiredCount = clients.Count(c => c.RequiresSetupApiKey(policy));
            // Only clients that need an API key for this policy are counted. A false result stops
            // the batch before any client is touched, and the Value read below depends on this
            // call having returned true.
            if (!await EnsureSharedKeyChoiceAsync(keyRequiredCount, _sharedKeyChoice))
            {
                return;
            }

            var keyChoice = _sharedKeyChoice.Value;

            // SetupErrorMessage 承载模型统一覆盖失败等提示，先清空，避免残留。
            SetupErrorMessage = null;

            // None is the default, and the model prompt is shown at most once, only if at least
            // one client needs a custom model.
            AiGatewayConnectService.SetupModelChoice choice = new AiGatewayConnectService.SetupModelChoice.None();
            if (clients.Any(c => c.SetupRequiresCustomModelChoice))
            {
                var modelResult = await ResolveSetupModelChoiceAsync(policy.ChannelIds);
                if (!modelResult.Continue)
                {
                    return;
                }

                choice = modelResult.Choice;
            }

            // Keyed by KindId with ordinal comparison, and ToDictionary throws if two clients
            // share a KindId. For example, client A needs a custom model and B does not: A gets
            // the chosen model and B gets None.
            var perClientChoices = clients.ToDictionary(
                c => c.KindId,
                c => c.SetupRequiresCustomModelChoice ? choice : new AiGatewayConnectService.SetupModelChoice.None(),
                StringComparer.Ordinal);

            // 先同步挡住需要输入路径的客户端，避免部分应用后才弹失败再回滚。
            var firstManualInput = clients.FirstOrDefault(c => c.RequiresManualTargetPath);
            // This check runs before any step, so the batch ends with nothing written and nothing
            // to roll back.
            if (firstManualInput != null)
            {
                SetupErrorMessage = firstManualInput.DisplayName + Translate("AiGateway_Client_BatchStoppedInput");
                return;
            }

            // The write cache, the backup map and a single invariant-format timestamp are shared
            // by all steps, so every client's backups in one batch carry the same time label.
            var sharedWriteCache = new Dictionary<string, string>(StringComparer.Ordinal);
            var committedBackups = new Dictionary<string, string>(StringComparer.Ordinal);
            var sharedTimestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);

            // 接入失败则全量回滚，有回滚失败的也写进报错。
            var outcome = await AiGatewayBatchClientSetupCoordinator.ExecuteAsync(clients
                .Select(c => new AiGatewayBatchClientSetupStep(c.KindId, c.DisplayName, c.RequiresTools, () => c.RunSetupStepAsync(keyChoice, policy, perClientChoices[c.KindId], sharedWriteCache, committedBackups, sharedTimestamp), () => c.RollbackSetupStepAsync())).ToList());

            if (!outcome.Succeeded)
            {
                // The name falls back from the display name to the raw kind id, then to the
                // generic failure text.
                var failedName = clients.FirstOrDefault(c => string.Equals(c.KindId, outcome.FailedClientKind, StringComparison.Ordinal))?.DisplayName
                    ?? outcome.FailedClientKind ?? Translate("AiGateway_Client_SetupFailed");
                SetupErrorMessage = failedName + Translate("AiGateway_Client_BatchFullyRolledBack")
                    + Translate("AiGateway_Client_SetupFailed");
                // When any rollback also failed, the manual backup hint is appended.
                if (outcome.RollbackFailedClientKinds.Count > 0)
                {
                    SetupErrorMessage += Translate("AiGateway_Client_RollbackFailureContinue")
                        + Translate("AiGateway_Client_ManualBackupHint");
                }
                return;
            }

            // 全部成功：渠道使用统计累进一次（批量应用算一次），并把成功应用的路由政策设为当前激活
            foreach (var client in clients.Where(c => c.CountsTowardChannelUsage))
            {
                RecordSuccessfulApply(client);
            }

            // Only detected clients get a card state that carries the applied policy.
            var appliedPolicies = clients.Where(c => c.IsDetected).Select(c => new AiGatewayClientCardState(c.KindId, true, c.IsDetected, true, policy)).ToList();

            var completion = new AiGatewayBatchCompletion(clients, policy, perClientChoices, appliedPolicies);
            // The completion is stored even if the refresh below fails.
            _lastBatchCompletion = completion;

            // If the refresh fails, the completion is shown together with the gateway's last
            // outcome.
            if (!await RefreshAppliedPoliciesAsync(appliedPolicies))
            {
                ShowOnboardingCompletion(completion, _aiGateway?.LastOutcome);
                return;
            }

            ShowOnboardingCompletion(completion, null);
        }

        /// <summary>确认是否应用到该客户端；有外部确认处理时交给它，否则弹出确认框。</summary>
        private async Task<bool> ConfirmApplyAsync(AiGatewayClientCardViewModel client)
        {
            var handler = _applyConfirmationHandler;
            if (handler != null)
            {
                return await handler(client);
            }

            var (title, message) = BuildApplyConfirmation(client);
            // Only an explicit true counts as consent.
            var answer = await _messageService.ShowConfirmation(title, message, title, true, null, null);
            return answer == true;
        }

        /// <summary>
        /// 防重入地应用全部候选客户端：<see cref="IsApplyingSetup"/> 为真时直接返回，应用期间置为真。
        /// </summary>
        private async Task ApplyAllAsync()
        {
            if (IsApplyingSetup)
            {
                return;
            }

            // The flag is reset in finally, so an exception cannot leave the view stuck in the
            // applying state.
            IsApplyingSetup = true;
            try
            {
                await ApplyActivePolicyAllAsync();
            }
            finally
            {
                IsApplyingSetup = false;
            }
        }
    }
}

/*
 * Handles copying tokens to the clipboard, creating and deleting gateway access keys, and filling
 * the key form's channel and model chips. LoadChannelsAndModelsAsync fills the chips,
 * `_availableChannels` and `_routingPolicyDraft`. AddKeyAsync later reads that draft as a routing
 * policy and simulates routing for each accessible source. Only then does it create the token,
 * build a receipt holding the plaintext and refresh the key list. `pendingChannelId` can preselect
 * a channel, and is cleared when a default policy is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayKeysViewModel : ViewModelBase
{
    /// <summary>
    /// Copies only under a classic desktop lifetime whose main window exposes a clipboard. In any
    /// other case the command does nothing.
    /// </summary>
    [RelayCommand]
    private async Task CopyTokenAsync(string token)
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is
            IClassicDesktopStyleApplicationLifetime desktop &&
            TopLevel.GetTopLevel(desktop.MainWindow)?.Clipboard is { } clipboard)
        {
            await clipboard.SetTextAsync(token);
        }
    }

    [RelayCommand]
    private async Task AddKeyAsync()
    {
        // Clears the previous error so it does not outlive this attempt.
        ErrorMessage = null;
        // The gate fact is refreshed before `CanWriteKeys` is checked. `TryGetDraftLimits` yields
        // the rate and quota limits used in the request.
        await AiGatewayWriteGate.EnsureRuntimeFactAsync();
        if (!CanWriteKeys() || !TryGetDraftLimits(out var newKeyLimits))
        {
            return;
        }

        // The name is trimmed before both the empty check and the uniqueness check, so "  a " and
        // "a" count as the same name.
        var keyName = NewKeyName.Trim();
        if (string.IsNullOrWhiteSpace(keyName))
        {
            ErrorMessage = LanguageManager.GetTranslatedText(Resources.sametypename) ?? Config.tokenNameEmpty;
            return;
        }

        try
        {
            // Passing null excludes no existing key. The comparison ignores case, so "Key" clashes
            // with "key".
            if (await IsKeyNameTakenAsync(keyName, null))
            {
                ErrorMessage = AccessKeyNameExistsMessage;
                return;
            }

            var countResponse = await UsableChannelsSource();
            if (!countResponse.HasUsableChannel)
            {
                // A total of zero means there are no channels at all; otherwise channels exist but
                // none is usable.
                ErrorMessage = countResponse.TotalCount == 0
                    ? LanguageManager.GetTranslatedText(Resources.noneAiChannel) ?? Config.noneAiChannel
                    : LanguageManager.GetTranslatedText(Resources.noUsableAiChannel) ?? Config.noUsableAiChannel;
                return;
            }

            // A missing draft, or one that cannot produce a policy, stops here with the
            // invalid-policy message.
            var policy = _routingPolicyDraft?.ToRoutingPolicy();
            if (policy is null)
            {
                ErrorMessage = LanguageManager.GetTranslatedText(Resources.invalidAiRoutingPolicy);
                return;
            }

            // One lease is captured and reused for every simulation and for the create call. If
            // recomputing fails, the method returns without setting a message here.
            var adminLease = AiGatewayWriteGate.CaptureLease();
            if (!await RecomputeGateLeaseAsync(adminLease))
            {
                return;
            }

            var allowedModels = SelectedChipIds(AvailableModelChips);
            // This is a separate list copied from `policy.ChannelIds`, sent as the allowed
            // channels.
            var chosenChannels = new List<string>(policy.ChannelIds);
            var sources = AiGatewayRoutingSimulationProtocols.Accessible(policy, allowedModels, _availableChannels);
            foreach (var selectedSource in sources)
            {
                // Each accessible source protocol and model pair is simulated in turn. An injected
                // `_simulateRoutingDecision` replaces the admin client call. The first pair
                // without a route sets its message and stops, so no token is created.
                var simulation = await (_simulateRoutingDecision ??
                    (simulationRequest => AiGatewayAdminClient.SimulateRoutingAsync(simulationRequest, adminLease)))(new RoutingSimulationRequest
                {
                    TokenId = null,
                    ClientKind = null,
                    SourceProtocol = selectedSource.Id,
                    SourceModel = selectedSource.Model,
                    AllowedChannels = chosenChannels,
                    RoutingPolicy = policy
                });
                if (!AiGatewayRoutingSimulationProtocols.HasRoute(simulation, policy))
                {
                    ErrorMessage = AiGatewayRoutingSimulationProtocols.Message(simulation, selectedSource.Model);
                    return;
                }
            }

            var expiresAt = FormatDraftExpiresAt();
            var request = new CreateTokenRequest
            {
                Name = keyName,
                Description = string.IsNullOrWhiteSpace(NewKeyDescription) ? null : NewKeyDescription,
                AllowedModels = allowedModels,
                AllowedChannels = chosenChannels,
                RoutingPolicy = policy,
                ExpiresAt = expiresAt,
                SubscriptionAccountId = SelectedSubscriptionAccount?.Id,
                RequestsPerMinute = newKeyLimits.RequestsPerMinute,
                TokensPerMinute = newKeyLimits.TokensPerMinute,
                RequestsPerDay = newKeyLimits.RequestsPerDay,
                TokensPerDay = newKeyLimits.TokensPerDay,
                MaxRequests = newKeyLimits.MaxRequests,
                MaxTokens = newKeyLimits.MaxTokens,
                MaxCostUsd = newKeyLimits.MaxCostUsd
            };
            // When `createTokenOverride` is set, it replaces the admin client call.
            var response = await (createTokenOverride ??
                (createRequest => AiGatewayAdminClient.CreateTokenAsync(createRequest, adminLease)))(request);

            // Closes the add form. The plaintext is kept only in the receipt below, and
            // `NewKeyToken` is cleared.
            IsAddingKey = false;
            PlaintextPanelTitle = LanguageManager.GetTranslatedText(Resources.aiNextAccessKeyTitle);
            NewKeyToken = null;
            IsNewKeyVisible = false;

            var displayRoute = policy.ChannelIds.Select(ChannelDisplayName);
            var modeLabel = LanguageManager.GetTranslatedText(
                Resources.aiRoutingPolicyModePrefix + policy.Mode
            );
            // An empty model list is shown as the per-model hint line; otherwise the model ids are
            // joined with a full-width semicolon.
            var permissionSummary = allowedModels.Count == 0
                ? LanguageManager.GetTranslatedText(Resources.perModelHintLine)
                : string.Join("；", allowedModels);
            // In the route summary, Sticky mode joins channel names with arrows to show order,
            // while other modes use an enumeration comma.
            NewKeyReceipt = new AiGatewayKeyReceipt
            {
                Name = keyName,
                Plaintext = response.Token,
                GatewayAddress = GetGatewayBaseUrl(),
                DomainAddress = GetDomainBaseUrl(),
                PermissionSummary = permissionSummary,
                RouteSummary =
                    $"{modeLabel}：" +
                    string.Join(policy.Mode == AiRoutePolicyMode.Sticky ? " → " : "、", displayRoute),
                VerificationSummary = LanguageManager.GetTranslatedText(Resources.aiReceiptCreatedVerified)
            };

            // The refresh runs inside the try block, so a refresh failure is reported through the
            // same catch even though the key already exists.
            await RefreshKeysAsync();
        }
        catch (Exception ex)
        {
            // The user sees a mapped message, while the log keeps the raw exception text.
            ErrorMessage = UserFacingMessage(ex);
            DebugLog.Log("添加 AI 接入口令失败：" + ex.Message, Resources.addTokenFailed);
        }
    }

    [RelayCommand]
    private async Task DeleteKeyAsync(string name)
    {
        var confirmed = await _dialogService.ShowConfirmation(
            LanguageManager.GetTranslatedText(Resources.deleteTokenTitle),
            LanguageManager.GetTranslatedText(Resources.deleteTokenMessage),
            LanguageManager.GetTranslatedText(Resources.deleteTokenTitle),
            true
        );

        // Only an explicit true proceeds; false or a dismissed dialog (null) cancels the delete.
        if (confirmed != true)
        {
            return;
        }

        ErrorMessage = null;
        try
        {
            await AiGatewayAdminClient.DeleteKeyAsync(name);
            await RefreshKeysAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            DebugLog.Log("删除 AI 接入口令失败：" + name + "；" + ex.Message, Resources.deleteTokenFailed);
        }
    }

    /// <summary>
    /// `excludedName` lets a key keep its own name when checked against itself. With null,
    /// `string.Equals` fails for every non-null name, so no key is excluded.
    /// </summary>
    private async Task<bool> IsKeyNameTakenAsync(string candidateName, string? excludedName)
    {
        var keys = await TokenSource();
        return keys.Any(key =>
            string.Equals(key.Name, candidateName, StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(key.Name, excludedName, StringComparison.OrdinalIgnoreCase)
        );
    }

    private async Task LoadChannelsAndModelsAsync(
        List<string>? selectedChannelIds,
        List<string>? selectedModelIds,
        AiRoutingPolicy? routingPolicy)
    {
        try
        {
            // Both sources start before the await so they run concurrently. After `WhenAll`,
            // `.Result` does not block.
            var channelsTask = ChannelSource();
            var allowancesTask = AllowanceSource();
            await Task.WhenAll(channelsTask, allowancesTask);

            var channels = channelsTask.Result;
            _availableChannels = channels;
            AvailableChannelChips.Clear();
            foreach (var ch in channels)
            {
                AvailableChannelChips.Add(new AiGatewayKeyChipViewModel(ch.Id, ch.Name)
                {
                    IsSelected = selectedChannelIds?.Contains(ch.Id) ?? false,
                    SelectionChanged = OnChannelSelectionChanged,
                });
            }

            // Previously selected models are merged in, so a selected model that no channel still
            // offers stays visible and selected. Blank ids are dropped and duplicates removed
            // before sorting.
            var modelIds = channels
                .SelectMany(ch => ch.Models ?? new List<string>())
                .Concat(selectedModelIds ?? new List<string>())
                .Where(m => !string.IsNullOrWhiteSpace(m))
                .Distinct()
                .OrderBy(m => m);

            AvailableModelChips.Clear();
            foreach (var modelId in modelIds)
            {
                AvailableModelChips.Add(new AiGatewayKeyChipViewModel(modelId, modelId)
                {
                    IsSelected = selectedModelIds?.Contains(modelId) ?? false
                });
            }

            HasChannels = AvailableChannelChips.Count > 0;
            HasModels = AvailableModelChips.Count > 0;

            var policy = routingPolicy;
            // A default is built only when neither channels nor a policy were supplied.
            if (selectedChannelIds is null && policy is null)
            {
                // Only channels with an `UpdatedAt` value are candidates. Latency of zero or less
                // sorts as `int.MaxValue`, so A at 0 ms ranks after B at 120 ms. Ties go to more
                // models, then to name ignoring case.
                var bestDefault = channels
                    .Where(ch => !string.IsNullOrEmpty(ch.UpdatedAt))
                    .OrderBy(ch => ch.AvgLatencyMs <= 0 ? int.MaxValue : ch.AvgLatencyMs)
                    .ThenByDescending(ch => ch.Models?.Count ?? 0)
                    .ThenBy(ch => ch.Name, StringComparer.CurrentCultureIgnoreCase)
                    .FirstOrDefault();
                // A pending channel wins when it is still present in the loaded list.
                var channelId = channels.Any(ch => ch.Id == pendingChannelId)
                    ? pendingChannelId
                    : bestDefault?.Id;

                // The default is a Single-mode policy with one channel, or an empty channel list
                // when no channel qualifies.
                policy = new AiRoutingPolicy
                {
                    Mode = AiRoutePolicyMode.Single,
                    ChannelIds = channelId is null ? new List<string>() : new List<string> { channelId }
                };
                selectedChannelIds = channelId is null
                    ? null
                    : new List<string> { channelId };

                // The pending channel is used once and then cleared.
                pendingChannelId = null;
            }

            _routingPolicyDraft = new AiGatewayRoutingPolicyDraft(
                new TokenInfo
                {
                    AllowedChannels = selectedChannelIds,
                    RoutingPolicy = policy
                },
                channels,
                allowancesTask.Result,
                0.1);
            // Fields are synced from the new draft before the state is recomputed from them.
            SyncRoutingPolicyFields();
            UpdateRoutingPolicyState();
        }
        catch (Exception ex)
        {
            // On failure the channel and model sections are hidden and the error is logged; no
            // `ErrorMessage` is set.
            HasChannels = false;
            HasModels = false;
            DebugLog.Log("[AiGateway] 加载渠道/模型列表失败: " + ex.Message, Resources.loadModelListFailed);
        }
    }
}

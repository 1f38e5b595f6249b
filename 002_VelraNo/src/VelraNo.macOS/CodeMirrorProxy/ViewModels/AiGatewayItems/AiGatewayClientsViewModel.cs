/*
 * Drives the batch-setup and change-channels dialogs for AI gateway client cards, reading keys
 * through tokenLoader and channels and allowances through their own loaders.
 * ShowBatchSetupDialogAsync first runs the single-client config path on the first card and goes on
 * only if IsSettingUpClient is then set, recording which clients already hold a managed key.
 * ResolveBatchSetupModelChoiceAsync picks Claude tier models from _setupRoutingChannels, probing
 * channels and reloading the list once when routing or model data is missing.
 * ShowChangeChannelsDialogAsync finds a card's key and fills the change state that
 * ShowChangeChannelsForClientAsync reports through IsChangingChannels.
 */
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
    /// <summary>
    /// Counts only enabled keys with managed names, then adds the keys about to be created; for
    /// example 2 existing plus addingCount 2 gives 4 &gt; 3, so true.
    /// </summary>
    private async Task<bool> ExceedsManagedKeyLimitAsync(int addingCount)
    {
        try
        {
            var keys = await tokenLoader();
            int managedCount = keys.Count(k =>
                k.Enabled && BatchClientModelConfigurator.IsManagedTokenName(k.Name));
            return managedCount + addingCount > 3;
        }
        catch (Exception exception)
        {
            DebugLog.Log($"[BatchSetup] Failed to count existing keys: {exception.Message}",
                "[AiGateway]",
                "BatchSetup");
            // A failed key load reports false, so the limit check does not block the caller.
            return false;
        }
    }

    public async Task ShowBatchSetupDialogAsync()
    {
        var first = Clients.FirstOrDefault();
        if (first == null)
            return;

        // Reuses the single-client setup on the first card; if that leaves IsSettingUpClient
        // false, batch setup stops here.
        await GenerateConfigForClientAsync(first);
        if (!IsSettingUpClient)
            return;

        // Clears the previous batch token and every selection so a reopened dialog starts empty.
        _batchSetupToken = null;
        foreach (var client in Clients)
            client.IsBatchSelected = false;

        // Keyed ordinally by ClientKind; two cards of the same kind would leave only the later
        // key.
        _existingBatchKeys = new Dictionary<string, TokenInfo>(StringComparer.Ordinal);
        try
        {
            var tokens = await tokenLoader();
            foreach (var client in Clients)
            {
                var existing = FindExistingBatchKey(tokens, client);
                client.HasBatchManagedKey = existing != null;
                if (existing != null)
                    _existingBatchKeys[client.ClientKind] = existing;
            }
        }
        catch (Exception exception)
        {
            // On failure every card is shown without a managed key, while _existingBatchKeys keeps
            // any entries added before the exception.
            foreach (var item in Clients) item.HasBatchManagedKey = false;
            DebugLog.Log("[BatchSetup] Failed to inspect existing managed key: " + exception.Message,
                "[AiGateway]",
                "BatchSetup");
        }

        // Switches the form to batch mode and resets it before the batch title and hint are set.
        SetupIsBatch = true;
        ResetSetupForm(keepSetupErrorMessage: false);
        SetupTitle = Translate("ments.aiGateway.clients.batchSetup.title");
        SetupHint = Translate("ments.aiGateway.clients.batchSetup.hint");
        RefreshClientCapability();
        ApplyLocalization();
    }

    private async Task ShowChangeChannelsDialogAsync(AiGatewayClientCardViewModel? card)
    {
        // Ignores a busy card so two loads never run on the same card at once.
        if (card == null || card.IsBusy)
            return;

        card.IsBusy = true;
        card.SetMessage(null, AiClientMessageLevel.Neutral);
        try
        {
            var keys = await tokenLoader();
            var definition = FindBinding(card.ClientKind);
            TokenInfo? token = null;
            // Key lookup falls back in order: the bound KeyId, then a key whose name contains this
            // client kind, then any managed key; the first match wins.
            if (definition != null && !string.IsNullOrEmpty(definition.KeyId))
                token = keys.FirstOrDefault(x => string.Equals(x.Id,
                    definition.KeyId,
                    StringComparison.Ordinal));
            token ??= keys.FirstOrDefault(x => BatchClientModelConfigurator.ContainsClient(x.Name, card.ClientKind));
            token ??= keys.FirstOrDefault(x => BatchClientModelConfigurator.IsManagedTokenName(x.Name));
            // A key with no Id is treated like no key at all.
            if (token == null || string.IsNullOrEmpty(token.Id))
            {
                card.SetMessage(Translate("ments.aiGateway.clients.changeChannels.noKey"), false);
                return;
            }

            // Both loads start together; if either throws, the catch shows the loadFailed message.
            var channelsTask = channelsLoader();
            var allowancesTask = allowancesLoader();
            await Task.WhenAll(channelsTask, allowancesTask);

            var channels = channelsTask.Result;
            _changeChannels = channels;
            ChangeChannelChips.Clear();
            foreach (var channel in channels)
            {
                // A chip is selected only when the key's AllowedChannels lists that channel id; a
                // null list leaves every chip unselected.
                ChangeChannelChips.Add(
                    new AiGatewayKeyChipViewModel(channel.Id, channel.Name)
                    {
                        IsSelected = token.AllowedChannels?.Contains(channel.Id) == true,
                    });
            }

            changeDraftPolicy = new AiGatewayRoutingPolicyDraft(token, channels, allowancesTask.Result, 0.1);
            RebuildChangeRouteChannels();
            // These fields are set only once the catalog has loaded, and IsChangingChannels is set
            // last to open the dialog.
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
            // Releases the busy flag on every path, including the early return for a missing key.
            card.IsBusy = false;
        }
    }

    private async Task<(bool Succeeded, AiGatewayConnectService.SetupModelChoice Choice)> ResolveBatchSetupModelChoiceAsync(
        IReadOnlyList<string> selectedClientKinds)
    {
        var route = AiGatewayClaudeRoutingAnalyzer.AnalyzeClaudeCodeRouting(
            _setupRoutingChannels,
            selectedClientKinds,
            _setupLoadBalanceStrategy);
        // Unknown means the route could not be decided; channels with no model entries are probed,
        // the list is reloaded and the route is analysed once more.
        if (route == RoutingConnectDecision.Unknown)
        {
            var probeChannelIds = AiGatewayClaudeRoutingAnalyzer.CandidateChannels(
                    _setupRoutingChannels,
                    selectedClientKinds,
                    _setupLoadBalanceStrategy)
                .Where(channel => channel.ModelEntries?.Any() != true)
                .Select(channel => channel.Id)
                .ToList();
            // Each probe failure is logged and skipped so one bad channel does not stop the
            // others.
            foreach (var channelId in probeChannelIds)
            {
                try
                {
                    await AiGatewayAdminClient.ProbeSavedChannelAsync(
                        channelId,
                        AiGatewayWriteGate.CaptureLease());
                }
                catch (Exception exception)
                {
                    DebugLog.Log($"[BatchSetup] Channel probe failed for channel {channelId}: " +
                                 exception.Message,
                        "[AiGateway]",
                        "BatchSetup");
                }
            }

            _setupRoutingChannels = (await AiGatewayAdminClient.GetChannelsAsync())
                .Select(ToRoutingConnectChannel)
                .ToList();
            route = AiGatewayClaudeRoutingAnalyzer.AnalyzeClaudeCodeRouting(
                _setupRoutingChannels,
                selectedClientKinds,
                _setupLoadBalanceStrategy);
        }

        // Mixed and NoCandidates are refusals with distinct messages; a route still Unknown after
        // the second analysis falls through to the candidate check.
        if (route is RoutingConnectDecision.Mixed or RoutingConnectDecision.NoCandidates)
        {
            SetupErrorMessage = route == RoutingConnectDecision.NoCandidates
                ? Translate("ments.aiGateway.clients.noClaudeModelCandidates")
                : Translate("ments.aiGateway.routing.mixedMappings.refused");
            return (false, new AiGatewayConnectService.SetupModelChoice.None());
        }

        var candidates = AiGatewayClaudeRoutingAnalyzer.CandidateChannels(
            _setupRoutingChannels,
            selectedClientKinds,
            _setupLoadBalanceStrategy).ToList();
        // When the candidates need no tier mappings, setup proceeds with no model choice.
        if (!AiGatewayClaudeTierPlanner.RequiresMappings(candidates))
            return (true, new AiGatewayConnectService.SetupModelChoice.None());

        var modelCandidates = AiGatewayClaudeTierPlanner.TierModelCandidates(candidates);
        // With no tier model candidates, each candidate channel's models are fetched, the channel
        // list is reloaded and candidates are recomputed once.
        if (modelCandidates.Count == 0)
        {
            foreach (var channelId in candidates.Select(channel => channel.Id))
            {
                try
                {
                    await AiGatewayAdminClient.GetChannelModelsAsync(
                        channelId,
                        AiGatewayWriteGate.CaptureLease());
                }
                catch (Exception exception)
                {
                    DebugLog.Log($"[BatchSetup] Model probe failed for channel {channelId}: " +
                                 exception.Message,
                        "[AiGateway]",
                        "BatchSetup");
                }
            }

            _setupRoutingChannels = (await AiGatewayAdminClient.GetChannelsAsync())
                .Select(ToRoutingConnectChannel)
                .ToList();
            candidates = AiGatewayClaudeRoutingAnalyzer.CandidateChannels(
                _setupRoutingChannels,
                selectedClientKinds,
                _setupLoadBalanceStrategy).ToList();
            modelCandidates = AiGatewayClaudeTierPlanner.TierModelCandidates(candidates);
        }

        // Still no candidates after the fetch means setup is refused with the noClaudeModelSamples
        // message.
        if (modelCandidates.Count == 0)
        {
            SetupErrorMessage = Translate("ments.aiGateway.clients.noClaudeModelSamples");
            return (false, new AiGatewayConnectService.SetupModelChoice.None());
        }
        // Default tier models are derived from the candidates and paired with the selected client
        // kinds.
        var tierModels = AiGatewayClaudeTierPlanner.DefaultTierModels(modelCandidates);
        return (true, new AiGatewayConnectService.SetupModelChoice.ClaudeTiers(
            tierModels,
            selectedClientKinds));
    }

    /// <summary>
    /// Returns false when no card has this client kind; otherwise returns IsChangingChannels after
    /// the dialog attempt.
    /// </summary>
    internal async Task<bool> ShowChangeChannelsForClientAsync(string clientKind)
    {
        var card = Clients.FirstOrDefault(c => c.ClientKind == clientKind);
        if (card == null)
            return false;

        await ShowChangeChannelsDialogAsync(card);
        return IsChangingChannels;
    }
}

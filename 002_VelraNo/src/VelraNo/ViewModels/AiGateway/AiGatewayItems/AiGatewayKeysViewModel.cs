/*
 * Saves edits to an existing gateway key. A re-entrancy guard wraps a chain of steps: validate the
 * draft, check for a duplicate name, build the update request, require a route, dry-run routing,
 * then send the update. The write lease is captured once and passed to both the simulation and
 * update calls. If the edit target has changed in the meantime, nothing is written. When
 * _simulateRoutingDecision or _updateKey is set, that delegate replaces the admin-client call. A
 * failure at any step ends the save and leaves a message in ErrorMessage.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.ViewModels;
using VelraNo.Views;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public partial class AiGatewayKeysViewModel : ViewModelBase
    {
        private async Task SaveKeyAndConfirmRouteChangeAsync()
        {
            // A second call made while a save is in progress, or while the draft cannot be saved,
            // returns with no effect.
            if (IsSavingKey || !CanSaveKey) return;
            IsSavingKey = true;
            try
            {
                if (IsEditingKey)
                {
                    await SaveEditedKeyAsync();
                }
                else
                {
                    await AddKeyAsync();
                }
            }
            finally
            {
                // The flag is reset in finally, so a thrown save does not leave the form stuck in
                // the saving state.
                IsSavingKey = false;
            }
        }

        private async Task SaveEditedKeyAsync()
        {
            // With no token id there is no key to update, and the method returns silently without
            // clearing ErrorMessage.
            if (string.IsNullOrEmpty(_tokenId)) return;
            ErrorMessage = null;
            if (!TryGetDraftLimits(out var limits)) return;
            var name = NewKeyName.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                ErrorMessage = LanguageManager.GetTranslatedText(LanguageTokens.AiGatewayViewModelKeyNameRequired)
                    ?? "API key name is required.";
                return;
            }

            try
            {
                var existingTokenId = _tokenId!;
                // The edited key's current name, looked up in Keys by id, is passed along with the
                // new name; it is null if the key is not in the list.
                var hasDuplicateName = await IsKeyNameTakenAsync(name, Keys.FirstOrDefault(key => key.Id == existingTokenId)?.Name);
                if (hasDuplicateName)
                {
                    ErrorMessage = AccessKeyNameExistsMessage;
                    return;
                }

                var expiresAt = FormatDraftExpiresAt();
                var request = new UpdateTokenRequest
                {
                    Name = name,
                    Description = string.IsNullOrWhiteSpace(NewKeyDescription) ? null : NewKeyDescription,
                    AllowedModels = SelectedChipIds(AvailableModelChips),
                    AllowedChannels = _routingPolicyDraft?.ToRoutingPolicy()?.ChannelIds.ToList(),
                    RoutingPolicy = _routingPolicyDraft?.ToRoutingPolicy(),
                    SubscriptionAccountId = SelectedSubscriptionAccount?.Id,
                    RequestsPerMinute = limits.RequestsPerMinute,
                    TokensPerMinute = limits.TokensPerMinute,
                    RequestsPerDay = limits.RequestsPerDay,
                    TokensPerDay = limits.TokensPerDay,
                    MaxRequests = limits.MaxRequests,
                    MaxTokens = limits.MaxTokens,
                    MaxCostUsd = limits.MaxCostUsd,
                    ExpiresAt = expiresAt
                };
                // AllowedChannels is built from the policy's channel ids. A draft with no policy,
                // or with a policy that has no channels, is rejected before any network call.
                if (request.RoutingPolicy is null
                    || request.AllowedChannels is null
                    || request.AllowedChannels.Count == 0)
                {
                    ErrorMessage = LanguageManager.GetTranslatedText(LanguageTokens.AiGatewayViewModelKeyRouteRequired);
                    return;
                }
                var keyWrite = AiGatewayWriteGate.CaptureLease();
                // The lease is checked against the current edit target, so a save for a key that
                // is no longer being edited writes nothing.
                if (!IsCurrentEditTarget(keyWrite)) return;
                foreach (var protocol in AiGatewayRoutingSimulationProtocols.Accessible(
                    request.RoutingPolicy,
                    request.AllowedModels,
                    _availableChannels))
                {
                    // Each accessible protocol is simulated in turn, and the loop stops at the
                    // first protocol with no route. In that case no update is sent.
                    var simulation = await (_simulateRoutingDecision
                        ?? (simulationRequest => AiGatewayAdminClient.SimulateRoutingAsync(simulationRequest, keyWrite)))(new RoutingSimulationRequest
                    {
                        TokenId = _tokenId!,
                        ClientKind = null,
                        SourceProtocol = protocol.Id,
                        SourceModel = protocol.Model,
                        AllowedChannels = request.AllowedChannels,
                        RoutingPolicy = request.RoutingPolicy
                    });
                    if (!AiGatewayRoutingSimulationProtocols.HasRoute(simulation, request.RoutingPolicy))
                    {
                        ErrorMessage = AiGatewayRoutingSimulationProtocols.Message(simulation, protocol.Model);
                        return;
                    }
                }
                // The update is sent only after every simulation has found a route. The editor
                // then closes and the key list is reloaded.
                await (_updateKey ?? ((tokenId, _) => AiGatewayAdminClient.UpdateKeyAsync(tokenId, request, keyWrite))!)(_tokenId!, request);
                IsAddingKey = false;
                IsEditingKey = false;
                await RefreshKeysAsync();
            }
            catch (Exception ex)
            {
                // Any exception from the duplicate check, the simulation, the update or the
                // refresh ends up here. It is shown to the user and logged, and the editor stays
                // open.
                ErrorMessage = UserFacingMessage(ex);
                DebugLog.Error($"[AI Gateway] update key failed: {ex.Message}");
            }
        }
    }
}

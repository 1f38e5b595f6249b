/*
 * Drives the setup and disconnect flows for AI gateway client cards. RetrySetupAsync checks, in a
 * fixed priority, for a pending client verification, a pending routed setup, a batch setup, and
 * finally a fresh routed connect of the current setup card. The fresh connect writes under a lease
 * and saves the client binding. When the card supports onboarding, it also verifies the issued
 * token and stores the setup in _pendingRoutedSetup, so the routed branch can resume it on a later
 * retry. Busy flags on cards and on model discovery stop a second run from starting while one is
 * in progress.
 */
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
        /// <summary>
        /// Retries whichever onboarding step is pending: a client verification,
        /// a routed setup verification, a batch connect, or a routed connect of
        /// the current setup card.
        /// </summary>
        private async Task RetrySetupAsync()
        {
            // The field is copied to a local, so the completion call below still gets this
            // verification whatever the retry does to the field.
            var pendingVerification = _pendingClientVerification;
            if (pendingVerification != null && CanRetryOnboardingVerification)
            {
                if (await RetryPendingClientVerificationAsync())
                {
                    // A successful retry completes with no outcome attached; a failed one passes
                    // the verifier's last outcome, but only while the setup receipt is showing.
                    CompletePendingClientVerification(pendingVerification, null);
                }
                else if (IsShowingSetupReceipt)
                {
                    CompletePendingClientVerification(pendingVerification, _onboardingVerifier?.LastOutcome);
                }
                // Returning here means a pending verification blocks every later branch until it
                // is retried or cleared.
                return;
            }

            var pendingRouted = _pendingRoutedSetup;
            if (pendingRouted != null && CanRetryOnboardingVerification)
            {
                // The card stays busy for the whole retry; the finally block clears it even if
                // verification throws.
                pendingRouted.Card.IsBusy = true;
                try
                {
                    if (await RetryRoutedSetupVerificationAsync())
                    {
                        // On success, the verifier's outcome is applied to the card before the
                        // success message is shown and the setup is completed.
                        ApplyClientResult(pendingRouted.Card, pendingRouted.Result, _onboardingVerifier.LastOutcome);
                        pendingRouted.Card.SetMessage(
                            Translate(daa.eqy.aGO() + pendingRouted.Card.I18nPrefix + daa.eqy.cZO()),
                            AiClientMessageLevel.Success);
                        CompleteClientSetup(pendingRouted, true, null);
                    }
                    else if (IsShowingSetupReceipt)
                    {
                        CompleteClientSetup(pendingRouted, false, _onboardingVerifier?.LastOutcome);
                    }
                }
                finally
                {
                    pendingRouted.Card.IsBusy = false;
                }
                return;
            }

            if (SetupIsBatch)
            {
                // Batch setups are handled wholesale by ConnectBatchAsync and skip the single-card
                // path below.
                await ConnectBatchAsync();
                return;
            }

            // A busy card is ignored, so a double click cannot start two connects on the same
            // card.
            if (_setupClient == null || _setupClient.IsBusy) return;
            SetupErrorMessage = null;
            var card = _setupClient;
            if (!await EnsureGatewayReadyAsync(1, setupWriteLease)) return;
            // The lease is read only after the readiness check returns true.
            var lease = setupWriteLease.Value;
            AiRoutingPolicy? policy = _setupPolicyDraft?.ToRoutingPolicy();
            // Without a routing policy from the draft there is nothing to route, so the method
            // returns before touching the card.
            if (policy == null) return;

            AiGatewayConnectService.SetupKeyChoice keyChoice = new AiGatewayConnectService.SetupKeyChoice.CreateNewRouted(
                SetupNewName.Trim(), null, policy.ChannelIds, policy);
            var modelChoice = BuildSetupModelChoice();
            card.IsBusy = true;
            card.SetMessage(null, AiClientMessageLevel.Neutral);
            try
            {
                try
                {
                    // The lease scope wraps both the connect and the binding save, so both writes
                    // happen under the same lease.
                    using (AiGatewayConnectService.UseWriteLease(lease))
                    {
                        var result = await card.ConnectAsync(keyChoice, modelChoice);
                        // If the result carries no Detail, a translated success or failure text
                        // keyed by the card's I18nPrefix is used.
                        card.SetMessage(result.Success
                                ? result.Detail ?? Translate(daa.eqy.aGO() + card.I18nPrefix + daa.eqy.cZO())
                                : result.Detail ?? Translate(daa.eqy.aGO() + card.I18nPrefix + daa.eqy.cZo()),
                            result.Success);
                        if (!result.Success)
                        {
                            // The card's failure text is copied to the page-level error, and the
                            // method returns before any binding is saved.
                            SetupErrorMessage = card.Message;
                            return;
                        }

                        // Takes the key name from whichever choice variant matches; an
                        // unrecognised variant yields an empty name.
                        string keyName = keyChoice switch
                        {
                            AiGatewayConnectService.SetupKeyChoice.Existing existing => existing.Name,
                            AiGatewayConnectService.SetupKeyChoice.CreateNew createNew => createNew.Name,
                            AiGatewayConnectService.SetupKeyChoice.CreateNewRouted routed => routed.Name,
                            _ => string.Empty
                        };
                        await SaveClientBindingAsync(result, card, keyName);

                        // Bundles everything needed to finish or retry this setup later.
                        var routedSetup = new SingleClientSetup(card, result, policy, modelChoice);
                        // Onboarding runs only when the card has an onboarding kind and the
                        // connect returned a token id; otherwise the setup completes as not
                        // succeeded with no outcome.
                        if (card.OnboardingKind.HasValue && !string.IsNullOrWhiteSpace(result.TokenId))
                        {
                            MarkOnboardingStarted(card);
                            string? model;
                            // Model choice order: a fixed model for one client kind, then the
                            // model the connect wrote, then the first model of an explicit list,
                            // then the first setup candidate. For example, with no written model
                            // and a list of "a" and "b", "a" is used.
                            if (card.ClientKind == daa.eqy.aAk())
                            {
                                model = daa.eqy.boF();
                            }
                            else if (!string.IsNullOrWhiteSpace(result.WrittenModel))
                            {
                                model = result.WrittenModel;
                            }
                            else if (modelChoice is AiGatewayConnectService.SetupModelChoice.ModelList list
                                     && list.Models != null && list.Models.Count > 0)
                            {
                                model = list.Models[0];
                            }
                            else
                            {
                                model = SetupModelCandidates.FirstOrDefault();
                            }

                            if (string.IsNullOrWhiteSpace(model))
                            {
                                SetupErrorMessage = daa.eqy.BMK();
                                // With no model to verify against, the setup is kept pending with
                                // a warning, so the routed retry branch can finish it later.
                                _pendingRoutedSetup = routedSetup;
                                card.SetMessage(SetupErrorMessage, AiClientMessageLevel.Warning);
                                return;
                            }

                            // This is set before verification, so it is already in place whether
                            // verification passes or fails.
                            _pendingRoutedSetup = routedSetup;
                            // The protocol depends on the same client-kind test that picked the
                            // fixed model.
                            var protocol = card.ClientKind == daa.eqy.aAk() ? daa.eqy.aHN() : daa.eqy.aHK();
                            if (!await VerifyOnboardingTokenAsync(result.TokenId, model, protocol))
                            {
                                CompleteClientSetup(routedSetup, false, _onboardingVerifier?.LastOutcome);
                                return;
                            }

                            ApplyClientResult(card, result, _onboardingVerifier.LastOutcome);
                            CompleteClientSetup(routedSetup, true, null);
                            return;
                        }

                        CompleteClientSetup(routedSetup, false, null);
                    }
                }
                catch (Exception ex)
                {
                    SetupErrorMessage = AdminErrorMessage(ex);
                    VelraNo.Utils.DebugLog.Log(daa.eqy.cZP() + ex.Message, daa.eqy.cZp(), daa.eqy.CWy());
                }
            }
            finally
            {
                // The outer finally clears the busy flag on every early return inside the try as
                // well as after exceptions.
                card.IsBusy = false;
            }
        }

        /// <summary>
        /// Runs the queued CLI verifications in order, stopping at the first failure.
        /// </summary>
        private async Task<bool> RunPendingCodexCliVerificationsAsync()
        {
            // The queue position lives in fields, so a later call resumes at the first operation
            // that has not succeeded. A missing queue counts as success.
            while (_pendingCodexCliVerificationOperations != null
                   && _pendingCodexCliVerificationIndex < _pendingCodexCliVerificationOperations.Count)
            {
                var operation = _pendingCodexCliVerificationOperations[_pendingCodexCliVerificationIndex];
                var outcome = await _onboardingVerifier.VerifyAsync(new AiGatewayOnboardingVerifyRequest
                {
                    TokenId = operation.TokenId,
                    Model = operation.Model,
                    Protocol = operation.Protocol,
                    PerformGeneration = true
                }, setupWriteLease.GetValueOrDefault());
                ApplyCompletionOutcome(outcome);
                // On failure the index is not advanced, so the failed operation is retried first
                // next time. For example, with three operations where the second fails, the index
                // stays at 1 and only the first outcome is recorded.
                if (!outcome.Succeeded)
                {
                    return false;
                }
                _pendingCodexCliVerificationOutcomes[operation.Key] = outcome;
                _pendingCodexCliVerificationIndex++;
            }
            return true;
        }

        /// <summary>
        /// Does nothing for a missing or busy card, or when the user declines the confirmation.
        /// </summary>
        private async Task RequestDisconnectAsync(AiGatewayClientCardViewModel card)
        {
            if (card == null || card.IsBusy) return;
            if (!await ConfirmDisconnectAsync(card)) return;
            await DisconnectClientAsync(card);
        }

        /// <summary>
        /// Refreshes the model list of every selected channel, then reloads the
        /// channel list. Failed channels are counted and reported together.
        /// </summary>
        private async Task RefreshSetupChannelModelsAsync()
        {
            // The selection is snapshotted, so changes made to it during the awaits below do not
            // affect this loop.
            var channelIds = _setupSelectedChannelIds.ToList();
            // The discovering flag acts as a re-entry guard, and an empty selection has nothing to
            // refresh.
            if (channelIds.Count == 0 || SetupIsDiscoveringModels) return;
            SetupIsDiscoveringModels = true;
            SetupErrorMessage = null;
            int failures = 0;
            try
            {
                try
                {
                    foreach (var channelId in channelIds)
                    {
                        try
                        {
                            // The returned models are discarded; fresh data comes from the channel
                            // reload after the loop.
                            await AiGatewayAdminClient.GetChannelModelsAsync(channelId, AiGatewayWriteGate.CaptureLease());
                        }
                        catch (Exception ex)
                        {
                            // One failing channel is counted and logged but does not stop the
                            // others. With three channels and one failure, the message is
                            // formatted with 1.
                            failures++;
                            VelraNo.Utils.DebugLog.Log(daa.eqy.cZQ() + channelId + daa.eqy.apG() + ex.Message, daa.eqy.cZq(), daa.eqy.CWy());
                        }
                    }

                    // If this reload throws, the outer catch replaces the error message, and any
                    // per-channel failure count is not reported.
                    var channels = await AiGatewayAdminClient.GetChannelsAsync();
                    _setupRoutingChannels = channels.Select(ToRoutingConnectChannel).ToList();
                    // Route rows and model candidates are rebuilt from the reloaded channels.
                    RebuildRouteRows();
                    RefreshModelCandidates();
                    if (failures > 0)
                    {
                        SetupErrorMessage = string.Format(Translate(daa.eqy.cZR()), failures);
                    }
                }
                catch (Exception ex)
                {
                    SetupErrorMessage = AdminErrorMessage(ex);
                    VelraNo.Utils.DebugLog.Log(daa.eqy.cZr() + ex.Message, daa.eqy.cZq(), daa.eqy.CWy());
                }
            }
            finally
            {
                SetupIsDiscoveringModels = false;
            }
        }

        /// <summary>
        /// Runs the disconnect and, on success, reconciles the client kind and drops its saved
        /// binding.
        /// </summary>
        private async Task DisconnectClientAsync(AiGatewayClientCardViewModel card)
        {
            card.IsBusy = true;
            card.SetMessage(null, AiClientMessageLevel.Neutral);
            try
            {
                try
                {
                    var result = await card.DisconnectAsync();
                    // A successful disconnect shows one of two texts, depending on whether
                    // anything was removed; a failure shows Detail or a generic translated text.
                    card.SetMessage(result.Success
                            ? (result.Removed
                                ? Translate(daa.eqy.aGO() + card.I18nPrefix + daa.eqy.cZs())
                                : Translate(daa.eqy.aGO() + card.I18nPrefix + daa.eqy.cZS()))
                            : result.Detail ?? Translate(daa.eqy.aqv()),
                        result.Success);
                    if (result.Success)
                    {
                        // If reconciliation throws, the outer catch runs, so the binding is not
                        // removed and the card is not refreshed.
                        await _connectService.ReconcileAfterTakeoverAsync(card.ClientKind);
                        try
                        {
                            // Settings are saved only when a binding for this client kind existed
                            // and was removed.
                            if (UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings.Remove(card.ClientKind))
                            {
                                UISettingsService.Instance.SaveSync();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure to save settings is only logged; the disconnect itself is
                            // still reported as successful.
                            VelraNo.Utils.DebugLog.Log(daa.eqy.cZT() + ex.Message, daa.eqy.cZt(), daa.eqy.CWy());
                        }
                    }
                    // The card is refreshed after both successful and unsuccessful disconnect
                    // results, but not after an exception.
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

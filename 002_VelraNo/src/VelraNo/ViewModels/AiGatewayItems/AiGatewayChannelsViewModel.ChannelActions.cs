/*
 * Handles the channel actions of the AI gateway channels view model: it completes an OAuth code
 * exchange and binds the new channel's first model, deletes a channel after confirmation,
 * discovers models for a new or edited channel, waits for or starts a capability probe, and reads
 * per-channel timeseries through a cache. Most actions set a busy flag, clear their error, call
 * AiGatewayAdminClient, and report failures through an error property and the debug log. They
 * reset the busy flag in finally. Steps that belong together share one lease from
 * AiGatewayWriteGate.CaptureLease. After a change on the server, the channel list is reloaded with
 * LoadChannelsAsync.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Helpers;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public partial class AiGatewayChannelsViewModel
    {
        /// <summary>
        /// Exchanges the pending OAuth state plus the entered code for a saved channel.
        /// </summary>
        private async Task SubmitOAuthCodeAsync()
        {
            // Both the pending state and the code must be non-blank. Otherwise only the error is
            // set, and no lease is captured or server call made.
            if (string.IsNullOrWhiteSpace(OAuthPendingState) || string.IsNullOrWhiteSpace(OAuthCode))
            {
                OAuthError = LanguageManager.GetTranslatedText("aigateway_oauth_code_required");
                return;
            }

            // One lease spans the whole OAuth submission.
            var writeLease = AiGatewayWriteGate.CaptureLease();
            // The same lease goes to the confirmation, the OAuth completion and the model binding.
            // If confirmation is declined, the method returns before the busy flag or any message
            // changes.
            if (!await ConfirmIfGatewayActiveAsync(writeLease))
            {
                return;
            }

            IsOAuthBusy = true;
            OAuthError = null;
            try
            {
                // When _pollOAuthResult is set, it replaces the admin client call, and that
                // delegate is not given the lease. The default lambda closes over writeLease.
                var completeOAuth = _pollOAuthResult
                    ?? ((state, code) => AiGatewayAdminClient.CompleteOAuthAsync(state, code, writeLease));
                // The blank check above backs the null-forgiving operator on the state. The code
                // is trimmed so that leading or trailing whitespace is not sent.
                var result = await completeOAuth(OAuthPendingState!, OAuthCode.Trim());
                // A result without a channel counts as failure. The panel stays open, and the
                // state and code are kept, so the same submission can be retried.
                if (result.Channel == null)
                {
                    OAuthError = LanguageManager.GetTranslatedText("aigateway_oauth_failed");
                    return;
                }

                OAuthSuccess = LanguageManager.GetTranslatedText("aigateway_oauth_success");
                IsOAuthPanelVisible = false;
                // Clearing the code and pending state on success means the guard at the top
                // rejects a repeat submit until a new exchange starts.
                OAuthCode = string.Empty;
                OAuthPendingState = null;
                LastCreatedChannelId = result.Channel.Id;
                LastCreatedChannelName = result.Channel.Name;

                // The list is reloaded before the model is bound, so the new channel already
                // appears even if the binding below fails.
                await LoadChannelsAsync();

                // Bind the channel's first advertised model.
                if (!await SetChannelModelsAsync(
                    result.Channel.Id,
                    result.Channel.Models?.FirstOrDefault(item => !string.IsNullOrWhiteSpace(item)),
                    NormalizeChannelType(result.Channel.ChannelType),
                    writeLease))
                {
                    // If the model binding fails, the destination is not applied, but the success
                    // message and the reloaded list stay in place.
                    return;
                }

                ApplyChannelDestination(result.Channel.Id, ChannelDestination);
            }
            catch (Exception ex)
            {
                // The ?? supplies English text when the translation lookup yields null. The
                // exception text goes only to the log, not to the UI.
                OAuthError = LanguageManager.GetTranslatedText("aigateway_oauth_failed")
                    ?? "Subscription authentication failed.";
                Utils.DebugLog.Log($"OAuth submission failed: {ex.Message}", "AiGatewayChannelsViewModel", LogLevel.Error);
            }
            finally
            {
                IsOAuthBusy = false;
            }
        }

        /// <summary>
        /// RelayCommand generates a command with a string parameter for this method, so the view
        /// passes the channel id as the command parameter.
        /// </summary>
        [RelayCommand]
        private async Task DeleteChannelAsync(string channelId)
        {
            var confirmed = await _dialogService.ShowConfirmation(
                LanguageManager.GetTranslatedText("aigateway_delete"),
                LanguageManager.GetTranslatedText("aigateway_channel_delete_confirm"),
                LanguageManager.GetTranslatedText("aigateway_delete"),
                true);

            // Anything other than an explicit true cancels the delete.
            if (confirmed != true)
            {
                return;
            }

            ErrorMessage = null;
            try
            {
                // If the delete throws, the reload is skipped and the raw exception message is
                // shown in ErrorMessage.
                await AiGatewayAdminClient.DeleteChannelAsync(channelId);
                await LoadChannelsAsync();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                Utils.DebugLog.Log($"Deleting AI channel {channelId} failed: {ex.Message}", "AiGatewayChannelsViewModel", LogLevel.Error);
            }
        }

        /// <summary>
        /// Takes a channel out of edit mode once its last selected model has been cleared.
        /// </summary>
        private async Task FinishEditIfModelsClearedAsync()
        {
            if (EditingChannel == null)
            {
                return;
            }

            // The id is copied before the await, so the check below uses the channel being edited
            // when the method started.
            var channelId = EditingChannel.Id;

            await OnChannelModelsChangedAsync(channelId);

            // All is also true when no channel has this id, so editing ends if the channel is no
            // longer in the list. Otherwise editing ends only when the matching channel has no
            // models.
            if (Channels.All(item => item.Id != channelId || item.HasNoModels))
            {
                IsEditingChannel = false;
            }
        }

        /// <summary>
        /// Auto-discovers the models the selected service exposes. Because this call happens before a
        /// channel exists, the request carries the form's base URL and key explicitly.
        /// </summary>
        [RelayCommand]
        private async Task DiscoverModelsAsync()
        {
            var provider = SelectedProvider?.Provider;
            if (provider == null)
            {
                return;
            }

            IsDiscovering = true;
            DiscoverError = null;

            try
            {
                // A blank base URL or key is sent as an empty string. Any other value is trimmed.
                var request = new TestChannelRequest
                {
                    ChannelType = provider.ChannelType,
                    BaseUrl = string.IsNullOrWhiteSpace(NewChannelBaseUrl) ? string.Empty : NewChannelBaseUrl.Trim(),
                    ApiKey = string.IsNullOrWhiteSpace(NewChannelApiKey) ? string.Empty : NewChannelApiKey.Trim()
                };

                var result = await AiGatewayAdminClient.DiscoverModelsAsync(request, AiGatewayWriteGate.CaptureLease());
                // Clearing happens on success and on failure, so a failed discovery leaves no
                // chips from an earlier run.
                DiscoveredModels.Clear();

                if (result.Success)
                {
                    // Blank ids are dropped, and the rest are sorted with the default string
                    // comparer. Each chip reports selection changes to OnModelsSelectionChanged.
                    foreach (var model in result.Models
                        .Select(m => m.Id)
                        .Where(id => !string.IsNullOrWhiteSpace(id))
                        .OrderBy(id => id))
                    {
                        DiscoveredModels.Add(new AiModelChipViewModel(model) { SelectionChanged = OnModelsSelectionChanged });
                    }
                }
                else
                {
                    // A server-supplied message takes precedence. The translated generic text is
                    // used only when that message is null or empty.
                    DiscoverError = string.IsNullOrEmpty(result.ErrorMessage)
                        ? LanguageManager.GetTranslatedText("aigateway_discover_failed")
                        : result.ErrorMessage;
                }

                // The count properties are raised by hand after every outcome, including failure,
                // so bound count labels match the collection.
                OnPropertyChanged(nameof(DiscoverCountNumber));
                OnPropertyChanged(nameof(DiscoverCountSuffix));
            }
            catch (Exception ex)
            {
                DiscoverError = ex.Message;
                Utils.DebugLog.Log($"Model discovery failed: {ex.Message}", "AiGatewayChannelsViewModel", LogLevel.Error);
            }
            finally
            {
                IsDiscovering = false;
            }
        }

        /// <summary>
        /// Reloads the models the edited channel can use, while keeping the ones it already selects
        /// selected.
        /// </summary>
        private async Task DiscoverEditModelsAsync()
        {
            if (string.IsNullOrEmpty(EditingChannelId))
            {
                return;
            }

            IsEditDiscovering = true;
            EditDiscoverError = null;

            try
            {
                var result = await AiGatewayAdminClient.GetChannelModelsAsync(
                    EditingChannelId,
                    AiGatewayWriteGate.CaptureLease());
                if (result.Success)
                {
                    // The selection is captured by name before the list is cleared, because the
                    // chips holding it are about to be replaced.
                    var selected = EditDiscoveredModels
                        .Where(model => model.IsSelected)
                        .Select(model => model.Name)
                        .ToHashSet();

                    // Union keeps selected models even when the server no longer lists them, and
                    // it removes duplicates. For example, with selected {"a"} and a server list of
                    // ["b","a",""], the blank id is dropped and the result is a, b, with a
                    // selected.
                    var models = result.Models
                        .Select(m => m.Id)
                        .Where(id => !string.IsNullOrWhiteSpace(id))
                        .Union(selected)
                        .OrderBy(id => id);

                    // On failure, this branch is not reached and the existing chips stay, unlike
                    // new-channel discovery.
                    EditDiscoveredModels.Clear();
                    foreach (var model in models)
                    {
                        EditDiscoveredModels.Add(new AiModelChipViewModel(model)
                        {
                            IsSelected = selected.Contains(model),
                            SelectionChanged = OnEditModelsSelectionChanged
                        });
                    }
                }
                else
                {
                    EditDiscoverError = string.IsNullOrEmpty(result.ErrorMessage)
                        ? LanguageManager.GetTranslatedText("aigateway_discover_failed")
                        : result.ErrorMessage;
                }

                OnPropertyChanged(nameof(EditDiscoverCountNumber));
                OnPropertyChanged(nameof(EditDiscoverCountSuffix));
            }
            catch (Exception ex)
            {
                EditDiscoverError = ex.Message;
                Utils.DebugLog.Log($"Edit model discovery failed for {EditingChannelId}: {ex.Message}", "AiGatewayChannelsViewModel", LogLevel.Error);
            }
            finally
            {
                IsEditDiscovering = false;
            }
        }

        /// <summary>
        /// Waits for a running capability probe to finish, then probes once if neither a result nor an
        /// error is known yet.
        /// </summary>
        private async Task ProbeGatewayCapabilitiesIfNeededAsync()
        {
            // When no probe is running, any leftover cancellation source is cancelled. A running
            // probe is left to finish.
            if (!IsCapabilityProbing)
            {
                _capabilityProbeCts?.Cancel();
            }

            // Polls every 100 ms with no timeout, for as long as the flag stays set.
            while (IsCapabilityProbing)
            {
                await Task.Delay(100);
            }

            if (CapabilityProbe == null && !HasCapabilityProbeError)
            {
                // Probes only when neither a result nor an error is known. It passes
                // CancellationToken.None, so no token given here can stop the probe.
                await ProbeGatewayCapabilitiesAsync(CancellationToken.None);
            }
        }

        /// <summary>
        /// Reads the probe's timeseries, cached per channel per time window.
        /// </summary>
        private async Task<AiChannelTimeseries?> FetchProbeTimeseriesAsync(string channelId, string rangeKey, int bucketSeconds)
        {
            // The cache is created on first use. The key is channel and range only, so a later
            // call with the same range but a different bucketSeconds returns the first cached
            // payload.
            _timeseriesCache ??= new System.Collections.Generic.Dictionary<(string, string), AiChannelTimeseries>();
            var key = (channelId, rangeKey);

            if (_timeseriesCache.TryGetValue(key, out var cached))
            {
                return cached;
            }

            var payload = await AiGatewayAdminClient.GetChannelTimeseriesAsync(channelId, rangeKey, bucketSeconds);

            // Null payloads are not cached, so the next call for that key asks the server again.
            // Stored entries are never removed in this method.
            if (payload != null)
            {
                _timeseriesCache[key] = payload;
            }

            return payload;
        }
    }
}

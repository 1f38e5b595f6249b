/*
 * Loads and refreshes an AI gateway admin page's data. It covers channels, allowances, the
 * subscription accounts that decide projection channels, per-channel key consumer counts, the
 * usage ledger and the channel trend. LoadChannelsAsync is the main entry point. It rebuilds the
 * channel list, then in sequence loads consumer counts, model pricing and subscription accounts.
 * Loading subscription accounts then loads the ledger, and the ledger then loads the trend. Each
 * fetch uses an injected delegate field when one is set and otherwise falls back to the matching
 * AiGatewayAdminClient call. Failures are logged with only the exception type name or message, and
 * the page is left with empty or null data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public partial class AiGatewayChannelsViewModel : ViewModelBase
    {
        private async Task BeginDestinationDraftAsync(string channelId)
        {
            // Any earlier error is cleared first, so a missing destination view model shows only
            // the message set below.
            ErrorMessage = null;

            if (IsClientDestination)
            {
                if (DestinationClientsViewModel is null)
                {
                    ErrorMessage = LanguageManager.GetTranslatedText(daa.eqy.aqv());
                    return;
                }

                // The initializing flag is reset in the finally block, so it is cleared even when
                // BeginDraftAsync throws.
                IsDestinationDraftInitializing = true;
                try
                {
                    await DestinationClientsViewModel.BeginDraftAsync(channelId);
                }
                finally
                {
                    IsDestinationDraftInitializing = false;
                }
                return;
            }

            if (DestinationProjectViewModel is null)
            {
                ErrorMessage = LanguageManager.GetTranslatedText(daa.eqy.aqv());
                return;
            }

            // Unlike the client branch, the project branch starts the draft synchronously and sets
            // no initializing flag.
            DestinationProjectViewModel.BeginDraft(channelId);
        }

        private async Task LoadAllowancesAsync()
        {
            // The state moves from Loading to either Loaded or Error. On failure the allowances
            // become an empty list rather than null, so readers never see a null list after a
            // load.
            AllowanceState = AllowanceLoadState.Loading;

            try
            {
                Func<Task<List<AiAllowance>>> fetchAllowances = _listAllowances ?? AiGatewayAdminClient.GetAllowancesAsync;
                var allowances = await fetchAllowances();
                _allowances = allowances;
                AllowanceState = AllowanceLoadState.Loaded;
            }
            catch (Exception ex)
            {
                _allowances = new List<AiAllowance>();
                AllowanceState = AllowanceLoadState.Error;
                DebugLog.Log(string.Concat(daa.eqy.cyh(), ex.GetType().Name), daa.eqy.cyI(), daa.eqy.cyA());
            }

            // The property-changed notifications run on both the success and failure paths.
            OnPropertyChanged(daa.eqy.wh());
            RaiseChannelLocalProperties();
        }

        private async Task LoadSubscriptionAccountsAsync()
        {
            try
            {
                Func<Task<List<SubscriptionAccount>>> fetchAccounts = _subscriptionSelection ?? AiGatewayAdminClient.GetSubscriptionAccountsAsync;
                var accounts = await fetchAccounts();
                _subscriptionAccounts = accounts;
                foreach (var channelId in AiGatewayCardEntryExpander.ProjectionChannelIds(accounts))
                {
                    _projectionChannelIds.Add(channelId);
                }
            }
            catch (Exception ex)
            {
                // On failure the accounts are set to null instead of an empty list. Projection
                // channel ids already added are left in place.
                _subscriptionAccounts = null;
                DebugLog.Log(string.Concat(daa.eqy.cyi(), ex.GetType().Name), daa.eqy.cyJ(), daa.eqy.cyA());
            }

            // The ledger, and through it the trend, is reloaded whether or not the account fetch
            // succeeded.
            await LoadLedgerAsync();
            RaiseChannelLocalProperties();
        }

        private async Task LoadChannelTrendAsync()
        {
            Func<string, int, string, string, Task<AiChannelTimeseries>> fetchTimeseries = _getChannelTimeseries ?? FetchTimeseriesFromAdminAsync;
            await _trend.LoadAsync(LedgerRange, fetchTimeseries, AiGatewayAdminClient.LocalUtcOffsetMinutes());
        }

        [RelayCommand]
        private async Task LoadChannelsAsync()
        {
            IsLoading = true;
            ErrorMessage = null;
            // The detail and the ledger are reset before the fetch, so a failed load does not
            // leave stale data from an earlier load.
            _channelDetail = null;
            _ledger.Clear();

            try
            {
                try
                {
                    var channels = await AiGatewayAdminClient.GetChannelsAsync();
                    _channelsSource = channels;
                    Channels.Clear();
                    foreach (var channel in channels)
                    {
                        // Each channel gets its own timeseries view model, keyed by the channel id
                        // and using FetchProbeTimeseriesAsync to load its data. LastProbeDetail
                        // falls back to LastHealthCheckError when the channel has no probe detail.
                        Channels.Add(new AiChannelViewModel
                        {
                            Id = channel.Id,
                            Name = channel.Name,
                            ChannelType = channel.ChannelType,
                            BaseUrl = channel.BaseUrl,
                            Priority = channel.Priority,
                            Weight = channel.Weight,
                            HealthStatus = channel.HealthStatus,
                            DerivedStatus = channel.DerivedStatus,
                            IsEnabled = channel.Enabled,
                            Models = channel.Models,
                            Description = channel.Description,
                            HasApiKey = channel.HasApiKey,
                            CreatedAt = channel.CreatedAt,
                            RateMultiplier = channel.RateMultiplier,
                            BillingStructure = channel.BillingStructure,
                            BalanceSource = channel.BalanceSource,
                            OssBillingKind = channel.OssBillingKind,
                            SubscriptionExpiresAt = channel.SubscriptionExpiresAt,
                            CachedBalanceUsd = channel.CachedBalanceUsd,
                            BalanceUpdatedAt = channel.BalanceUpdatedAt,
                            QuotaType = channel.QuotaType,
                            QuotaLimit = channel.QuotaLimit,
                            QuotaUsed = channel.QuotaUsed,
                            QuotaPeriod = channel.QuotaPeriod,
                            LastHealthCheckAt = channel.LastHealthCheckAt,
                            DetectedProtocols = channel.DetectedProtocols,
                            UpstreamKind = channel.UpstreamKind,
                            LastHealthCheckError = channel.LastHealthCheckError,
                            LastProbeDetail = channel.LastProbeDetail ?? channel.LastHealthCheckError,
                            Timeseries = new AiGatewayChannelTimeseriesViewModel(channel.Id)
                            {
                                LoadClient = FetchProbeTimeseriesAsync
                            }
                        });
                    }
                    // Card entries are rebuilt only after Channels is fully populated.
                    RebuildCardEntries();
                }
                catch (Exception ex)
                {
                    Channels.Clear();
                    _channelsSource = new List<AiChannel>();
                    CardEntries.Clear();
                    // Exceptions marked IsSilentForSubPage are still logged and still clear the
                    // lists, but they leave ErrorMessage null.
                    if (ex is not AiGatewayAdminException { IsSilentForSubPage: true })
                    {
                        ErrorMessage = ex.Message;
                    }
                    DebugLog.Log(string.Concat(daa.eqy.cyj(), ex.Message), daa.eqy.cyK(), daa.eqy.cyA());
                }
            }
            finally
            {
                IsLoading = false;
                // HasChannels is computed in the finally block, so it becomes false after a failed
                // load because Channels was cleared.
                HasChannels = Channels.Count > 0;
                RaiseChannelLocalProperties();
            }

            // The follow-up loads run after the finally block, so they run even when the channel
            // fetch failed. With no channels, the consumer count step returns at once.
            await LoadKeyConsumerCountsAsync();
            await RefreshModelPricingForCurrentChannelAsync();
            await LoadSubscriptionAccountsAsync();
        }

        private async Task LoadKeyConsumerCountsAsync()
        {
            if (Channels.Count == 0)
            {
                return;
            }

            List<TokenInfo> keys;
            try
            {
                Func<Task<List<TokenInfo>>> fetchKeys = _listTokens ?? AiGatewayAdminClient.GetKeysAsync;
                keys = await fetchKeys();
            }
            catch (Exception ex)
            {
                // If the key fetch fails, every channel shows zero consumers rather than keeping
                // counts from an earlier load.
                foreach (var channel in Channels)
                {
                    channel.ConsumerCount = 0;
                }
                DebugLog.Log(string.Concat(daa.eqy.cyk(), ex.GetType().Name), daa.eqy.cyL(), daa.eqy.cyA());
                return;
            }

            // A key with null AllowedChannels is treated as an empty list, so it counts toward no
            // channel. For example, keys allowing [a,b], [a] and null give channel a a count of 2
            // and channel b a count of 1.
            var keyChannelIds = keys.Select(key => key.AllowedChannels ?? new List<string>()).ToList();
            foreach (var channel in Channels)
            {
                channel.ConsumerCount = keyChannelIds.Count(ids => ids.Contains(channel.Id));
            }
        }

        [RelayCommand]
        private async Task LoadLedgerAsync()
        {
            Func<AiUsageQuery, Task<List<UsageStat>>> fetchUsage = _queryUsage ?? AiGatewayAdminClient.GetUsageAsync;
            Func<DateTimeOffset> clock = _utcNow ?? (() => DateTimeOffset.Now);
            // The time is read once and shared by both ledger loads, so the selected range and the
            // total are computed against the same instant.
            var now = clock();

            await _ledger.LoadAsync(LedgerRange, fetchUsage, now);
            // The selected range is always loaded. The Total range is loaded as well only when a
            // different range is selected, so Total is never fetched twice.
            if (LedgerRange != AiGatewayLedgerRange.Total)
            {
                await _ledger.LoadAsync(AiGatewayLedgerRange.Total, fetchUsage, now);
            }

            await LoadChannelTrendAsync();
        }
    }
}

/*
 * Builds and edits the channel cards for the AI gateway page in this part of the view model.
 * RebuildCardEntries joins the source channels, subscription accounts, allowances, the ledger for
 * the selected range and the trend series into a new CardEntries collection.
 * ApplyAllowanceToMatchingChannels copies allowances onto each channel row and then rebuilds the
 * cards. OpenEditChannel loads one channel into the Edit* fields and resets model pricing state.
 * The write-gate helpers turn a block reason into an error message plus a gate prompt and return
 * false. ResetProviderPicker refills the provider groups and clears the search state.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.JavaScript;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text.Json;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Web;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Data.Sqlite;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Views;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public partial class AiGatewayChannelsViewModel : ViewModelBase
    {
        /// <summary>
        /// Reads and replaces the delegate in _getChannelTimeseries; its arguments follow
        /// FetchTimeseriesFromAdminAsync: period, limit, metric, then channel id.
        /// </summary>
        internal Func<string, int, string, string, Task<AiChannelTimeseries>> TimeseriesFetcher
        {
            get => _getChannelTimeseries;
            set => _getChannelTimeseries = value;
        }

        /// <summary>
        /// Recomputed from LedgerRangeIndex on every read, so it always matches the current index.
        /// </summary>
        public AiGatewayLedgerRange LedgerRange => AiGatewayLedgerRanges.FromIndex(LedgerRangeIndex);

        public string LedgerRangeLabel => LanguageManager.GetTranslatedText(AiGatewayLedgerRanges.LabelKey(LedgerRange));

        private static Task<AiChannelTimeseries> FetchTimeseriesFromAdminAsync(string period, int limit, string metric, string channelId)
        {
            return AiGatewayAdminClient.GetUsageTimeseriesAsync(period, limit, metric, channelId);
        }

        /// <summary>
        /// ToDictionary throws on a duplicate channel Id, so Ids in Channels must be unique under
        /// ordinal comparison.
        /// </summary>
        private void RebuildCardEntries()
        {
            var channelById = Channels.ToDictionary(c => c.Id, StringComparer.Ordinal);
            // A null account list is passed as empty, and a channel id missing from Channels
            // reports a consumer count of 0.
            var entries = AiGatewayCardEntryAssembler.Build(
                _channelsSource,
                _subscriptionAccounts ?? new List<SubscriptionAccount>(),
                _projectionChannelIds,
                _allowances,
                _ledger.Get(LedgerRange),
                _ledger.Lifetime,
                id => channelById.GetValueOrDefault(id)?.ConsumerCount ?? 0,
                _trend.Series);
            // Entries with no matching channel keep a null ChannelRow, which makes OpenCardEntry
            // navigate instead of opening the editor.
            foreach (var entry in entries)
            {
                entry.ChannelRow = channelById.GetValueOrDefault(entry.Id);
            }
            // The collection is replaced rather than edited in place, so bindings see one new
            // list.
            CardEntries = new ObservableCollection<AiGatewayChannelItem>(entries);
            RaiseChannelLocalProperties();
            RaiseChannelLocalProperties();
        }

        private void ApplyAllowanceToMatchingChannels()
        {
            // With no channels, only the property notifications run and the cards are not rebuilt.
            if (Channels.Count == 0) { RaiseChannelLocalProperties(); return; }

            // Blank ResourceIds are skipped; for example, allowances for "a", "a" and "b" group as
            // a to two items and b to one.
            var allowanceGroups = _allowances
                .Where(a => !string.IsNullOrWhiteSpace(a.ResourceId))
                .GroupBy(a => a.ResourceId)
                .ToDictionary(g => g.Key, g => g.ToList());

            foreach (var row in Channels)
            {
                // A channel with no allowances gets an empty list, so its windows are cleared and
                // all four allowance slots become null.
                var list = allowanceGroups.GetValueOrDefault(row.Id) ?? new List<AiAllowance>();
                row.AllowanceWindows.Clear();
                foreach (var a in list)
                {
                    row.AllowanceWindows.Add(a);
                }
                // Each slot takes the first match in the original allowance order; the primary
                // card slot takes the first allowance of any kind, and the trusted slot takes the
                // first one that is not estimated.
                row.BalanceAllowance = list.FirstOrDefault(IsBalanceAllowance);
                row.QuotaAllowance = list.FirstOrDefault(IsQuotaAllowance);
                row.PrimaryCardAllowance = list.FirstOrDefault();
                row.PrimaryTrustedAllowance = list.FirstOrDefault(a => !a.IsEstimated);
            }

            // Cards are rebuilt after the rows change so each entry attaches a row that already
            // carries the new allowance values.
            RebuildCardEntries();
            RaiseChannelLocalProperties();
        }

        [RelayCommand]
        private void OpenCardEntry(AiGatewayChannelItem entry)
        {
            if (entry is null) return;

            // Only a channel entry with a live row opens the editor; every other entry falls
            // through to the subscription accounts page.
            if (entry.IsChannelEntry)
            {
                var channel = entry.ChannelRow;
                if (channel is not null)
                {
                    OpenEditChannelCommand.Execute(channel);
                    return;
                }
            }
            NavigateRequest?.Invoke(AiGatewaySubPage.SubscriptionAccounts);
        }

        [RelayCommand]
        private Task RefreshEditStatusAsync()
        {
            // Does nothing when no channel is being edited.
            if (EditingChannel is not null)
            {
                return RefreshChannelStatusAsync(EditingChannel);
            }
            return Task.CompletedTask;
        }

        [RelayCommand]
        private void OpenEditChannel(AiChannelViewModel channel)
        {
            if (channel is null) return;

            // When login is required, a login dialog is sent with this view model held weakly as
            // owner, and the edit fields stay unchanged.
            if (AiGatewayUiSafety.IsLoginRequired)
            {
                var messenger = WeakReferenceMessenger.Default;
                var message = new VelraNo.Messages.DialogMessage { Owner = new WeakReference(this), View = new LoginView() };
                messenger.Send(message);
                return;
            }

            IsAddingChannel = false;
            EditingChannelId = channel.Id;
            EditingChannel = channel;
            EditingChannelType = channel.ChannelType;
            EditAdvancedSettingsExpanded = false;
            EditName = channel.Name;
            // The API key field starts empty instead of being copied from the channel.
            EditApiKey = string.Empty;
            EditBaseUrl = channel.BaseUrl ?? string.Empty;
            EditPriority = channel.Priority;
            EditWeight = channel.Weight;
            EditEnabled = channel.IsEnabled;
            EditDiscoveredModels.Clear();
            // Duplicates are removed and the names are sorted, so ["b","a","b"] becomes chips a
            // and b, both selected.
            var models = (channel.Models ?? new List<string>())
                .Distinct()
                .OrderBy(m => m)
                .ToList();
            foreach (var model in models)
            {
                EditDiscoveredModels.Add(new AiModelChipViewModel(model)
                {
                    IsSelected = true,
                    SelectionChanged = OnEditModelsSelectionChanged
                });
            }
            // A channel with no models starts in use-all-models mode.
            EditUseAllModels = models.Count == 0;
            EditModelsManual = string.Empty;
            EditDiscoverError = null;
            OnPropertyChanged("");
            OnPropertyChanged("");
            EditRateMultiplier = channel.RateMultiplier;
            EditBillingStructure = channel.BillingStructure ?? "";
            EditBalanceSource = channel.BalanceSource ?? "";
            EditOssBillingKind = channel.OssBillingKind ?? "";
            EditSubscriptionExpiresAt = channel.SubscriptionExpiresAt ?? string.Empty;
            EditQuotaType = channel.QuotaType ?? "";
            // In the dividing branch, a stored limit of 5000000 shows as 5; otherwise the limit is
            // used as stored, or 0 when absent.
            EditQuotaLimitUsd = channel.QuotaType == "" && channel.QuotaLimit.HasValue
                ? channel.QuotaLimit.Value / 1e6
                : channel.QuotaLimit ?? 0d;
            EditQuotaPeriod = channel.QuotaPeriod ?? "";
            EditShowBalance = channel.CachedBalanceUsd.HasValue;
            EditBalanceDisplay = channel.CachedBalanceUsd.HasValue
                ? string.Format(CultureInfo.InvariantCulture, "", channel.CachedBalanceUsd.Value)
                : "";
            EditShowBalanceUpdatedAt = !string.IsNullOrEmpty(channel.BalanceUpdatedAt);
            EditBalanceUpdatedAtDisplay = channel.BalanceUpdatedAt ?? string.Empty;
            // The snapshot is taken after the conversion above, so it holds the displayed value,
            // not the raw QuotaLimit.
            _savedQuotaType = EditQuotaType;
            _savedQuotaLimitUsd = EditQuotaLimitUsd;
            _savedQuotaPeriod = EditQuotaPeriod;
            // ShowModelPricingSection depends on this flag and on EditingChannelId, which is set
            // earlier in this method.
            IsEditingChannel = true;
            ResetModelPricingState();
            // Invoked without await.
            RefreshModelPricingForCurrentChannelAsync();
        }

        [RelayCommand]
        private void CancelEditChannel()
        {
            // The other Edit* fields keep their values until the next OpenEditChannel overwrites
            // them.
            IsEditingChannel = false;
            ResetModelPricingState();
        }

        private IEnumerable<string> ParseManualModels()
        {
            // Trims each entry and drops empty ones, so " a, ,b " yields "a" and "b".
            return (EditModelsManual ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        public ObservableCollection<AiModelPricingRowViewModel> ModelPricingRows => _modelPricingRows;

        /// <summary>
        /// Stays false until a load has finished, so an empty list before loading is not reported
        /// as empty.
        /// </summary>
        public bool ModelPricingListIsEmpty => ModelPricingLoaded && ModelPricingRows.Count == 0;

        public bool ModelPricingHasError => !string.IsNullOrEmpty(ModelPricingError);

        public bool HasModelPricingNotice => !string.IsNullOrEmpty(ModelPricingNotice);

        public bool HasUnpricedModels => ModelPricingUnpricedCount > 0;

        public string ModelPricingUnpricedSummary =>
            string.Format(LanguageManager.GetTranslatedText(""), ModelPricingUnpricedCount);

        public bool ShowModelPricingSection => IsEditingChannel && !string.IsNullOrEmpty(EditingChannelId);

        internal Func<string, Task<AiChannelModelPricing>> ModelPricingLoader
        {
            get => _getChannelModelPricing;
            set => _getChannelModelPricing = value;
        }

        internal Func<CreateAiPricingRequest, AiGatewayWriteGate.Lease, Task<AiPricingDetail>> CreatePricingHandler
        {
            get => _createPricing;
            set => _createPricing = value;
        }

        internal Func<string, UpdateAiPricingRequest, AiGatewayWriteGate.Lease, Task<AiPricingDetail>> UpdatePricingHandler
        {
            get => _updatePricing;
            set => _updatePricing = value;
        }

        /// <summary>
        /// ModelPricingHasError is computed, so a change notification is raised for it explicitly
        /// after the error is cleared.
        /// </summary>
        private void ResetModelPricingState()
        {
            ModelPricingRows.Clear();
            ModelPricingError = null;
            ModelPricingNotice = null;
            ModelPricingUnpricedCount = 0;
            ModelPricingLoaded = false;
            IsModelPricingLoading = false;
            OnPropertyChanged(nameof(ModelPricingHasError));
        }

        /// <summary>
        /// The login check runs first; otherwise the expansion flag is true only when the VIP gate
        /// is not allowed and there are already three or more channels. For example, two channels
        /// give false and three give true.
        /// </summary>
        private bool CheckChannelExpansionGate()
        {
            if (AiGatewayUiSafety.IsLoginRequired)
            {
                return ApplyWriteGate(AiGatewayWriteBlockReason.LoginRequired, null);
            }
            return ApplyWriteGate(
                AiGatewayWriteGate.EvaluateExpansion(false, true, !AiGatewayUiSafety.IsVipGateAllowed && !(Channels.Count < 3)),
                "");
        }

        private bool CheckLease(AiGatewayWriteGate.Lease lease)
        {
            // Evaluates the lease with all three flags false and produces the same result as
            // CheckLeaseAfterAwait.
            return ApplyWriteGate(AiGatewayWriteGate.EvaluateLease(lease, false, false, false), null);
        }

        private bool CheckLeaseAfterAwait(AiGatewayWriteGate.Lease lease)
        {
            return ApplyWriteGate(AiGatewayWriteGate.EvaluateLease(lease, false, false, false), null);
        }

        /// <summary>
        /// None passes. A quota block with a non-null key shows that key's translation; any other
        /// block shows the prompt's own text. The prompt is always sent before returning false.
        /// </summary>
        private bool ApplyWriteGate(AiGatewayWriteBlockReason reason, string? quotaMessageKey = null)
        {
            if (reason == AiGatewayWriteBlockReason.None)
            {
                return true;
            }
            ErrorMessage = reason == AiGatewayWriteBlockReason.QuotaReached && quotaMessageKey != null
                ? LanguageManager.GetTranslatedText(quotaMessageKey)
                : AiGatewayGatePrompt.Text(reason);
            AiGatewayGatePrompt.Send(reason, this, WizardViewFactory);
            return false;
        }

        private void ResetProviderPickerCore()
        {
            // Each of the five groups is refilled from its provider list before the search text is
            // cleared and the search state is recomputed.
            FillProviders(MainstreamProviders, AiGatewayProvider.Mainstream);
            FillProviders(CodingPlanProviders, AiGatewayProvider.CodingPlan);
            FillProviders(ChinaProviders, AiGatewayProvider.China);
            FillProviders(LocalProviders, AiGatewayProvider.Local);
            FillProviders(CustomProviders, AiGatewayProvider.Custom);
            ProviderSearchText = null;
            RefreshProviderSearchState();
            ChannelCreatedQuotaFailed = null;
        }

        internal void ResetProviderPicker()
        {
            ResetProviderPickerCore();
        }

        private static void FillProviders(ObservableCollection<AiGatewayProviderItemViewModel> target, IReadOnlyList<AiGatewayProvider> providers)
        {
            // Clearing first keeps repeated resets from adding duplicate items.
            target.Clear();
            foreach (var provider in providers)
            {
                target.Add(new AiGatewayProviderItemViewModel(provider));
            }
        }
    }
}

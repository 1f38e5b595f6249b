/*
 * Channel-editor operations for the AI gateway admin view model: loading model pricing for the
 * open channel, stamping provider cards with OAuth metadata, resetting the add-channel wizard,
 * opening a channel by id, probing a saved channel's models, refreshing its balance, and
 * refreshing the channel list and trace ledger. EditingChannelId selects the channel for pricing
 * and balance calls, and the Channels collection is rebuilt through LoadChannelsAsync or updated
 * in place. Most failures are logged or turned into a message rather than rethrown. Each loading
 * flag is cleared in a finally block.
 */
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.Models;
using VelraNo.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
  // Reloads the model pricing table for the channel open in the editor. A response that
  // belongs to a different channel than the one requested is discarded, and the table
  // stays not-loaded.
  private async Task RefreshModelPricingForCurrentChannelAsync()
  {
    // The id is captured before any await so the response can be checked against the channel that
    // was asked for. Rows and messages are cleared first so data from a previous channel never
    // shows during the load.
    string? expected = EditingChannelId;
    ModelPricingRows.Clear();
    ModelPricingError = null;
    ModelPricingNotice = null;
    ModelPricingUnpricedCount = 0;
    if (string.IsNullOrEmpty(expected)) {
      ModelPricingLoaded = false;
      return;
    }
    IsModelPricingLoading = true;
    try {
      // An injected delegate, when set, replaces the static admin client call.
      var loadPricing = _getChannelModelPricing ?? AiGatewayAdminClient.GetChannelModelPricingAsync;
      var pricing = await loadPricing(expected);
      // The comparison is ordinal, so ids that differ only in case count as a mismatch. The
      // finally block still runs on this early return.
      if (!string.Equals(pricing.ChannelId, expected, System.StringComparison.Ordinal)) {
        DebugLog.Log($"Dropping model pricing response for channel {pricing.ChannelId}: superseded, editor now expects {expected}.", nameof(RefreshModelPricingForCurrentChannelAsync));
        return;
      }
      foreach (var m in AiGatewayModelPricingPresentation.SortForDisplay(pricing.Models)) {
        ModelPricingRows.Add(new AiModelPricingRowViewModel(expected!, pricing.Provider, m));
      }
      // The attention count is taken from the unsorted server list, not from the display-sorted
      // rows.
      ModelPricingUnpricedCount = AiGatewayModelPricingPresentation.CountNeedingAttention(pricing.Models);
      ModelPricingLoaded = true;
    }
    catch (System.Exception ex) {
      ModelPricingError = AiGatewayAdminException.ResolveSubPageMessage(
        ex, LanguageManager.GetTranslatedText("ai.requestFailed"));
      ModelPricingLoaded = false;
      DebugLog.Log($"Model pricing load failed for channel {expected}: {ex.GetType().Name}",
        nameof(RefreshModelPricingForCurrentChannelAsync));
    }
    finally {
      IsModelPricingLoading = false;
      // Raised on every path, because the footer depends on the loaded flag, the error and the
      // count set above.
      OnPropertyChanged(nameof(ModelPricingFooterText));
    }
  }

  // Fetches the OAuth provider catalog and stamps each provider card with its metadata.
  // A catalog failure is logged and ignored.
  private async Task LoadOAuthResolutionAsync()
  {
    try {
      // The dictionary matches ids case-insensitively. ToDictionary throws on two ids that are
      // equal under that comparer; the catch below then logs it, and no card is stamped.
      var byType = (await AiGatewayAdminClient.GetOAuthProvidersAsync())
        .ToDictionary(p => p.Id, StringComparer.OrdinalIgnoreCase);
      foreach (AiGatewayProviderItemViewModel p in GetProviderCollections())
      {
        // When no provider matches the card's channel type, op stays null and null is passed on.
        byType.TryGetValue(p.Provider.ChannelType, out OAuthProvider? op);
        p.ApplyOAuthMetadata(op);
      }
    }
    catch (System.Exception ex) {
      DebugLog.Log($"Failed to load OAuth providers: {ex.Message}", nameof(LoadOAuthResolutionAsync));
    }
  }

  /// <summary>
  /// The toolkit generates StartAddingChannelCommand from this method.
  /// </summary>
  [RelayCommand]
  private async Task StartAddingChannelAsync()
  {
    // If the current editor cannot be left, nothing below is reset.
    if (!CanLeaveCurrentEditor()) {
      return;
    }
    IsEditingChannel = false;
    IsChannelCreatedBannerVisible = false;
    WizardStep = 0;
    ChannelDestination = AiGatewayProjectDetailDestinations.Default;
    WorkflowProjectReceipt = null;
    WorkflowClientReceipt = null;
    WorkflowReceiptSummary = null;
    LastCreatedChannelId = null;
    LastCreatedChannelName = null;
    _lastCreatedUsedManualGateway = false;
    ResetProviderPicker();
    SelectedProvider = null;
    IsChinaRegion = true;
    NewChannelName = string.Empty;
    NewChannelApiKey = string.Empty;
    NewChannelBaseUrl = string.Empty;
    NewChannelModelsManual = string.Empty;
    // New channels start with all models enabled, priority 10, weight 1 and a rate multiplier of
    // 1.0.
    NewChannelUseAllModels = true;
    NewChannelPriority = 10;
    NewChannelWeight = 1;
    NewChannelRateMultiplier = 1.0;
    NewChannelBillingStructure = PresetOption.BillingStructureUsageValue;
    NewChannelSubscriptionExpiresAt = string.Empty;
    NewChannelBalanceSource = PresetOption.BalanceSourceOpenDataManual;
    NewChannelOssBillingKind = PresetOption.OssBillingKindCodingPlan;
    NewChannelQuotaType = PresetOption.QuotaTypeNone;
    NewChannelQuotaLimitUsd = 0;
    NewChannelQuotaPeriod = PresetOption.QuotaPeriodLifetimeValue;
    DiscoverError = null;
    TestResult = null;
    DiscoveredModels.Clear();
    OnPropertyChanged(nameof(IsOssBillingKindPresetSelectable));
    OnPropertyChanged(nameof(IsOssBillingKindPickerEnabled));
    RefreshWizardState();
    RefreshWizardState();
    RefreshWizardState();
    // The editor opens only after every field is reset. The OAuth catalog load is awaited last, so
    // provider metadata can arrive after the wizard is visible.
    IsAddingChannel = true;
    await LoadOAuthResolutionAsync();
  }

  public async Task<bool> EnsureEditorStateCurrentAsync()
  {
    await EnsureTypedOnboardingNotLeasingAsync();
    return IsAddingChannel;
  }

  // Reloads the channel list and opens the channel with the given id in the editor.
  internal async Task<bool> OpenChannelByIdAsync(string channelId)
  {
    if (string.IsNullOrWhiteSpace(channelId)) {
      return false;
    }
    // The list is reloaded first so the lookup sees current server data. Ids are matched with
    // ordinal string equality.
    await LoadChannelsAsync();
    var channel = Channels.FirstOrDefault(c => c.Id == channelId);
    if (channel == null) {
      return false;
    }
    OpenEditChannel(channel);
    // Returns the editing flag rather than true, so callers learn whether OpenEditChannel actually
    // entered edit mode.
    return IsEditingChannel;
  }

  private async Task ProbeChannelModelsAsync(AiGatewayWriteGate.Lease lease, string? channelId)
  {
    if (string.IsNullOrEmpty(channelId)) {
      return;
    }
    try {
      // The override receives only the id, so the lease is used only by the default client call.
      var probe = _modelProbeOverride ?? (id => AiGatewayAdminClient.ProbeSavedChannelAsync(id, lease));
      await probe(channelId);
    }
    catch (System.Exception ex) {
      DebugLog.Log($"Model probe failed for channel {channelId}: {ex.GetType().Name}",
        nameof(ProbeChannelModelsAsync));
    }
  }

  private async Task RefreshBalanceAsync()
  {
    IsRefreshingBalance = true;
    // The previous error is cleared so a successful refresh leaves none showing.
    ErrorMessage = null;
    try {
      var refreshed = await AiGatewayAdminClient.RefreshBalanceAsync(
        EditingChannelId, AiGatewayWriteGate.CaptureLease());
      EditShowBalance = refreshed.CachedBalanceUsd != null;
      // A null cached balance shows the translated unsupported text. Otherwise the value is
      // formatted into the translated template with invariant culture.
      EditBalanceDisplay = refreshed.CachedBalanceUsd != null
        ? string.Format(CultureInfo.InvariantCulture, LanguageManager.GetTranslatedText("ai.editor.balanceTotalValue"), refreshed.CachedBalanceUsd.Value)
        : LanguageManager.GetTranslatedText("ai.editor.openDataUnsupportedBalanceDisplay");
      EditShowBalanceUpdatedAt = !string.IsNullOrEmpty(refreshed.BalanceUpdatedAt);
      EditBalanceUpdatedAtDisplay = refreshed.BalanceUpdatedAt ?? string.Empty;
      // Channels are reloaded after a successful refresh so the list rows show the new balance.
      await LoadChannelsAsync();
    } catch (Exception ex) {
      ErrorMessage = ex.Message;
      DebugLog.Log($"Refresh balance failed for {EditingChannelId}: {ex.Message}", nameof(RefreshBalanceAsync));
    } finally {
      IsRefreshingBalance = false;
    }
  }

  // Re-fetches the channel list and folds the server state into the existing channel rows.
  // Skipped while the initial load is running. If the set or order of channels changed, a
  // full refresh runs instead.
  private async Task RefreshChannelListAsync()
  {
    if (IsLoading) {
      return;
    }
    List<AiChannel> channels;
    try {
      channels = await AiGatewayAdminClient.GetChannelsAsync();
    }
    catch (System.Exception ex) {
      DebugLog.Log($"Channel-state refresh failed: {ex.Message}", nameof(RefreshChannelListAsync));
      return;
    }
    bool channelShapeChanged =
      !Channels.Select(c => c.Id).ToList().SequenceEqual(channels.Select(c => c.Id));
    if (channelShapeChanged) {
      await LoadChannelsAsync();
      return;
    }
    var byId = Channels.ToDictionary(c => c.Id);
    // The id sequences matched, so every server channel has an existing row to update in place.
    foreach (var ch in channels) {
      if (byId.TryGetValue(ch.Id, out var vm))
      {
        vm.ApplyServerState(ch);
      }
    }
    // Raised once, after all rows are updated.
    RaiseChannelLocalProperties();
  }

  // --- trace ledger data ---

  private async Task LoadLedgerPageAsync()
  {
    IsLedgerLoading = true;
    try {
      await LoadLedgerAsync();
      // Channel-local properties are raised only when the ledger load succeeds. A failure is
      // logged by exception type name only.
      RaiseChannelLocalProperties();
    }
    catch (System.Exception ex) {
      DebugLog.Log($"Trace ledger refresh failed: {ex.GetType().Name}",
        nameof(LoadLedgerPageAsync));
    }
    finally {
      IsLedgerLoading = false;
    }
  }
}

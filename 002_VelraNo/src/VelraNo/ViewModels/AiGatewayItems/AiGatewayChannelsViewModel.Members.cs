using System.Collections.ObjectModel;
using Avalonia.Threading;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

// Members the Channels pieces use and none of them holds, written from their callers.
public partial class AiGatewayChannelsViewModel
{
    private const string ProviderTypeOpenAi = AiChannelProvider.OpenAi;
    private const string ProviderTypeOpenAiCompatibility = AiChannelProvider.OpenAiCompatibility;

    // Probe/WizardSteps: the name was typed by hand (_nameTypedByUser), so a detected plan or provider default no longer overwrites it;
    // _settingNameInternally is set while the view model itself writes a field, so that write does not count as typed.
    private bool _nameTypedByUser;
    private bool _settingNameInternally;
    private readonly ObservableCollection<AiModelChipViewModel> _discoveredModels = new();
    private CancellationTokenSource? _probeCts;
    private Func<ChannelProbeRequest, Task<AiChannelProbeResult?>>? _probeAction;
    private Func<string, Task<AiChannelProbeResult?>>? _deepProbeAction;

    private CancellationTokenSource? _capabilityProbeCts;
    private CancellationTokenSource? _discoverCancel;
    private bool _isAdvancedSettingsDirty;
    private bool _suppressPersistentReceiptCapture;
    private bool _destinationApplyPending;
    private bool _suppressApplyCancelOnDestinationSwitch;
    private AiGatewayOnboardingCompletionGate? _completionGate;
    private DispatcherTimer? _usageRefreshTimer;
    private List<AiChannel> _channelsSource = new();
    private readonly AiGatewayLedgerUsageCache _ledger = new();
    private readonly AiGatewayChannelSparklineCache _trend = new();
    private readonly HashSet<string> _projectionChannelIds = new(StringComparer.Ordinal);
    private List<SubscriptionAccount>? _subscriptionAccounts;
    private AiChannelViewModel? _channelDetail;

    // the quota the edited channel had when the editor opened: saving sends a quota only when it changed
    private string _savedQuotaType = "";
    private double _savedQuotaLimitUsd;
    private string _savedQuotaPeriod = "";

    private readonly ObservableCollection<AiModelPricingRowViewModel> _modelPricingRows = new();

    public string ModelPricingFooterText => ModelPricingLoaded
        ? string.Format(LanguageManager.GetTranslatedText("aigateway_model_pricing_footer"), ModelPricingRows.Count, ModelPricingUnpricedCount)
        : string.Empty;

    public IReadOnlyList<AiAllowance> AllowanceList => _allowances;

    /// <summary>The onboarding verification of the channel just created (retried from the wizard).</summary>
    private AiGatewayOnboardingCompletionGate? OnboardingSession => _completionGate;

    public bool ShowValidationPanel => IsAddingChannel && !string.IsNullOrEmpty(LastCreatedChannelId) && _completionGate != null;

    public bool ManualVerificationSucceeded => ShowValidationPanel && string.IsNullOrEmpty(ErrorMessage);

    public bool HasProviderSelected => SelectedProvider != null;

    public bool IsProviderSelectionStepVisible => IsAddingChannel && WizardStep == AiGatewayChannelWizardStep.Choose;

    public bool IsManualModelsStepVisible => HasProviderSelected && DiscoveredModels.Count == 0;

    /// <summary>Base URL of the channel just created (the project workflow writes it into its snippet).</summary>
    private string? LastChannelAddress =>
        _channelsSource.FirstOrDefault(channel => channel.Id == LastCreatedChannelId)?.BaseUrl;

    public string? NormalizedBaseUrl => NormalizeBaseUrl(NewChannelBaseUrl);

    public string? TestNormalizedBaseUrl => TestResult?.NormalizedBaseUrl;

    public bool ShowNormalizedBaseUrlHint =>
        NormalizedBaseUrl != null && !string.Equals(NormalizedBaseUrl, NewChannelBaseUrl?.Trim(), StringComparison.Ordinal);

    public bool ShowTestNormalizedBaseUrlHint =>
        !string.IsNullOrEmpty(TestNormalizedBaseUrl)
        && !string.Equals(TestNormalizedBaseUrl, NormalizedBaseUrl, StringComparison.OrdinalIgnoreCase);

    private static string? NormalizeBaseUrl(string? url)
    {
        var trimmed = url?.Trim();
        return string.IsNullOrEmpty(trimmed) ? null : trimmed.TrimEnd('/');
    }

    public string DiscoverCountNumber => DiscoveredModels.Count.ToString(System.Globalization.CultureInfo.CurrentCulture);

    public string DiscoverCountSuffix => LanguageManager.GetTranslatedText("aigateway_models_count_suffix");

    public string EditDiscoverCountNumber => EditDiscoveredModels.Count.ToString(System.Globalization.CultureInfo.CurrentCulture);

    public string EditDiscoverCountSuffix => DiscoverCountSuffix;

    public string EditModelSelectionSummary => string.Format(
        LanguageManager.GetTranslatedText("aigateway_models_selected_summary"),
        EditDiscoveredModels.Count(model => model.IsSelected),
        EditDiscoveredModels.Count);

    /// <summary>The models the add form names: the chips ticked, else the ones typed by hand.</summary>
    private IEnumerable<string> ChannelModelOptions =>
        DiscoveredModels.Any(model => model.IsSelected)
            ? DiscoveredModels.Where(model => model.IsSelected).Select(model => model.Name)
            : (NewChannelModelsManual ?? string.Empty)
                .Split(new[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    private IEnumerable<AiGatewayProviderItemViewModel> GetProviderCollections() =>
        MainstreamProviders.Concat(CodingPlanProviders).Concat(ChinaProviders).Concat(LocalProviders).Concat(CustomProviders);

    private static string NormalizeChannelDestination(string? destination) =>
        destination == AiGatewayChannelDestination.Project
            ? AiGatewayChannelDestination.Project
            : AiGatewayChannelDestination.Client;

    private void SetChannelDestination(string destination)
    {
        ChannelDestination = NormalizeChannelDestination(destination);
        OnPropertyChanged(nameof(IsClientDestination));
        OnPropertyChanged(nameof(IsProjectDestination));
        OnPropertyChanged(nameof(ChannelSheetTitle));
    }

    /// <summary>Opens the destination step for a channel that now exists.</summary>
    private void ApplyChannelDestination(string channelId, string destination)
    {
        LastCreatedChannelId = channelId;
        SetChannelDestination(destination);
        _destinationApplyPending = true;
        WizardStep = AiGatewayChannelWizardStep.DestinationApply;
        _ = BeginDestinationDraftAsync(channelId);
    }

    private static string NormalizeChannelType(string? channelType) =>
        string.IsNullOrWhiteSpace(channelType) ? ProviderTypeOpenAi : channelType.Trim().ToLowerInvariant();

    private void OnModelsSelectionChanged()
    {
        OnPropertyChanged(nameof(IsManualModelsStepVisible));
        if (DiscoveredModels.Any(model => model.IsSelected))
            NewChannelModelsManual = string.Empty;
    }

    private void OnEditModelsSelectionChanged() => OnEditSelectionChanged();

    private void RefreshWizardState()
    {
        OnPropertyChanged(nameof(NextEnabled));
        OnPropertyChanged(nameof(CanGoBack));
        OnPropertyChanged(nameof(CanGoNext));
        OnPropertyChanged(nameof(IsProviderStep));
        OnPropertyChanged(nameof(IsConfigStep));
        OnPropertyChanged(nameof(IsReviewStep));
        OnPropertyChanged(nameof(IsProviderSelectionStepVisible));
    }

    /// <summary>A write that needs the signed-in session it started with; refusals show the gate prompt.</summary>
    private Task<bool> CaptureAdminSessionForProtectedProviderAsync(AiGatewayWriteGate.Lease lease) =>
        Task.FromResult(ApplyWriteDecision(AiGatewayWriteGate.EvaluateLease(lease)));

    private Task<bool> ConfirmIfGatewayActiveAsync(AiGatewayWriteGate.Lease lease) =>
        CaptureAdminSessionForProtectedProviderAsync(lease);

    private bool ApplyWriteDecision(AiGatewayWriteBlockReason reason, string? area = null)
    {
        if (reason == AiGatewayWriteBlockReason.None)
            return true;
        ErrorMessage = AiGatewayGatePrompt.Text(reason);
        AiGatewayGatePrompt.Send(reason, this);
        DebugLog.Log($"[AiGateway] channel write refused: {reason}", area ?? nameof(AiGatewayChannelsViewModel), DebugLog.SkipHeaderName);
        return false;
    }

    /// <summary>Binds the model a new channel serves; false (with the error shown) when the gateway refuses.</summary>
    private async Task<bool> SetChannelModelsAsync(string channelId, string? model, string channelType, AiGatewayWriteGate.Lease lease)
    {
        if (string.IsNullOrWhiteSpace(model))
            return true;
        try
        {
            var request = new UpdateChannelRequest { Models = new List<string> { model } };
            await (_updateChannel?.Invoke(channelId, request) ?? AiGatewayAdminClient.UpdateChannelAsync(channelId, request, lease));
            await OnChannelModelsChangedAsync(channelId);
            return true;
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
            DebugLog.Log($"[AiGateway] binding {channelType} model {model} to {channelId} failed: {ex.Message}");
            return false;
        }
    }

    private async Task OnChannelModelsChangedAsync(string channelId)
    {
        await LoadChannelsAsync();
        _timeseriesCache.Keys.Where(key => key.Item1 == channelId).ToList().ForEach(key => _timeseriesCache.Remove(key));
    }

    private async Task RunProbeAsync(CancellationToken token)
    {
        var provider = SelectedProvider?.Provider;
        if (provider == null)
            return;
        var request = new ChannelProbeRequest
        {
            ChannelType = provider.ChannelType,
            BaseUrl = NewChannelBaseUrl?.Trim() ?? string.Empty,
            ApiKey = NewChannelApiKey?.Trim() ?? string.Empty,
        };
        await Dispatcher.UIThread.InvokeAsync(() => { IsProbing = true; ProbeErrorMessage = null; });
        try
        {
            var lease = AiGatewayWriteGate.CaptureLease();
            var result = await (ProbeAction?.Invoke(request) ?? AiGatewayAdminClient.ProbeChannelAsync(request, lease)!);
            if (token.IsCancellationRequested)
                return;
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                CapabilityProbe = result;
                OnPlanDetected(result);
            });
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            await Dispatcher.UIThread.InvokeAsync(() => ProbeErrorMessage = ex.Message);
        }
        finally
        {
            if (!token.IsCancellationRequested)
                await Dispatcher.UIThread.InvokeAsync(() => IsProbing = false);
        }
    }

    private async Task ProbeGatewayCapabilitiesAsync(CancellationToken token)
    {
        var channelId = EditingChannelId ?? LastCreatedChannelId;
        if (string.IsNullOrEmpty(channelId))
            return;
        _capabilityProbeCts = CancellationTokenSource.CreateLinkedTokenSource(token);
        IsCapabilityProbing = true;
        CapabilityProbeErrorMessage = null;
        try
        {
            var result = await (DeepProbeAction?.Invoke(channelId)
                ?? AiGatewayAdminClient.ProbeSavedChannelAsync(channelId, AiGatewayWriteGate.CaptureLease())!);
            if (!_capabilityProbeCts.IsCancellationRequested)
                CapabilityProbe = result;
        }
        catch (Exception ex)
        {
            CapabilityProbeErrorMessage = ex.Message;
        }
        finally
        {
            IsCapabilityProbing = false;
        }
    }

    /// <summary>The gateway's onboarding check of the channel just created (the completion gate runs it).</summary>
    private Task<AiGatewayOnboardingVerifyResponse> EnqueueOnboardingSnapshotAfterCurrentChanges(
        AiGatewayOnboardingVerifyRequest request, AiGatewayWriteGate.Lease lease) =>
        OnboardingVerifier?.Invoke(request, lease) ?? AiGatewayAdminClient.VerifyOnboardingAsync(request, lease);

    // Probe progress of the provider rows (linux piece): share done, why it ran, until when the row flashes.
    private const int BuildFlashMs = 600;
    private const int BuildFlashDwellMs = 1500;
    private readonly Dictionary<string, double> _probeProgress = new(StringComparer.Ordinal);
    private readonly Dictionary<string, string> _probeDomains = new(StringComparer.Ordinal);
    private readonly Dictionary<string, long> _probeFlashUntil = new(StringComparer.Ordinal);

    private void UpdateProbeRowsForProvider(string providerKey)
    {
        OnPropertyChanged(nameof(ProbeStatusText));
        OnPropertyChanged(nameof(ShowProbeStatus));
    }

    private void SetChannelFormStatusWorking() => IsProbing = true;

    private void ClearChannelFormActionLease() => IsProbing = false;

    private void ShowChannelFormErrorOrToast(Exception ex) => ProbeErrorMessage = ex.Message;

    /// <summary>Takes a form probe's answer: its facts and the plan it detected.</summary>
    private void ValidateChannelFormTestResult(AiChannelProbeResult? result, AiGatewayWriteGate.Lease lease)
    {
        CapabilityProbe = result;
        OnPlanDetected(result);
    }

    // MARK: - add-channel steps (UIKit piece's CreateChannelAsync)

    /// <summary>Channels a free plan may hold; one more needs the licence (the same bound the edit check uses).</summary>
    private const int FreePlanChannelLimit = 3;

    private bool CanCreateChannel() => ApplyWriteDecision(AiGatewayWriteGate.EvaluateExpansion(
        quotaReached: !AiGatewayUiSafety.IsVipGateAllowed && Channels.Count >= FreePlanChannelLimit));

    /// <summary>False when the session the write started under is gone (the refusal is shown).</summary>
    private bool CommitLease(AiGatewayWriteGate.Lease lease) => ApplyWriteDecision(AiGatewayWriteGate.EvaluateLease(lease));

    private Task<bool> DiscardPendingDrafts(AiGatewayWriteGate.Lease lease) => Task.FromResult(CommitLease(lease));

    private async Task EnsureProbedAsync()
    {
        if (CapabilityProbe == null && !IsProbing)
            await RunProbeAsync(CancellationToken.None);
    }

    /// <summary>The models typed by hand in the add form.</summary>
    private IEnumerable<string> ConfiguredOtherModels() =>
        (NewChannelModelsManual ?? string.Empty)
            .Split(new[] { ',', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>The add form offers no subscription account to bind, so a new channel keeps none.</summary>
    private Task BindAccountOnCreateAsync(string channelId, AiGatewayWriteGate.Lease lease) => Task.CompletedTask;

    private Task ApplyAdvancedImageChannelOptionAsync() => LoadChannelsAsync();

    /// <summary>Binds the first model and runs the gateway's onboarding check on the new channel.</summary>
    private async Task<bool> CommitAndVerifyChannelAsync(string channelId, string? model, string? protocol, AiGatewayWriteGate.Lease lease) =>
        await SetChannelModelsAsync(channelId, model, SelectedChannelType, lease)
        && await CompleteOnboardingAsync(model, channelId, lease, protocol);

    private static bool IsEndpointUnverified(AiGatewayAdminException exception) =>
        string.Equals(exception.ErrorCode, "endpoint_unverified", StringComparison.Ordinal);

    /// <summary>Reloads the channel cards, keeping the card that was focused.</summary>
    private async Task LoadCardGridAsync(bool preserveSelection, string? selectedIdentity)
    {
        await LoadChannelsAsync();
        if (preserveSelection && !string.IsNullOrWhiteSpace(selectedIdentity))
            FocusedChannelId = selectedIdentity;
        RaiseChannelLocalProperties();
        SyncFocusedCardEntrySelection();
    }

    /// <summary>The edited channel's models when none is ticked: every model loaded for it.</summary>
    private IEnumerable<string> GetEffectiveModelSelection() => EditDiscoveredModels.Select(model => model.Name);

    private void RecalcCanSave() => OnPropertyChanged(nameof(NextEnabled));

    private void RecalcCanDiscover() => OnPropertyChanged(nameof(IsManualModelsStepVisible));

    private void RecalcCanTest() => OnPropertyChanged(nameof(CanTestConnectivity));

    private void ClearChannelFocus()
    {
        FocusedModel = null;
        FocusedChannelId = null;
        SyncFocusedCardEntrySelection();
    }

    /// <summary>Focuses a channel's card; the view brings the focused card into sight.</summary>
    private void ScrollToChannel(string channelId)
    {
        FocusedChannelId = channelId;
        SyncFocusedCardEntrySelection();
    }

    private void EnsureCollapsibleCapControlStateForStructure()
    {
        OnPropertyChanged(nameof(EditShowSubscriptionExpiresAt));
        OnPropertyChanged(nameof(EditBillingStructureIndex));
    }

    /// <summary>Lists the models just saved on a channel among the edit chips (ticked) so the editor shows them.</summary>
    private Task AddModelsToIndexAsync(string channelId, IReadOnlyCollection<string> models)
    {
        if (channelId != EditingChannelId)
            return Task.CompletedTask;
        foreach (var model in models.Where(model => EditDiscoveredModels.All(chip => chip.Name != model)))
            EditDiscoveredModels.Add(new AiModelChipViewModel(model) { IsSelected = true, SelectionChanged = OnEditModelsSelectionChanged });
        OnPropertyChanged(nameof(EditDiscoverCountNumber));
        return Task.CompletedTask;
    }

    // MARK: - velrano-ui piece

    /// <summary>Whether the last channel was created against a gateway address typed by hand.</summary>
    private bool _lastCreatedUsedManualGateway;

    private Func<string, Task<AiChannelProbeResult>>? _modelProbeOverride;

    public bool IsOssBillingKindPickerEnabled => NewChannelShowOssBillingKind;

    public bool IsOssBillingKindPresetSelectable => NewChannelShowOssBillingKind && !IsChannelWorkflowBusy;

    /// <summary>The editor may be left unless a channel write is still running.</summary>
    private bool CanLeaveCurrentEditor() => !IsChannelWorkflowBusy;

    /// <summary>A new add session drops the last channel's pending onboarding check.</summary>
    private Task EnsureTypedOnboardingNotLeasingAsync()
    {
        _completionGate?.Cancel();
        return Task.CompletedTask;
    }

    // MARK: - movie-console piece

    private static bool IsBalanceAllowance(AiAllowance allowance) => allowance.ResourceType == AiGatewayText.AiResourceTypeKeyBalance;

    private static bool IsQuotaAllowance(AiAllowance allowance) => allowance.ResourceType == AiGatewayText.AiResourceTypeManagedKey;

    /// <summary>Reloads the channels and shows the edited channel's fresh state in the editor.</summary>
    private async Task RefreshChannelStatusAsync(AiChannelViewModel channel)
    {
        await LoadChannelsAsync();
        if (Channels.FirstOrDefault(row => row.Id == channel.Id) is { } fresh && IsEditingChannel)
            EditingChannel = fresh;
    }
}

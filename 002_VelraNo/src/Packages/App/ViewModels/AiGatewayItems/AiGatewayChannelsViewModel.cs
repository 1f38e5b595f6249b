/*
 * Runs the add-channel wizard of an AI gateway page. It picks a provider, steps through the cloud
 * wizard, applies the new channel to a project key or a client setup destination, and then returns
 * to the channel list. Choosing a provider resets every draft field and recalculates the save,
 * discover and test flags. Changing the destination cancels any key or client setup in progress
 * and reloads that destination's data. WizardStep is set to 3 while a channel's destination is
 * applied, to 4 once a receipt or pending summary is shown, and back to 0 on finish. While the
 * page is active, a 20-second timer reloads the channel list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Helpers;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel
{
    /// <summary>
    /// Yields providers in group order: mainstream, coding plan, China, local, custom. Selection
    /// changes walk this sequence so that only one card across all groups stays selected.
    /// </summary>
    private IEnumerable<AiGatewayProviderItemViewModel> AllProviders() =>
        MainstreamProviders
            .Concat(CodingPlanProviders)
            .Concat(ChinaProviders)
            .Concat(LocalProviders)
            .Concat(CustomProviders);
}

public partial class AiGatewayChannelsViewModel : ViewModelBase
{

    [ObservableProperty]
    private ObservableCollection<AiGatewayChannelItem> _cardEntries;

    [ObservableProperty]
    private AiChannelViewModel? _selectedChannel;

    [ObservableProperty]
    private string? _focusedChannelId;

    [ObservableProperty]
    private double _focusedChannelPulseOpacity;

    [ObservableProperty]
    private string? _focusedCardEntryKey;

    [ObservableProperty]
    private string? _focusedModel;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasChannels;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private string? _channelCreatedQuotaFailed;

    [ObservableProperty]
    private bool _isAddingChannel;

    [ObservableProperty]
    private bool _isEditingChannel;

    [ObservableProperty]
    private bool _isChannelCreatedBannerVisible;

    [ObservableProperty]
    private string? _lastCreatedChannelId;

    [ObservableProperty]
    private string? _lastCreatedChannelName;

    [ObservableProperty]
    private string _channelDestination = "";

    [ObservableProperty]
    private AiGatewayKeyReceipt? _workflowProjectReceipt;

    [ObservableProperty]
    private AiGatewayClientSetupReceipt? _workflowClientReceipt;

    [ObservableProperty]
    private string? _workflowReceiptSummary;

    [ObservableProperty]
    private bool _isChannelOperationBusy;

    /// <summary>
    /// OAuth coding plans close the add panel and pass their subscription id to
    /// NavigateToSubscriptionConnect, leaving the current selection untouched; such a plan with an
    /// empty id does nothing. Any other provider becomes the sole selected one and gets a unique
    /// draft name and its region's base URL, and the key, manual models, discovered models and
    /// earlier discover or test results are cleared.
    /// </summary>
    [RelayCommand]
    private void SelectProvider(AiGatewayProviderItemViewModel? provider)
    {
        if (provider is null) return;
        if (provider.Provider.PlanKind == AiGatewayPlanKind.CodingPlanOauth)
        {
            // Subscription plans use OAuth, not a plain API key, so route
            // into the subscription connect flow instead.
            var oauthProviderId = provider.Provider.SubscriptionProviderId;
            if (!string.IsNullOrEmpty(oauthProviderId))
            {
                IsAddingChannel = false;
                NavigateToSubscriptionConnect?.Invoke(oauthProviderId);
            }
            return;
        }
        foreach (var p in AllProviders())
            p.IsSelected = (p == provider);
        SelectedProvider = provider;
        NewChannelName = GetUniqueDraftName(provider.Provider.DefaultChannelName);
        SyncNewChannelBaseUrl();
        NewChannelApiKey = string.Empty;
        NewChannelModelsManual = string.Empty;
        DiscoveredModels.Clear();
        // Raised explicitly so bindings that depend on the newly selected provider refresh.
        OnPropertyChanged(nameof(HasProviderSelected));
        OnPropertyChanged(nameof(IsManualModelsStepVisible));
        DiscoverError = null;
        TestResult = null;
        // Recalculated only after all draft fields are reset, so the flags reflect the cleared key
        // and models.
        RecalcCanSave();
        RecalcCanDiscover();
        RecalcCanTest();
    }

    /// <summary>
    /// Returns the default name if no channel uses it, otherwise appends -1, -2 and so on until the
    /// name is free. For example, with "OpenAI" and "OpenAI-1" taken, the result is "OpenAI-2". The
    /// comparison is ordinal, so names differing only in case count as distinct.
    /// </summary>
    private string GetUniqueDraftName(string defaultName)
    {
        var existingNames = new HashSet<string>(Channels.Select(c => c.Name), StringComparer.Ordinal);
        if (!existingNames.Contains(defaultName))
            return defaultName;

        var suffix = 1;
        while (true)
        {
            var candidate = $"{defaultName}-{suffix}";
            if (!existingNames.Contains(candidate))
                return candidate;
            suffix++;
        }
    }

    private void SyncNewChannelBaseUrl()
    {
        var provider = SelectedProvider?.Provider;
        if (provider is null) return;
        // Dual-region providers use ChinaBaseUrl in the China region, falling back to BaseUrl when
        // it is null; single-region providers always use BaseUrl.
        NewChannelBaseUrl = provider.HasDualRegion
            ? (IsChinaRegion ? provider.ChinaBaseUrl ?? provider.BaseUrl : provider.BaseUrl)
            : provider.BaseUrl;
    }

    [RelayCommand]
    private void CancelAddChannel()
    {
        // Stops any running model discovery before the panel closes, so its result can't land in a
        // dismissed draft.
        _discoverCancel?.Cancel();
        _discoverCancel = null;
        OnPropertyChanged(nameof(IsProviderSelectionStepVisible));
        OnPropertyChanged(nameof(IsEditingChannel));
        IsAddingChannel = false;
    }

    [RelayCommand]
    private void GoCloudWizardStep()
    {
        // The cloud wizard's forward and back buttons keep WizardStep within 0 to 2; steps 3 and 4
        // are reached only through the apply methods.
        if (WizardStep < 2) WizardStep++;
    }

    [RelayCommand]
    private void GoCloudWizardBack()
    {
        if (WizardStep > 0) WizardStep--;
    }

    /// <summary>
    /// Jumps straight to step 3 for the given channel, clearing old receipts and errors, and
    /// reloads destination data in the background without awaiting it.
    /// </summary>
    private void HandleOpenAiPageChannelChanged(string channelId, string destination)
    {
        LastCreatedChannelId = channelId;
        ChannelDestination = NormalizeChannelDestination(destination);
        WorkflowProjectReceipt = null;
        WorkflowClientReceipt = null;
        WorkflowReceiptSummary = null;
        ErrorMessage = null;
        _suppressApplyCancelOnDestinationSwitch = false;
        WizardStep = 3;
        _ = ReloadDestinationApplicationStateAsync(channelId);
    }

    private void ChangeWorkflowDestination(string destination)
    {
        var normalized = NormalizeChannelDestination(destination);
        // Does nothing when the destination is unchanged or a workflow operation is running.
        if (ChannelDestination == normalized || IsChannelWorkflowBusy)
            return;

        if (IsDestinationApplyStep)
        {
            // The flag is held while in-progress key or client setup is cancelled and the
            // destination is switched. It is then cleared before reloading for the last created
            // channel.
            _suppressApplyCancelOnDestinationSwitch = true;
            if (IsClientDestination)
            {
                var clientsViewModel = DestinationClientsViewModel;
                if (clientsViewModel is not null && clientsViewModel.IsSettingUpClient)
                    clientsViewModel.CancelSetupClientCommand.Execute(null);
            }
            if (IsProjectDestination)
            {
                var keysViewModel = DestinationProjectViewModel;
                if (keysViewModel is not null && keysViewModel.IsAddingKey)
                    keysViewModel.CancelAddKeyCommand.Execute(null);
            }
        }

        ChannelDestination = normalized;
        _suppressApplyCancelOnDestinationSwitch = false;
        if (IsDestinationApplyStep && !string.IsNullOrWhiteSpace(LastCreatedChannelId))
            _ = ReloadDestinationApplicationStateAsync(LastCreatedChannelId);
    }

    /// <summary>
    /// Starts every needed load in parallel. A project destination loads keys. Any other
    /// destination releases the loaded projects, clearing their ids, and then reloads projects; a
    /// client destination also loads clients.
    /// </summary>
    private async Task ReloadDestinationApplicationStateAsync(string channelId)
    {
        var loadTasks = new List<Task>();
        if (IsProjectDestination)
            loadTasks.Add(DestinationProjectViewModel.LoadKeys());
        else
            DestinationProjectViewModel.ReleaseLoadedProjects(clearIds: true);

        if (IsClientDestination)
            loadTasks.Add(DestinationClientsViewModel.LoadClients());

        if (!IsProjectDestination)
        {
            loadTasks.Add(DestinationProjectViewModel.LoadProjects());
        }

        // Captured before awaiting, so the check below can tell whether the user switched
        // destination or channel during the load.
        var selectedDestination = ChannelDestination;
        await Task.WhenAll(loadTasks);
        // A stale load returns early here, so it never prefills the form for a destination or
        // channel that is no longer current.
        if (!string.Equals(ChannelDestination, selectedDestination, StringComparison.Ordinal) ||
            !string.Equals(LastCreatedChannelId, channelId, StringComparison.Ordinal))
        {
            return;
        }

        DestinationProjectViewModel.ApplyChannelPrefill(channelId);
        // Begins a new key draft only when no name is filled in yet, so an existing draft isn't
        // restarted.
        if (IsProjectDestination && string.IsNullOrWhiteSpace(DestinationProjectViewModel.NewKeyName))
            DestinationProjectViewModel.BeginAddKeyCommand.Execute(null);
    }

    [RelayCommand]
    private void CancelChannelClientAdapter()
    {
        if (!IsDestinationApplyStep)
            return;

        // Set before the cancel commands run and not cleared here; RestoreApplyStepAfterCancel
        // then moves the wizard to step 4.
        _suppressApplyCancelOnDestinationSwitch = true;
        if (IsClientDestination)
        {
            var viewModel = DestinationClientsViewModel;
            if (viewModel is not null && viewModel.IsSettingUpClient)
                viewModel.CancelSetupClientCommand.Execute(null);
        }
        if (IsProjectDestination)
        {
            var keysViewModel = DestinationProjectViewModel;
            if (keysViewModel is not null && keysViewModel.IsAddingKey)
                keysViewModel.CancelAddKeyCommand.Execute(null);
        }
        WorkflowReceiptSummary = LanguageManager.GetTranslatedText(Strings.Ai.Channel.Step7Pending);
        RestoreApplyStepAfterCancel(null, null);
    }

    /// <summary>
    /// Moves to step 4 with the given receipts. The summary prefers the project receipt's
    /// verification summary and otherwise shows the pending text.
    /// </summary>
    private void RestoreApplyStepAfterCancel(AiGatewayClientSetupReceipt? clientReceipt, AiGatewayKeyReceipt? projectReceipt)
    {
        WorkflowClientReceipt = clientReceipt;
        WorkflowProjectReceipt = projectReceipt;
        WorkflowReceiptSummary = projectReceipt?.VerificationSummary ?? LanguageManager.GetTranslatedText(Strings.Ai.Channel.Step7Pending);
        WizardStep = 4;
    }

    [RelayCommand]
    private void FinishApplyStepToCode()
    {
        // Dismisses the displayed new key before the receipts are cleared; the wizard then resets
        // to step 0 and the channel list reloads.
        if (WorkflowProjectReceipt is not null && DestinationProjectViewModel is not null)
            DestinationProjectViewModel.DismissNewKeyCommand.Execute(null);
        WorkflowProjectReceipt = null;
        WorkflowClientReceipt = null;
        WorkflowReceiptSummary = null;
        IsChannelCreatedBannerVisible = false;
        IsAddingChannel = false;
        WizardStep = 0;
        _ = LoadChannelsAsync();
    }

    internal void EnterWorkflowApplyForChannel(string channelId, string destination)
    {
        LastCreatedChannelId = channelId;
        ChannelDestination = destination;
        WizardStep = 3;
    }

    internal void ShowWorkflowFailure(string message)
    {
        ErrorMessage = message;
    }

    internal void ReturnToApplyAfterProjectSecretCancel(AiGatewayKeyReceipt receipt)
    {
        RestoreApplyStepAfterCancel(null, receipt);
    }

    /// <summary>
    /// Needs a project destination, a created channel id and its address. It runs the project
    /// workflow, then reloads keys, and moves to step 4 only when a new key receipt exists;
    /// otherwise the wizard stays where it is.
    /// </summary>
    [RelayCommand]
    private async Task PrepareProjectKeyForWorkflow()
    {
        if (DestinationProjectViewModel is null || !IsProjectDestination) return;
        if (LastCreatedChannelId is null || LastChannelAddress is null) return;
        // Held across both awaits and cleared afterwards.
        _suppressApplyCancelOnDestinationSwitch = true;
        await DestinationProjectViewModel.ApplyProjectWorkflowAfterChannelCreationAsync(LastCreatedChannelId, LastChannelAddress);
        await DestinationProjectViewModel.LoadKeys();

        var receipt = DestinationProjectViewModel.NewKeyReceipt;
        if (receipt is not null)
        {
            WorkflowProjectReceipt = receipt;
            WorkflowReceiptSummary = receipt.VerificationSummary ?? LanguageManager.GetTranslatedText(Strings.Ai.Channel.Step7Ready);
            WizardStep = 4;
        }
        _suppressApplyCancelOnDestinationSwitch = false;
    }

    /// <summary>
    /// Splits on commas, trimming entries and dropping empty ones; for example "gpt-4o, , o1 "
    /// yields "gpt-4o" and "o1".
    /// </summary>
    private IEnumerable<string> GetManualModels() =>
        (NewChannelModelsManual ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    [RelayCommand]
    private void CloseOAuthPanel()
    {
        IsOAuthPanelVisible = false;
        OAuthPendingState = null;
        OAuthCode = string.Empty;
        OAuthError = null;
        OAuthSuccess = null;
    }

    /// <summary>
    /// Reloads channels on every activation. The timer is created once and reused, and the handler
    /// is removed before it is added, so repeated activations never subscribe twice.
    /// </summary>
    public override void OnPageActivated()
    {
        base.OnPageActivated();
        _ = LoadChannelsAsync();
        if (_usageRefreshTimer is null)
            _usageRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(20) };
        _usageRefreshTimer.Tick -= OnUsageSnapshotsChanged;
        _usageRefreshTimer.Tick += OnUsageSnapshotsChanged;
        _usageRefreshTimer.Start();
    }

    public override void OnPageDeactivated()
    {
        base.OnPageDeactivated();
        // The timer is only stopped, not discarded, so the next activation restarts it.
        _usageRefreshTimer?.Stop();
    }

    /// <summary>
    /// async void to match the timer's event signature; each tick reloads the whole channel list.
    /// </summary>
    private async void OnUsageSnapshotsChanged(object? sender, EventArgs args) => await LoadChannelsAsync();
}

/*
 * Drives the channels sub-page of the AI gateway screen, which covers the channel card grid, focus
 * and selection, the add-channel wizard, the inline channel editor and the allowance panel. Many
 * values here are computed properties with no backing field, so the methods that change their
 * inputs raise PropertyChanged for them by hand. Data access and navigation are plugged in from
 * outside as delegates and callbacks, and a null delegate means that path is not wired. After a
 * channel is created, the wizard hands off to a client or project destination view model and
 * follows its PropertyChanged events to learn when a receipt arrives or the sheet closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.Views;
using SkiaSharp;

namespace VelraNo.ViewModels.AiGatewayItems;

// MARK: - Channels sub-page ViewModel (card grid)

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
    public Action<AiGatewaySubPage>? NavigateRequest { get; set; }

    /// <summary>
    /// Banner commands call this with the last created channel id. The call uses null-conditional
    /// invoke, so an unset callback makes the command only hide the banner.
    /// </summary>
    public Action<string>? NavigateToClientSetup { get; set; }

    public Action<string>? NavigateToProjectKey { get; set; }

    public Action<AiRequestNavigation>? NavigateToRequests { get; set; }

    public Action<string>? NavigateToSubscriptionConnect { get; set; }

    // MARK: - Card grid / local filter

    public int AvailableChannelCount => CardEntries.Count(item => item.IsAvailableEntry);

    /// <summary>
    /// These counts are recomputed by walking CardEntries on every read, so bindings only refresh
    /// when something raises a change notification for them.
    /// </summary>
    public int AllowanceChannelCount => CardEntries.Count(item => item.HasAllowance);

    public int CardEntryCount => CardEntries.Count;

    /// <summary>
    /// Fills the translated template's {0} with the count using the current culture. For example,
    /// three available entries put "3" in the placeholder.
    /// </summary>
    public string AvailableCountDisplay => string.Format(
        CultureInfo.CurrentCulture,
        LanguageManager.GetTranslatedText("可用 {0}"),
        AvailableChannelCount);

    public string AccountCountDisplay => string.Format(
        CultureInfo.CurrentCulture,
        LanguageManager.GetTranslatedText("账号 {0}"),
        CardEntryCount);

    /// <summary>
    /// None of these computed members stores a value, so any change to CardEntries has to be
    /// followed by this call or the counts and labels stay stale. CardEntries is raised as well so
    /// the grid rebinds.
    /// </summary>
    private void RaiseChannelLocalProperties()
    {
        OnPropertyChanged(nameof(AvailableChannelCount));
        OnPropertyChanged(nameof(AvailableCountDisplay));
        OnPropertyChanged(nameof(AccountCountDisplay));
        OnPropertyChanged(nameof(CardEntryCount));
        OnPropertyChanged(nameof(CardEntries));
    }

    /// <summary>
    /// The meaning of targetId depends on the provider. For OpenAI-compatible channels it is a
    /// model id and the channel is looked up from it. For other providers it is a channel id and
    /// any model focus is cleared. A blank targetId clears the focus in both cases.
    /// </summary>
    internal void FocusChannelDetail(string provider, string? targetId)
    {
        if (provider == AiChannelProvider.OpenAiCompatibility)
        {
            // FocusedModel has to be set before FocusChannelForModel runs, because that method
            // reads it to choose the channel.
            FocusedModel = string.IsNullOrWhiteSpace(targetId) ? null : targetId;
            FocusChannelForModel();
            return;
        }

        FocusedModel = null;
        FocusedChannelId = string.IsNullOrWhiteSpace(targetId) ? null : targetId;
    }

    /// <summary>
    /// Only cancellation is swallowed, so a reload that gets superseded ends quietly while every
    /// other exception still reaches the caller.
    /// </summary>
    private async Task RefreshCardGridAsync(string? selectedIdentity = null)
    {
        try
        {
            await LoadCardGridAsync(preserveSelection: true, selectedIdentity);
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Aligns the single-selection highlight with <see cref="FocusedChannelId"/>
    /// (after a click or when opening a detail link).
    /// </summary>
    private void SyncFocusedCardEntrySelection()
    {
        // The property is copied to a local so both lookups below use one consistent value.
        var focusedChannelId = FocusedChannelId;
        if (string.IsNullOrWhiteSpace(focusedChannelId))
        {
            FocusedCardEntryKey = null;
            return;
        }

        // A card can group several channels, so the first lookup searches each card's member ids.
        // Only if none matches does it look for a card whose key equals the id. If both fail, the
        // highlight is cleared.
        var entry =
            CardEntries.FirstOrDefault(item => item.MemberChannelIds.Contains(focusedChannelId))
            ?? CardEntries.FirstOrDefault(item => item.CardEntryKey == focusedChannelId);
        FocusedCardEntryKey = entry?.CardEntryKey;
    }

    /// <summary>
    /// Chooses the first OpenAI-compatible channel whose model list holds both the focused model
    /// and the built-in probe model. A blank model, or no such channel, sets the focused channel to
    /// null.
    /// </summary>
    private void FocusChannelForModel()
    {
        FocusedChannelId = string.IsNullOrWhiteSpace(FocusedModel)
            ? null
            : Channels.FirstOrDefault(channel =>
                channel.ChannelType == AiChannelProvider.OpenAiCompatibility
                && channel.Models.Contains(FocusedModel!)
                && channel.Models.Contains(AiChannelProvider.BuiltInProbeModelId))?.Id;
    }

    /// <summary>
    /// The load error only shows on the list view. The workflow error shows in any state except
    /// editing.
    /// </summary>
    public bool HasChannelLoadError =>
        IsShowingList && !string.IsNullOrEmpty(ErrorMessage);

    public bool ShowWorkflowErrorMessage => !IsEditingChannel && !string.IsNullOrEmpty(ErrorMessage);

    public bool IsShowingList => !IsAddingChannel && !IsEditingChannel;

    // MARK: - Onboarding wizard state

    internal Func<AiGatewayOnboardingVerifyRequest, AiGatewayWriteGate.Lease, Task<AiGatewayOnboardingVerifyResponse>>?
        OnboardingVerifier { get; set; }

    /// <summary>
    /// True while the current onboarding session can still be retried.
    /// </summary>
    public bool IsAwaitingOnboardingVerification =>
        OnboardingSession?.CanRetry == true;

    /// <summary>
    /// The finish label changes while the onboarding session can still be retried, so the user sees
    /// that verification will follow.
    /// </summary>
    public string WizardFinishButtonText => LanguageManager.GetTranslatedText(
        IsAwaitingOnboardingVerification ? "完成并继续验证测试" : "完成");

    /// <summary>
    /// This pair works like radio buttons. Setting true picks the destination, and setting false is
    /// ignored, so unchecking one option never clears the choice. The other option's true value
    /// makes the switch.
    /// </summary>
    public bool IsClientDestination
    {
        get => ChannelDestination == AiGatewayChannelDestination.Client;
        set
        {
            if (value)
                SetChannelDestination(AiGatewayChannelDestination.Client);
        }
    }

    public bool IsProjectDestination
    {
        get => ChannelDestination == AiGatewayChannelDestination.Project;
        set
        {
            if (value)
                SetChannelDestination(AiGatewayChannelDestination.Project);
        }
    }

    /// <summary>
    /// This depends on the order of the wizard step enum: every step up to and including
    /// ReviewSubmit counts as channel entry, and the destination and receipt steps come after it.
    /// </summary>
    public bool IsChannelEntryStep => IsAddingChannel && WizardStep <= AiGatewayChannelWizardStep.ReviewSubmit;

    public bool IsDestinationApplyStep => IsAddingChannel && WizardStep == AiGatewayChannelWizardStep.DestinationApply;

    public bool IsWorkflowReceiptStep => IsAddingChannel
        && WizardStep == AiGatewayChannelWizardStep.WorkflowReceipt;

    /// <summary>
    /// Checks run in priority order: editing first, then the apply step (client or project
    /// wording), then the receipt step, and finally the generic add/edit title.
    /// </summary>
    public string ChannelSheetTitle
    {
        get
        {
            if (IsEditingChannel)
                return LanguageManager.GetTranslatedText("编辑渠道");
            if (IsDestinationApplyStep)
                return LanguageManager.GetTranslatedText(IsClientDestination ? "客户端绑定" : "项目绑定");
            if (IsWorkflowReceiptStep)
                return LanguageManager.GetTranslatedText("渠道已保存，收据待补写");
            return LanguageManager.GetTranslatedText("添加/编辑渠道");
        }
    }

    /// <summary>
    /// While editing, the subtitle is the channel's display name, falling back to the edited name.
    /// From the destination apply step onward, it names the channel that was just created.
    /// </summary>
    public string? ChannelSheetSubtitle
    {
        get
        {
            if (IsEditingChannel)
                return EditingChannel?.DisplayName ?? EditName;
            if (IsAddingChannel && WizardStep >= AiGatewayChannelWizardStep.DestinationApply)
                return LastCreatedChannelName;
            return null;
        }
    }

    public AiGatewayClientsViewModel? DestinationClientsViewModel
    {
        get; private set;
    }

    public AiGatewayKeysViewModel? DestinationProjectViewModel
    {
        get; private set;
    }

    /// <summary>
    /// Adds the destination view models' busy flags to the local ones, and a destination that is
    /// not attached counts as idle. Those flags belong to other objects, so the handlers below
    /// raise this property again when they change.
    /// </summary>
    public bool IsChannelWorkflowBusy =>
        IsChannelOperationBusy
        || IsOAuthBusy
        || IsDestinationDraftInitializing
        || (DestinationClientsViewModel?.IsApplyingSetup ?? false)
        || (DestinationProjectViewModel?.IsSavingKey ?? false);

    /// <summary>
    /// The old subscriptions are removed before the references are replaced, so calling this again
    /// does not leave handlers on earlier instances or subscribe twice. Both arguments are
    /// dereferenced, so they must not be null.
    /// </summary>
    public void AttachDestinationViewModels(
        AiGatewayClientsViewModel clientsViewModel,
        AiGatewayKeysViewModel projectViewModel)
    {
        if (DestinationClientsViewModel != null)
            DestinationClientsViewModel.PropertyChanged -= OnDestinationClientsPropertyChanged;
        if (DestinationProjectViewModel != null)
            DestinationProjectViewModel.PropertyChanged -= OnDestinationProjectPropertyChanged;

        DestinationClientsViewModel = clientsViewModel;
        DestinationProjectViewModel = projectViewModel;
        DestinationClientsViewModel.PropertyChanged += OnDestinationClientsPropertyChanged;
        DestinationProjectViewModel.PropertyChanged += OnDestinationProjectPropertyChanged;
        // Raised at once because the new instances may already be busy when they are attached.
        OnPropertyChanged(nameof(IsChannelWorkflowBusy));
    }

    private void OnDestinationClientsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AiGatewayClientsViewModel.IsApplyingSetup))
            OnPropertyChanged(nameof(IsChannelWorkflowBusy));

        // During the client apply step, a new setup receipt restores the apply step with that
        // receipt, unless receipt capture is suppressed. If instead the setup sheet closes
        // (IsSettingUpClient becomes false), the whole add-channel workflow is cancelled, unless a
        // destination switch is in progress and has set the suppression flag.
        if (IsDestinationApplyStep
            && IsClientDestination
            && e.PropertyName == nameof(AiGatewayClientsViewModel.LastSetupReceipt)
            && DestinationClientsViewModel?.LastSetupReceipt is { } setupReceipt
            && !_suppressPersistentReceiptCapture)
            RestoreApplyStepAfterCancel(setupReceipt, null);
        // the sheet's own Cancel (setup closed without a receipt) leaves the channel workflow, as its ✕ does
        else if (IsDestinationApplyStep && IsClientDestination && !_suppressApplyCancelOnDestinationSwitch
            && e.PropertyName == nameof(AiGatewayClientsViewModel.IsSettingUpClient)
            && DestinationClientsViewModel?.IsSettingUpClient == false)
            CancelAddChannelCommand.Execute(null);
    }

    /// <summary>
    /// This mirrors the client handler for the project destination. A new key receipt restores the
    /// apply step, and closing the add-key form cancels the workflow unless a destination switch is
    /// under way. This branch does not check the receipt-capture suppression flag.
    /// </summary>
    private void OnDestinationProjectPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AiGatewayKeysViewModel.IsSavingKey))
            OnPropertyChanged(nameof(IsChannelWorkflowBusy));

        if (IsDestinationApplyStep
            && IsProjectDestination
            && e.PropertyName == nameof(AiGatewayKeysViewModel.NewKeyReceipt)
            && DestinationProjectViewModel?.NewKeyReceipt is { } keyReceipt)
            RestoreApplyStepAfterCancel(null, keyReceipt);
        else if (IsDestinationApplyStep && IsProjectDestination && !_suppressApplyCancelOnDestinationSwitch
            && e.PropertyName == nameof(AiGatewayKeysViewModel.IsAddingKey)
            && DestinationProjectViewModel?.IsAddingKey == false)
            CancelAddChannelCommand.Execute(null);
    }

    // MARK: - Channel metrics panel

    public bool AllowanceIsLoading => AllowanceState == AllowanceLoadState.Loading;

    public bool AllowanceIsError => AllowanceState == AllowanceLoadState.Error;

    public bool AllowanceIsLoaded => AllowanceState == AllowanceLoadState.Loaded;

    /// <summary>
    /// Empty is reported only after a successful load, so an unfinished or failed load never shows
    /// the empty state.
    /// </summary>
    public bool AllowanceListIsEmpty => AllowanceIsLoaded && AllowanceList.Count == 0;

    /// <summary>
    /// True when an HTTP admin error carries the temporarily-unavailable code
    /// and its detail channel list contains the relocation marker.
    /// </summary>
    internal static bool IsCloseSourceRelocatingBreaker(AiGatewayAdminException e)
    {
        // All three tests must pass: the error is an HTTP error, it carries the
        // temporarily-unavailable code, and its detail channel contains the relocation marker.
        if (e.Kind != AiGatewayAdminErrorKind.Http)
            return false;
        if (e.ErrorCode != AiGatewayAdminConstants.ErrorChannelTemporarilyUnavailable)
            return false;

        var channel = ExtractErrorDetailChannel(e);
        // The detail channel may list several names separated by commas. Each part is checked with
        // an ordinal substring match, so one matching part is enough.
        return channel != null
            && channel.Split(',').Any(part => part.Contains(
                AiGatewayAdminConstants.ScopeRelocationChannelSamsara,
                StringComparison.Ordinal));
    }

    private static string? ExtractErrorDetailChannel(AiGatewayAdminException e)
    {
        // A null or empty body returns null without any parsing.
        if (string.IsNullOrEmpty(e.Body))
            return null;
        try
        {
            using var document = System.Text.Json.JsonDocument.Parse(e.Body);
            // The value is returned only when the root is a JSON object whose "channel" property
            // is a non-blank string. Any other shape gives null, and malformed JSON is caught
            // below and also gives null.
            return document.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object
                && document.RootElement.TryGetProperty("channel", out var channel)
                && channel.ValueKind == System.Text.Json.JsonValueKind.String
                && !string.IsNullOrWhiteSpace(channel.GetString())
                    ? channel.GetString()
                    : null;
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Data sources and the clock are injected as delegates, so tests or the host can supply them
    /// without a service reference. A null delegate means that source is not wired.
    /// </summary>
    internal Func<Task<List<AiAllowance>>>? GetAllowanceSnapshot { get; set; }
    internal Func<Task<List<TokenInfo>>>? GetTokenList { get; set; }
    internal Func<Task<List<SubscriptionAccount>>>? GetSubscriptionList { get; set; }
    internal Func<AiUsageQuery, Task<List<UsageStat>>>? GetUsageStats { get; set; }
    internal Func<DateTimeOffset>? GetUtcNow { get; set; }

    internal Func<Task<List<AiChannel>>>? GetChannels { get; set; }

    internal Func<CreateChannelRequest, Task<AiChannel>>? CreateChannel { get; set; }

    internal Func<string, UpdateChannelRequest, Task<AiChannel>>? UpdateChannel { get; set; }

    internal Func<string, SetQuotaRequest, Task<AiChannel>>? SetChannelQuota { get; set; }

    internal Func<string, string, Task<OAuthChannelResult>>? ExchangeOAuthCode { get; set; }

    // MARK: - Channel created banner commands

    [RelayCommand]
    private void DismissChannelCreatedBanner()
    {
        IsChannelCreatedBannerVisible = false;
    }

    [RelayCommand]
    private void BannerCreateClientSetup()
    {
        // The banner is hidden before navigating, so it does not reappear when the user returns.
        IsChannelCreatedBannerVisible = false;
        NavigateToClientSetup?.Invoke(LastCreatedChannelId);
    }

    [RelayCommand]
    private void BannerCreateProjectKey()
    {
        IsChannelCreatedBannerVisible = false;
        NavigateToProjectKey?.Invoke(LastCreatedChannelId);
    }

    [RelayCommand]
    private void NavigateToChannelRequests(AiChannelViewModel? channel)
    {
        // A command parameter with no channel is ignored.
        if (channel == null) return;
        NavigateToRequests?.Invoke(new AiRequestNavigation { ChannelId = channel.Id });
    }

    // MARK: - Inline editor commands and validation properties

    [RelayCommand]
    private void ToggleEditAdvancedSettings()
    {
        EditAdvancedSettingsExpanded = !EditAdvancedSettingsExpanded;
    }

    public bool EditNameIsDuplicate
    {
        get
        {
            // The name is trimmed, and an empty name is never called a duplicate. Channels are
            // compared without regard to case. The channel being edited is skipped by reference,
            // so keeping its own name does not count as a clash.
            var name = (EditName ?? string.Empty).Trim();
            if (name.Length == 0)
                return false;
            return Channels.Any(channel =>
                !ReferenceEquals(channel, EditingChannel)
                && string.Equals(channel.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public bool EditBaseUrlIsEditable
    {
        get
        {
            var channel = EditingChannel;
            // When no channel is loaded, the field is editable. Otherwise the provider rules
            // decide from the channel's type, name and current base URL.
            return channel == null
                || AiGatewayProvider.AllowsBaseUrlOverride(channel.ChannelType, channel.Name, channel.BaseUrl);
        }
    }

    public string EditParticipationHint => LanguageManager.GetTranslatedText(
        EditEnabled ? "此渠道将参与路由" : "此渠道不会接收请求，但配置仍然保存");

    public ObservableCollection<AiModelChipViewModel> EditDiscoveredModels { get; } = new();

    public bool EditUseCustomModels
    {
        // Works like a radio button opposite EditUseAllModels. Setting true switches off
        // all-models mode, and setting false does nothing.
        get => !EditUseAllModels;
        set
        {
            if (value)
                EditUseAllModels = false;
        }
    }

    public bool HasEditDiscoveredModels => EditDiscoveredModels.Count > 0;

    public bool HasEditSelectedModels => EditDiscoveredModels.Any(m => m.IsSelected);

    /// <summary>
    /// Choosing any discovered model chip clears the manual model text, so the two sources are not
    /// combined. The summary is raised because it depends on the selection.
    /// </summary>
    private void OnEditSelectionChanged()
    {
        OnPropertyChanged(nameof(EditModelSelectionSummary));
        if (HasEditSelectedModels)
            EditModelsManual = string.Empty;
    }

    public bool CanDiscoverModelsForEdit => !IsEditDiscovering;

    /// <summary>
    /// The placeholder depends on the channel type being edited.
    /// </summary>
    public string EditModelsManualPlaceholder =>
        EditingChannelType == AiChannelProvider.OpenAiCompatibility
            ? "输入模型 ID（多个用逗号分隔）"
            : LanguageManager.GetTranslatedText("输入模型名称（每行一个）");

    public int EditBillingStructureIndex
    {
        get
        {
            // Maps between the combo index and the option value. A stored value that is not among
            // the options shows as index 0 but stays unchanged, and an out-of-range index passed
            // to the setter is ignored.
            var index = Array.IndexOf(BillingStructureOptions, EditBillingStructure);
            return index < 0 ? 0 : index;
        }
        set
        {
            if (value >= 0 && value < BillingStructureOptions.Length)
                EditBillingStructure = BillingStructureOptions[value];
        }
    }

    public string EditBalanceSourceHint => LanguageManager.GetTranslatedText(
        EditBalanceSource == AiChannelBalanceSource.OssBillingApi
            ? "接入上游计费，刷新时自动读取。"
            : "使用手工余额，不影响路由。");

    public int EditBalanceSourceIndex
    {
        get
        {
            // Uses the same index mapping as the billing structure: unknown values read as 0 and
            // out-of-range writes are dropped.
            var index = Array.IndexOf(BalanceSourceOptions, EditBalanceSource);
            return index < 0 ? 0 : index;
        }
        set
        {
            if (value >= 0 && value < BalanceSourceOptions.Length)
                EditBalanceSource = BalanceSourceOptions[value];
        }
    }

    public int EditOssBillingKindIndex
    {
        get
        {
            // Uses the same index mapping, here for the OSS billing kind options.
            var index = Array.IndexOf(OssBillingKindOptions, EditOssBillingKind);
            return index < 0 ? 0 : index;
        }
        set
        {
            if (value >= 0 && value < OssBillingKindOptions.Length)
                EditOssBillingKind = OssBillingKindOptions[value];
        }
    }

    /// <summary>
    /// The expiry field applies only to billing structures that have a subscription window,
    /// including the hybrid one.
    /// </summary>
    public bool EditShowSubscriptionExpiresAt =>
        EditBillingStructure is AiChannelBillingStructure.SubscriptionWindow or AiChannelBillingStructure.Hybrid;

    public bool EditShowOssBillingKind => EditBalanceSource == AiChannelBalanceSource.OssBillingApi;

    public int EditQuotaTypeIndex
    {
        get
        {
            // Uses the same index mapping for quota types and, below, for reset periods.
            var index = Array.IndexOf(QuotaLimitTypeOptions, EditQuotaType);
            return index < 0 ? 0 : index;
        }
        set
        {
            if (value >= 0 && value < QuotaLimitTypeOptions.Length)
                EditQuotaType = QuotaLimitTypeOptions[value];
        }
    }

    public int EditQuotaPeriodIndex
    {
        get
        {
            var index = Array.IndexOf(QuotaResetPeriodOptions, EditQuotaPeriod);
            return index < 0 ? 0 : index;
        }
        set
        {
            if (value >= 0 && value < QuotaResetPeriodOptions.Length)
                EditQuotaPeriod = QuotaResetPeriodOptions[value];
        }
    }

    /// <summary>
    /// A numeric limit is hidden for unlimited and balance quotas. The manual-reset control also
    /// needs the limit to be visible, so it never appears for those two types.
    /// </summary>
    public bool EditShowQuotaLimit =>
        EditQuotaType != AiChannelQuotaType.Unlimited && EditQuotaType != AiChannelQuotaType.Balance;

    public bool EditQuotaLimitIsUsd => EditQuotaType == AiChannelQuotaType.Usd;

    public bool EditShowQuotaManualReset => EditQuotaPeriod == AiChannelQuotaPeriod.ManualReset && EditShowQuotaLimit;

    // MARK: - Inline add-channel wizard commands

    [RelayCommand]
    private async Task StartOAuthLogin()
    {
        // Does nothing until a provider is chosen, because OAuth needs the selected provider.
        if (SelectedProvider == null) return;
        await StartOAuthAsync();
    }

    internal Func<bool, UserControl>? WizardViewFactory { get; set; }

    public bool IsProviderStep => WizardStep == AiGatewayChannelWizardStep.Choose;

    public bool IsConfigStep => WizardStep == AiGatewayChannelWizardStep.Config;

    public bool IsReviewStep => WizardStep == AiGatewayChannelWizardStep.ReviewSubmit;

    /// <summary>
    /// Back and Next also depend on the enum order: Back is possible after Choose, and Next is
    /// possible before ReviewSubmit.
    /// </summary>
    public bool CanGoBack => WizardStep > AiGatewayChannelWizardStep.Choose;

    public bool CanGoNext => WizardStep < AiGatewayChannelWizardStep.ReviewSubmit;

    /// <summary>
    /// On the config step, the connection test decides by Reachable when it is set, then by
    /// Success, and allows the step when there is no test result. So an untested config can go on,
    /// but a result of Reachable false, or of Success false with no Reachable value, blocks it.
    /// </summary>
    public bool NextEnabled => WizardStep switch
    {
        AiGatewayChannelWizardStep.Choose => SelectedProvider != null,
        AiGatewayChannelWizardStep.Config => !string.IsNullOrWhiteSpace(NewChannelName) && !NewChannelNameIsDuplicate
            && !string.IsNullOrWhiteSpace(NewChannelBaseUrl)
            && (TestResult?.Reachable ?? TestResult?.Success ?? true),
        _ => true,
    };

    public ObservableCollection<AiGatewayProviderItemViewModel> MainstreamProviders { get; } = new();

    public ObservableCollection<AiGatewayProviderItemViewModel> CodingPlanProviders { get; } = new();

    public ObservableCollection<AiGatewayProviderItemViewModel> ChinaProviders { get; } = new();

    public ObservableCollection<AiGatewayProviderItemViewModel> LocalProviders { get; } = new();

    public ObservableCollection<AiGatewayProviderItemViewModel> CustomProviders { get; } = new();

    public bool HasProviderSearchResults =>
        GetProviderCollections().Any(item => item.MatchesProviderSearch);

    /// <summary>
    /// A blank search matches everything, so the empty state appears only for non-blank text that
    /// matches nothing.
    /// </summary>
    public bool ShowProviderSearchEmptyState =>
        !string.IsNullOrWhiteSpace(ProviderSearchText) && !HasProviderSearchResults;

    public bool ShowMainstreamProviders => MainstreamProviders.Any(item => item.MatchesProviderSearch);

    public bool ShowCodingPlanProviders => CodingPlanProviders.Any(item => item.MatchesProviderSearch);

    public bool ShowChinaProviders => ChinaProviders.Any(item => item.MatchesProviderSearch);

    public bool ShowLocalProviders => LocalProviders.Any(item => item.MatchesProviderSearch);

    public bool ShowCustomProviders => CustomProviders.Any(item => item.MatchesProviderSearch);

    private void RefreshProviderSearchState()
    {
        // The query is trimmed. A null or empty query marks every provider as a match. Otherwise a
        // provider matches on its display name or channel type, ignoring case.
        var query = ProviderSearchText?.Trim();
        foreach (var item in GetProviderCollections())
        {
            item.MatchesProviderSearch = string.IsNullOrEmpty(query)
                || item.DisplayName.Contains(query, StringComparison.OrdinalIgnoreCase)
                || item.Provider.ChannelType.Contains(query, StringComparison.OrdinalIgnoreCase);
        }
        // Every visibility flag is computed from the match flags, so each one is raised after they
        // change.
        OnPropertyChanged(nameof(HasProviderSearchResults));
        OnPropertyChanged(nameof(ShowProviderSearchEmptyState));
        OnPropertyChanged(nameof(ShowMainstreamProviders));
        OnPropertyChanged(nameof(ShowCodingPlanProviders));
        OnPropertyChanged(nameof(ShowChinaProviders));
        OnPropertyChanged(nameof(ShowLocalProviders));
        OnPropertyChanged(nameof(ShowCustomProviders));
    }

    /// <summary>
    /// With no provider selected, the type falls back to the plain OpenAI type.
    /// </summary>
    public string SelectedChannelType => SelectedProvider?.Provider.ChannelType ?? ProviderTypeOpenAi;

    /// <summary>
    /// The translation key is built by adding the channel type to a fixed prefix.
    /// </summary>
    public string LocalizedSelectedChannelType => SelectedProvider == null
        ? ProviderTypeOpenAi
        : LanguageManager.GetTranslatedText($"ProviderDisplayName_{SelectedProvider.Provider.ChannelType}");

    public string ModelsManualPlaceholder =>
        SelectedChannelType == ProviderTypeOpenAiCompatibility
            ? "输入模型 ID（多个用逗号分隔）"
            : LanguageManager.GetTranslatedText("输入模型名称（每行一个）");

    /// <summary>
    /// The region toggle appears only for providers that have two regions.
    /// </summary>
    public bool ShowRegionToggle => SelectedProvider?.Provider.HasDualRegion ?? false;

    public bool IsGlobalRegion
    {
        // This is the radio pair for IsChinaRegion: setting true selects global, and setting false
        // is ignored.
        get => !IsChinaRegion;
        set
        {
            if (value)
                IsChinaRegion = false;
        }
    }

    public bool NewChannelNameIsDuplicate
    {
        get
        {
            // A new channel has no existing entry, so it is compared against every channel,
            // ignoring case, after trimming. An empty name is not a duplicate.
            var name = (NewChannelName ?? string.Empty).Trim();
            if (name.Length == 0)
                return false;
            return Channels.Any(channel =>
                string.Equals(channel.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    [RelayCommand]
    private void ToggleAdvancedSettings()
    {
        IsAdvancedSettingsExpanded = !IsAdvancedSettingsExpanded;
    }

    /// <summary>
    /// Collapsing also clears the dirty flag, so settings already hidden are not treated as pending
    /// edits.
    /// </summary>
    internal void CollapseAdvancedSettings()
    {
        ResetAdvancedSettingsState();
    }

    private void ResetAdvancedSettingsState()
    {
        IsAdvancedSettingsExpanded = false;
        _isAdvancedSettingsDirty = false;
    }
}

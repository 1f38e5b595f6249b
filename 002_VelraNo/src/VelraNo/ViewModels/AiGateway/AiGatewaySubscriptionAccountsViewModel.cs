/*
 * Manages the subscription-accounts page: it loads settings, providers, accounts, channels and
 * allowances, and runs the authorization flow that connects or reauthorizes an account.
 * RefreshAsync fetches settings, providers and accounts at the same time, then loads channels and
 * allowances, then resumes any pending provider connect. Connect and reauthorize commands capture
 * a write lease, confirm risk, start authorization and record pending state. A background poll
 * then waits for the new or target account to become authorized, applies the desired display name,
 * refreshes and runs onboarding verification. Most server calls go through settable delegate
 * properties that fall back to AiGatewayAdminClient.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.Views;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewaySubscriptionAccountsViewModel
    : ViewModelBase
{
    /// <summary>
    /// Shows the risk and disconnect confirmation dialogs when no confirmation delegate is set.
    /// </summary>
    private readonly DialogService _dialogService = new DialogService();

    /// <summary>
    /// Token source of the running account poll. StartPendingAccountPoll replaces it, and
    /// CancelOAuthFlowAsync and OnPageDeactivated cancel and dispose it. Each poll loop checks the
    /// token it captured, so replacing the source stops the old loop.
    /// </summary>
    private CancellationTokenSource _pollCts;

    /// <summary>
    /// Session id from the latest authorization start. Cancel paths read it and null it before
    /// awaiting anything, so each session is cancelled on the server at most once.
    /// </summary>
    private string _pendingSessionId;

    /// <summary>
    /// Provider of the pending authorization. While it is null, HasCompletedAuthorization returns
    /// false, so a poll that is still running cannot report completion.
    /// </summary>
    private string _pendingProvider;

    /// <summary>
    /// Account being reauthorized, or null for a new connection. A value here switches detection
    /// from "a new account appeared" to "this account became authorized".
    /// </summary>
    private string _pendingTargetAccountId;

    /// <summary>
    /// Status the target account had when reauthorization began, taken from the Accounts list at
    /// that moment.
    /// </summary>
    private string _pendingTargetStatus;

    /// <summary>
    /// Ids of this provider's accounts that existed before a new connection started. An authorized
    /// account whose id is not in the set marks completion. Ids are compared ordinally.
    /// </summary>
    private HashSet<string> _knownProviderAccountIds = new(StringComparer.Ordinal);

    /// <summary>
    /// Time after which the poll loop stops and the flow is treated as timed out.
    /// </summary>
    private DateTimeOffset _pollDeadline;

    /// <summary>
    /// Lease captured when authorization started. After the poll detects completion, it is reused
    /// for the display-name update and onboarding verification. It is null when nothing is pending.
    /// </summary>
    private AiGatewayWriteGate.Lease? _authorizationLease;

    /// <summary>
    /// Each change raises the three AllowanceIs* flags, and OnAllowanceStateChanged also raises
    /// AllowanceListIsEmpty.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AllowanceIsLoading))]
    [NotifyPropertyChangedFor(nameof(AllowanceIsError))]
    [NotifyPropertyChangedFor(nameof(AllowanceIsLoaded))]
    private AllowanceLoadState _allowanceState;

    /// <summary>
    /// Guards RefreshAsync: a second refresh started while this is true returns immediately and
    /// does nothing.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string _errorMessage;

    [ObservableProperty]
    private string _statusMessage;

    [ObservableProperty]
    private string _warningMessage;

    /// <summary>
    /// Set when login is required or the server reports a VIP or upgrade error. A successful load
    /// clears it unless login is still required.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GateHintMessage))]
    private bool _isVipGated;

    /// <summary>
    /// Stage marker compared against four daa.eqy values by the OAuthIs* flags. It starts at the
    /// same value that ResetOAuthFlow and CancelOAuthFlowAsync restore.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OAuthIsReady))]
    [NotifyPropertyChangedFor(nameof(OAuthIsAuthorizing))]
    [NotifyPropertyChangedFor(nameof(OAuthIsSuccess))]
    [NotifyPropertyChangedFor(nameof(OAuthIsVerificationFailed))]
    private string _oAuthStage = daa.eqy.CYq();

    [ObservableProperty]
    private string _latestAuthorizationUrl;

    [ObservableProperty]
    private SubscriptionAccount _oAuthResultAccount;

    /// <summary>
    /// Name the user wants for the new account. A non-blank value enables
    /// OAuthCanBeginAuthorization. The poll applies it once the account is authorized.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OAuthCanBeginAuthorization))]
    private string _oAuthDesiredDisplayName;

    /// <summary>
    /// One-shot flag: when set, the next connect or reauthorize skips the risk dialog. Both
    /// commands reset it whatever the outcome.
    /// </summary>
    private bool _isRiskAcknowledged;

    /// <summary>
    /// Created on first use by VerifyAccountAsync and kept for retries. CancelOAuthFlowAsync
    /// cancels and drops it.
    /// </summary>
    private AiGatewayOnboardingCompletionGate _onboardingGate;

    [ObservableProperty]
    private bool _featureEnabled;

    [ObservableProperty]
    private bool _isUpdatingFeature;

    [ObservableProperty]
    private int _selectedSubscriptionTabIndex = 0;

    /// <summary>
    /// Account to highlight; any non-blank new value starts a highlight pulse through
    /// OnFocusedAccountIdChanged.
    /// </summary>
    [ObservableProperty]
    private string _focusedAccountId;

    /// <summary>
    /// Opacity of the highlight, animated by PulseFocusedAccountAsync between 1 and 0.
    /// </summary>
    [ObservableProperty]
    private double _focusedAccountPulseOpacity;

    public ObservableCollection<SubscriptionProviderInfo> Providers { get; } = new();

    public ObservableCollection<SubscriptionAccount> Accounts { get; } = new();

    internal AiGatewayWriteGate.Lease? AuthorizationLease => _authorizationLease;

    /// <summary>
    /// Account fetch used by the poll loop; when null it uses
    /// AiGatewayAdminClient.GetSubscriptionAccountsAsync.
    /// </summary>
    internal Func<Task<List<SubscriptionAccount>>> PollAccountsAsync
    {
        get;
        set;
    }

    /// <summary>
    /// Not raised by the collection itself; RefreshAsync raises it after reloading Accounts.
    /// </summary>
    public string AccountStatusSummaryText
    {
        get
        {
            // Format argument 0 is the count of accounts not needing action and argument 1 the
            // count needing it. With 5 accounts, 2 of which need action, the arguments are 3 and
            // 2.
            var n = Accounts.Count(a => a.NeedsUserAction);
            var na = Accounts.Count - n;
            return string.Format(CultureInfo.CurrentCulture,
                LanguageManager.GetTranslatedText("ai_gateway.subscription.status.summary"),
                na,
                n);
        }
    }

    public bool HasActionAccounts => Accounts.Any(a => a.NeedsUserAction);

    private List<AiAllowance> _allowances = new();

    public bool AllowanceIsLoading => AllowanceState == AllowanceLoadState.Loading;
    public bool AllowanceIsError => AllowanceState == AllowanceLoadState.Error;
    public bool AllowanceIsLoaded => AllowanceState == AllowanceLoadState.Loaded;
    /// <summary>
    /// True only after a successful load returned nothing. A failed load also leaves an empty list,
    /// but then the state is Error, so this stays false.
    /// </summary>
    public bool AllowanceListIsEmpty => AllowanceIsLoaded && _allowances.Count == 0;

    internal Func<Task<List<AiAllowance>>> GetAllowancesAsync
    {
        get;
        set;
    }

    /// <summary>
    /// Builds the gate page; the argument says whether login is required rather than an upgrade.
    /// </summary>
    internal Func<bool, UserControl> GatePageFactory
    {
        get;
        set;
    }

    public string GateHintMessage => AiGatewayUiSafety.IsLoginRequired
        ? LanguageManager.GetTranslatedText("ai_gateway.vip.login_required")
        : LanguageManager.GetTranslatedText(daa.eqy.aru());

    /// <summary>
    /// Sends a navigation request on the default weak-reference messenger with a weak reference to
    /// this view model as its source. Without a factory it uses LoginView when login is required
    /// and UpgradePromptView otherwise.
    /// </summary>
    private void OpenGatePage()
    {
        var loginRequired = AiGatewayUiSafety.IsLoginRequired;
        var messenger = WeakReferenceMessenger.Default;
        var message = new AiGatewayLoginNavigationRequest();
        message.SetSource(new WeakReference(this));
        var factory = GatePageFactory;
        UserControl page;
        if (factory == null)
        {
            if (loginRequired)
            {
                page = new LoginView();
            }
            else
            {
                page = new UpgradePromptView();
            }
        }
        else
        {
            page = factory(loginRequired);
        }
        message.Page = page;
        messenger.Send(message);
    }

    /// <summary>
    /// Takes a lease only to evaluate it. The prompt side effects of IsWriteAllowed still happen
    /// when writing is blocked.
    /// </summary>
    private bool CanWrite()
    {
        return TryCaptureWriteLease(out _);
    }

    private bool TryCaptureWriteLease(out AiGatewayWriteGate.Lease lease)
    {
        lease = AiGatewayWriteGate.CaptureLease();
        return IsWriteAllowed(lease);
    }

    /// <summary>
    /// Evaluates the lease with VIP treated as known and no account deletion pending. For any block
    /// reason it sets ErrorMessage and sends the gate prompt, so callers only need to return on
    /// false.
    /// </summary>
    private bool IsWriteAllowed(AiGatewayWriteGate.Lease lease)
    {
        var reason = AiGatewayWriteGate.EvaluateLease(lease, vipKnown: true, accountDeletionPending: false, hasCompletedPendingAccountDeletion: false);
        if (reason == AiGatewayWriteBlockReason.None)
        {
            return true;
        }
        ErrorMessage = AiGatewayGatePrompt.Text(reason);
        AiGatewayGatePrompt.Send(reason, this, GatePageFactory);
        return false;
    }

    [RelayCommand]
    private void OpenUpgradePrompt()
    {
        OpenGatePage();
    }

    internal bool IsRiskAcknowledged
    {
        get => _isRiskAcknowledged;
        set => _isRiskAcknowledged = value;
    }

    public bool OAuthIsReady => OAuthStage == daa.eqy.CYq();
    public bool OAuthIsAuthorizing => OAuthStage == daa.eqy.CYR();
    public bool OAuthIsSuccess => OAuthStage == daa.eqy.afk();
    public bool OAuthIsVerificationFailed => OAuthStage == daa.eqy.CYr();

    internal Func<AiGatewayOnboardingVerifyRequest, AiGatewayWriteGate.Lease, Task<AiGatewayOnboardingVerifyResponse>> VerifyOnboardingAsync
    {
        get;
        set;
    } = AiGatewayAdminClient.VerifyOnboardingAsync;

    public bool CanRetryOnboardingVerification => _onboardingGate?.CanRetry ?? false;

    public bool OAuthCanBeginAuthorization => !string.IsNullOrWhiteSpace(OAuthDesiredDisplayName);

    /// <summary>
    /// Prepares a fresh flow in the ready stage and prefills the desired name from the account (for
    /// reauthorization) or else from the provider. It leaves the pending session and the poll
    /// untouched.
    /// </summary>
    internal void ResetOAuthFlow(SubscriptionProviderInfo p = null, SubscriptionAccount y = null)
    {
        OAuthStage = daa.eqy.CYq();
        LatestAuthorizationUrl = null;
        OAuthResultAccount = null;
        ErrorMessage = null;
        StatusMessage = null;
        OAuthDesiredDisplayName = y?.DisplayName ?? p?.Name;
    }

    /// <summary>
    /// Renames a freshly authorized account to the trimmed desired name and returns the server's
    /// updated account. It returns the input unchanged when the name is empty, longer than
    /// MaximumDisplayNameLength, or equal to the current name. For example, "  Work  " against
    /// "Work" trims to an equal name, so no call is made. A missing or blocked lease and any
    /// exception are logged and also return the input, so a rename failure never fails the
    /// authorization.
    /// </summary>
    internal async Task<SubscriptionAccount> ApplyDesiredDisplayNameAsync(SubscriptionAccount account, AiGatewayWriteGate.Lease? gateLease)
    {
        var name = OAuthDesiredDisplayName?.Trim();
        if (string.IsNullOrEmpty(name)
            || name.Length > MaximumDisplayNameLength
            || string.Equals(name, account.DisplayName, StringComparison.Ordinal))
        {
            return account;
        }
        try
        {
            AiGatewayWriteGate.Lease lease;
            // Without a lease from a started authorization there is nothing to authorize the write
            // with, so the rename is skipped.
            if (gateLease.HasValue)
            {
                lease = gateLease.Value;
            }
            else
            {
                DebugLog.Log(daa.eqy.DBP(), daa.eqy.DBp(), daa.eqy.DBo());
                return account;
            }

            if (AiGatewayWriteGate.EvaluateLease(lease, true, false, false) != AiGatewayWriteBlockReason.None)
            {
                DebugLog.Log(daa.eqy.DBQ(), daa.eqy.DBp(), daa.eqy.DBo());
                return account;
            }

            var request = new SubscriptionUpdateRequest
            {
                DisplayName = name
            };
            var updateAccount = UpdateAccountAsync;
            if (updateAccount != null)
            {
                return await updateAccount(account.Id, request);
            }
            return await AiGatewayAdminClient.UpdateSubscriptionAccountAsync(account.Id, request, lease);
        }
        catch (Exception ex)
        {
            DebugLog.Log(daa.eqy.DBq() + ex.GetType().Name, daa.eqy.DBp(), daa.eqy.DBo());
            return account;
        }
    }

    /// <summary>
    /// Stops the whole flow. The session id is taken and cleared before any await, so the poll's
    /// timeout branch finds it null and does not cancel it again. The poll is cancelled before the
    /// pending state is cleared, and the server session is cancelled last, only when an id existed.
    /// </summary>
    internal async Task CancelOAuthFlowAsync()
    {
        var sessionId = _pendingSessionId;
        _pendingSessionId = null;
        _pollCts?.Cancel();
        _pollCts?.Dispose();
        _pollCts = null;
        ClearPendingAuthorization();
        OAuthStage = daa.eqy.CYq();
        LatestAuthorizationUrl = null;
        OAuthResultAccount = null;
        OAuthDesiredDisplayName = null;
        IsRiskAcknowledged = false;
        _onboardingGate?.Cancel();
        _onboardingGate = null;
        // CanRetryOnboardingVerification is derived from the gate that was just dropped, so its
        // change has to be raised by hand.
        OnPropertyChanged(nameof(CanRetryOnboardingVerification));
        if (string.IsNullOrWhiteSpace(sessionId))
        {
            return;
        }
        await (CancelSessionAsync ?? CancelSessionDefaultAsync)(sessionId);
    }

    public bool HasAccounts => Accounts.Count > 0;

    /// <summary>
    /// Sets full opacity for 250 ms, then zero, and after another 1150 ms clears the focus, all on
    /// the UI thread. The focus is cleared only if the same account is still focused, so an older
    /// pulse cannot clear a newer focus.
    /// </summary>
    private async Task PulseFocusedAccountAsync(string accountId)
    {
        await Dispatcher.UIThread.InvokeAsync(() => FocusedAccountPulseOpacity = 1d);
        await Task.Delay(250);
        await Dispatcher.UIThread.InvokeAsync(() => FocusedAccountPulseOpacity = 0d);
        await Task.Delay(1150);
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (FocusedAccountId == accountId)
            {
                FocusedAccountId = null;
            }
        });
    }

    internal Func<Task<SubscriptionFeatureSettings>> GetFeatureSettingsAsync
    {
        get;
        set;
    }

    internal Func<Task<List<SubscriptionProviderInfo>>> GetSubscriptionProvidersAsync
    {
        get;
        set;
    }

    internal Func<Task<List<SubscriptionAccount>>> GetAccountsAsync
    {
        get;
        set;
    }

    internal Func<string, string, Task<SubscriptionAuthorizationResult>> BeginReauthorizationAsync
    {
        get;
        set;
    }

    internal Func<string, string, Task<SubscriptionAuthorizationResult>> BeginAuthorizationAsync
    {
        get;
        set;
    }

    internal Func<Task<bool?>> ConfirmRiskAsync
    {
        get;
        set;
    }

    internal Func<Task<bool?>> ConfirmReauthorizeRiskAsync
    {
        get;
        set;
    }

    internal Action<SubscriptionAuthorizationResult, string> AuthorizationStarted
    {
        get;
        set;
    }

    internal Func<string> CurrentFocusAnchorIdGetter
    {
        get;
        set;
    }

    internal Func<string, Task> CancelSessionAsync { get; set; }

    internal IPeriodicRefreshTimer AutoRefreshTimer { get; set; }

    /// <summary>
    /// SaveEditAsync enforces the priority bounds; SaveEditAsync and ApplyDesiredDisplayNameAsync
    /// both enforce the name length.
    /// </summary>
    internal const int MinimumTypedPriority = -10000;
    internal const int MaximumTypedPriority = 10000;
    internal const int MaximumDisplayNameLength = 128;

    internal Func<string, SubscriptionUpdateRequest, Task<SubscriptionAccount>> UpdateAccountAsync
    {
        get;
        set;
    }

    internal Func<bool, Task<SubscriptionFeatureSettings>> UpdateFeatureSettingsAsync
    {
        get;
        set;
    }

    internal Func<string, Task<SubscriptionAccount>> RefreshAccountStateAsync
    {
        get;
        set;
    }

    internal Func<string, Task<SubscriptionDisconnectResult>> DisconnectSubscriptionAsync
    {
        get;
        set;
    }

    internal Func<Task<bool?>> ConfirmDisconnectAsync
    {
        get;
        set;
    }

    /// <summary>
    /// Refresh run after a toggle or disconnect; when null, RefreshAsync is used.
    /// </summary>
    internal Func<Task> PostDataChangeRefreshAsync
    {
        get;
        set;
    }

    internal string PendingSessionId => _pendingSessionId;

    internal void ClearPendingSessionId()
    {
        _pendingSessionId = null;
    }

    /// <summary>
    /// As an async void timer callback it must catch everything itself; only the exception type
    /// name is logged.
    /// </summary>
    private async void OnAutoRefreshTick()
    {
        try
        {
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            DebugLog.Log(daa.eqy.DbB() + ex.GetType().Name, daa.eqy.cZe(), daa.eqy.DBo());
        }
    }

    /// <summary>
    /// Applies the focus anchor, starts a refresh without awaiting it, creates a dispatcher timer
    /// on first activation and starts it with PostActivateDelay (20 seconds) before ticking.
    /// </summary>
    public override void OnPageActivated()
    {
        base.OnPageActivated();
        SetFocusedAccount(CurrentFocusAnchorIdGetter?.Invoke());
        _ = RefreshAsync();
        if (AutoRefreshTimer == null)
        {
            AutoRefreshTimer = new DispatcherPeriodicRefreshTimer();
        }
        AutoRefreshTimer.Start(PostActivateDelay, OnAutoRefreshTick);
    }

    /// <summary>
    /// Performs the same pending-flow teardown as CancelOAuthFlowAsync but keeps the OAuth stage
    /// and the names. The server-side session cancel is started on the thread pool and not awaited,
    /// so deactivation does not wait for the network.
    /// </summary>
    public override void OnPageDeactivated()
    {
        var sessionId = _pendingSessionId;
        _pendingSessionId = null;
        _pollCts?.Cancel();
        _pollCts?.Dispose();
        _pollCts = null;
        ClearPendingAuthorization();
        AutoRefreshTimer?.Stop();
        if (!string.IsNullOrEmpty(sessionId))
        {
            var cancelSession = CancelSessionAsync ?? CancelSessionDefaultAsync;
            Task.Run(() => cancelSession(sessionId));
        }
        base.OnPageDeactivated();
    }

    private static async Task CancelSessionDefaultAsync(string sessionId)
    {
        await AiGatewayAdminClient.CancelSessionAsync(sessionId, default(CancellationToken));
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        if (IsLoading)
        {
            return;
        }
        IsLoading = true;
        ErrorMessage = null;
        // A login requirement marks the page gated before fetching; the fetches still run.
        if (AiGatewayUiSafety.IsLoginRequired)
        {
            IsVipGated = true;
            ErrorMessage = LanguageManager.GetTranslatedText("ai_gateway.vip.login_required");
        }
        try
        {
            // The settings, providers and accounts fetches run concurrently.
            var settingsTask = (GetFeatureSettingsAsync ?? AiGatewayAdminClient.GetSubscriptionFeatureSettingsAsync)();
            var providersTask = (GetSubscriptionProvidersAsync ?? AiGatewayAdminClient.GetSubscriptionProvidersAsync)();
            var accountsTask = (GetAccountsAsync ?? AiGatewayAdminClient.GetSubscriptionAccountsAsync)();
            await Task.WhenAll(settingsTask, providersTask, accountsTask);
            // Task.WhenAll has completed, so reading Result here does not block.
            FeatureEnabled = settingsTask.Result.Enabled;
            Providers.Clear();
            foreach (var p in providersTask.Result)
            {
                Providers.Add(p);
            }
            Accounts.Clear();
            foreach (var acct in accountsTask.Result)
            {
                Accounts.Add(acct);
            }
            // These properties are computed from Accounts and are not raised by Clear or Add, so
            // they are raised explicitly.
            OnPropertyChanged(nameof(AccountStatusSummaryText));
            OnPropertyChanged(nameof(HasActionAccounts));
            OnPropertyChanged(nameof(HasAccounts));
            // Successful load -> clear VIP gated flag so the upgrade view is removed.
            if (!AiGatewayUiSafety.IsLoginRequired)
            {
                IsVipGated = false;
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = GenericErrorMessage;
            // VIP-required errors show the upgrade prompt instead of a
            // permanent error state.
            var istyped = ex as AiGatewayAdminException;
            // A non-admin exception gives a null istyped, which matches neither kind, so only the
            // generic error is shown.
            if (istyped?.Kind is AiGatewayAdminErrorKind.VipRequired
                or AiGatewayAdminErrorKind.FeatureRequiresUpgrade)
            {
                IsVipGated = true;
            }
            DebugLog.Log(daa.eqy.DBy() + ex.GetType().Name, daa.eqy.cct(), daa.eqy.DBo());
        }
        finally
        {
            IsLoading = false;
        }

        try
        {
            // A failed channel fetch falls back to an empty list so the coding plans can still be
            // rebuilt.
            _channels = await (GetChannelsAsync ?? AiGatewayAdminClient.GetChannelsAsync)();
        }
        catch (Exception ex)
        {
            _channels = new List<AiChannel>();
            DebugLog.Log(daa.eqy.DBZ() + ex.GetType().Name, daa.eqy.cct(), daa.eqy.DBo());
        }
        await LoadAllowancesAsync();
        await ConnectPendingProviderAsync();
    }

    /// <summary>
    /// On failure the allowance list is emptied. In both cases the allowances are reattached and
    /// the plans rebuilt, so rows never keep allowances from an earlier load.
    /// </summary>
    internal async Task LoadAllowancesAsync()
    {
        AllowanceState = AllowanceLoadState.Loading;
        try
        {
            var l = await (GetAllowancesAsync ?? AiGatewayAdminClient.GetAllowancesAsync)();
            _allowances = l;
            AllowanceState = AllowanceLoadState.Loaded;
        }
        catch (Exception ex)
        {
            _allowances = new List<AiAllowance>();
            AllowanceState = AllowanceLoadState.Error;
            DebugLog.Log(daa.eqy.DBu() + ex.GetType().Name, daa.eqy.cyI(), daa.eqy.DBo());
        }
        OnPropertyChanged(nameof(AllowanceListIsEmpty));
        AttachAllowancesToAccounts();
        RebuildCodingPlans();
    }

    internal Func<Task<List<AiChannel>>> GetChannelsAsync
    {
        get;
        set;
    }

    internal Action<string> OpenChannelRequested
    {
        get;
        set;
    }

    internal void SetChannels(List<AiChannel> channels)
    {
        _channels = channels;
    }

    internal static readonly TimeSpan PostActivateDelay = TimeSpan.FromSeconds(20);

    [ObservableProperty]
    private string _editingAccountId;

    [ObservableProperty]
    private string _editingDisplayName;

    [ObservableProperty]
    private decimal _editingPriority = 0;

    private List<AiChannel> _channels = new();

    public ObservableCollection<CodingPlanChannelRow> CodingPlans { get; } = new();

    public bool HasCodingPlans => CodingPlans.Count > 0;

    /// <summary>
    /// Rebuilds the rows from the current channels and allowances and raises HasCodingPlans, which
    /// the collection changes do not raise.
    /// </summary>
    internal void RebuildCodingPlans()
    {
        var rows = AiGatewayCodingPlanCatalog.Build(_channels, _allowances);
        CodingPlans.Clear();
        foreach (var row in rows)
        {
            CodingPlans.Add(row);
        }
        OnPropertyChanged(nameof(HasCodingPlans));
    }

    [RelayCommand]
    private void OpenCodingPlanChannel(CodingPlanChannelRow row)
    {
        if (row == null || string.IsNullOrWhiteSpace(row.ChannelId))
        {
            return;
        }
        OpenChannelRequested?.Invoke(row.ChannelId);
    }

    [RelayCommand]
    private async Task RetryAllowancesAsync()
    {
        await LoadAllowancesAsync();
    }

    /// <summary>
    /// Groups allowances whose ResourceType is "oauth" by ResourceId and gives each account its
    /// group, or an empty list and a null Allowance. For example, allowances A and B for r1 and C
    /// for r2 give account r1 the list [A, B] and Allowance A. Assigning the same item back to
    /// Accounts[i] raises a replace change so bound rows re-read it.
    /// </summary>
    private void AttachAllowancesToAccounts()
    {
        if (Accounts.Count == 0)
        {
            return;
        }

        var ymap = _allowances
            .Where(x => x.ResourceType == "oauth")
            .GroupBy(x => x.ResourceId)
            .ToDictionary(g => g.Key, g => g.ToList());

        for (var i = 0; i < Accounts.Count; i++)
        {
            var a = Accounts[i];
            var list = ymap.GetValueOrDefault(a.Id) ?? new List<AiAllowance>();
            a.Allowances = list;
            a.Allowance = list.FirstOrDefault();
            Accounts[i] = a;
        }
    }

    /// <summary>
    /// Provider requested from outside, to be connected once providers are loaded and the feature
    /// is enabled.
    /// </summary>
    [ObservableProperty]
    private string _pendingConnectProviderId;

    /// <summary>
    /// True while a pending connect waits for the feature to be enabled through AgreeRiskAsync.
    /// </summary>
    [ObservableProperty]
    private bool _isPendingConnectAwaitingRisk;

    [RelayCommand]
    private async Task AgreeRiskAsync()
    {
        if (!TryCaptureWriteLease(out var lease))
        {
            return;
        }
        if (IsUpdatingFeature || IsLoading || FeatureEnabled)
        {
            return;
        }
        var previousEnabled = FeatureEnabled;
        IsUpdatingFeature = true;
        FeatureEnabled = true;
        ErrorMessage = null;
        try
        {
            // The same lease is evaluated again right before the write. Returning here still runs
            // finally, with FeatureEnabled reverted, so no pending connect starts.
            if (!IsWriteAllowed(lease))
            {
                FeatureEnabled = previousEnabled;
                return;
            }
            var settings = await (UpdateFeatureSettingsAsync ?? (enabled => AiGatewayAdminClient.UpdateSubscriptionFeatureSettingsAsync(enabled, lease)))(FeatureEnabled);
            FeatureEnabled = settings.Enabled;
            // The provider list is reloaded through AiGatewayAdminClient directly, not through
            // GetSubscriptionProvidersAsync.
            var providers = await AiGatewayAdminClient.GetSubscriptionProvidersAsync();
            Providers.Clear();
            foreach (var p in providers)
            {
                Providers.Add(p);
            }
        }
        catch (Exception ex)
        {
            FeatureEnabled = previousEnabled;
            ErrorMessage = LanguageManager.GetTranslatedText(daa.eqy.DBN());
            DebugLog.Log(daa.eqy.DBn() + ex.GetType().Name, daa.eqy.DBO(), daa.eqy.DBo());
        }
        finally
        {
            IsUpdatingFeature = false;
            // 服务端确认启用后才连接待定的提供方
            OnFeatureEnabledChanged(FeatureEnabled);
        }
    }

    [RelayCommand]
    private async Task ConnectProviderAsync(SubscriptionProviderInfo provider)
    {
        if (!TryCaptureWriteLease(out var lease)) return;
        ErrorMessage = null;
        StatusMessage = null;
        if (!AiGatewayUiSafety.IsSubscriptionConnectEnabled(FeatureEnabled, provider.Available, provider.Enabled))
        {
            ErrorMessage = LanguageManager.GetTranslatedText("ai_gateway.subscription.feature.disabled");
            return;
        }

        bool? ok = IsRiskAcknowledged
            ? true
            : await (ConfirmRiskAsync ?? RequestRiskAcknowledgementAsync)();
        IsRiskAcknowledged = false;
        if (ok != true) return;
        if (!IsWriteAllowed(lease)) return;
        try
        {
            var result = await (BeginAuthorizationAsync ?? ((providerId, riskAckVersion) => AiGatewayAdminClient.StartSubscriptionAuthorizationAsync(providerId, riskAckVersion, lease)))(provider.Id, provider.RiskAckVersion);
            _pendingSessionId = result.SessionId;
            BeginPendingAuthorization(result, provider.Id, null, lease);
            (AuthorizationStarted ?? OnAuthorizationStarted)(result, provider.Id);
        }
        catch (Exception ex)
        {
            ErrorMessage = GenericErrorMessage;
            DebugLog.Log(daa.eqy.DBr() + ex.GetType().Name, daa.eqy.DBS(), daa.eqy.DBo());
        }
    }

    /// <summary>
    /// Default reaction to a started authorization: shows the URL, enters the authorizing stage and
    /// starts the poll. When AuthorizationStarted is set, this poll is not started here.
    /// </summary>
    private void OnAuthorizationStarted(SubscriptionAuthorizationResult result, string providerId)
    {
        LatestAuthorizationUrl = result.AuthorizationUrl;
        OAuthStage = daa.eqy.CYR();
        StatusMessage = LanguageManager.GetTranslatedText("ai_gateway.subscription.oauth.browser_open_hint");
        StartPendingAccountPoll();
    }

    [RelayCommand]
    private async Task ReauthorizeAccountAsync(SubscriptionAccount account)
    {
        if (!TryCaptureWriteLease(out var lease)) return;
        ErrorMessage = null;
        StatusMessage = null;
        if (account == null) return;
        var provider = Providers.FirstOrDefault(x => x.Id == account.Provider);
        if (provider == null || string.IsNullOrEmpty(provider.RiskAckVersion))
        {
            ErrorMessage = GenericErrorMessage;
            DebugLog.Log(daa.eqy.DBV() + account.Id + daa.eqy.DBv() + account.Provider, daa.eqy.DBW(), daa.eqy.DBo());
            return;
        }
        if (!FeatureEnabled)
        {
            ErrorMessage = LanguageManager.GetTranslatedText("ai_gateway.subscription.feature.disabled");
            return;
        }
        bool? confirmed = IsRiskAcknowledged
            ? true
            : await (ConfirmReauthorizeRiskAsync ?? RequestRiskAcknowledgementAsync)();
        IsRiskAcknowledged = false;
        if (confirmed != true) return;
        if (!IsWriteAllowed(lease)) return;
        try
        {
            var result = await (BeginReauthorizationAsync ?? ((targetId, riskAckVersion) => AiGatewayAdminClient.ReauthorizeSubscriptionAccountAsync(targetId, riskAckVersion, lease)))(account.Id, provider.RiskAckVersion);
            _pendingSessionId = result.SessionId;
            BeginPendingAuthorization(result, provider.Id, account.Id, lease);
            (AuthorizationStarted ?? OnAuthorizationStarted)(result, provider.Id);
        }
        catch (Exception ex)
        {
            ErrorMessage = GenericErrorMessage;
            DebugLog.Log(daa.eqy.DBX() + ex.GetType().Name, daa.eqy.DBW(), daa.eqy.DBo());
        }
    }

    private async Task<bool?> RequestRiskAcknowledgementAsync()
    {
        return await _dialogService.ShowConfirmation(
            LanguageManager.GetTranslatedText("ai_gateway.subscription.risk.title"),
            LanguageManager.GetTranslatedText("ai_gateway.subscription.risk.body"),
            LanguageManager.GetTranslatedText("ai_gateway.subscription.risk.button"),
            false,
            null,
            null);
    }

    /// <summary>
    /// Blank ids become null. Setting the id that is already focused raises no change, so no new
    /// pulse starts.
    /// </summary>
    internal void SetFocusedAccount(string accountId)
    {
        FocusedAccountId = string.IsNullOrWhiteSpace(accountId) ? null : accountId;
    }

    internal void SetPendingConnectProvider(string providerId)
    {
        PendingConnectProviderId = string.IsNullOrWhiteSpace(providerId) ? null : providerId;
        IsPendingConnectAwaitingRisk = false;
    }

    /// <summary>
    /// An unknown provider drops the request. A disabled feature keeps the request and flags it as
    /// awaiting risk, so AgreeRiskAsync can resume it. Otherwise the request is cleared before
    /// connecting, so a re-entrant call cannot connect the same provider twice.
    /// </summary>
    internal async Task ConnectPendingProviderAsync()
    {
        var providerId = PendingConnectProviderId;
        if (string.IsNullOrEmpty(providerId))
        {
            return;
        }
        var provider = Providers.FirstOrDefault(x => x.Id == providerId);
        if (provider == null)
        {
            PendingConnectProviderId = null;
            IsPendingConnectAwaitingRisk = false;
            return;
        }
        if (!FeatureEnabled)
        {
            IsPendingConnectAwaitingRisk = true;
            return;
        }
        PendingConnectProviderId = null;
        IsPendingConnectAwaitingRisk = false;
        await ConnectProviderAsync(provider);
    }

    [RelayCommand]
    private async Task RefreshAccountAsync(SubscriptionAccount account)
    {
        if (!TryCaptureWriteLease(out var lease)) return;
        try
        {
            if (!IsWriteAllowed(lease)) return;
            await (RefreshAccountStateAsync ?? (targetId => AiGatewayAdminClient.RefreshSubscriptionAccountAsync(targetId, lease)))(account.Id);
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = GenericErrorMessage;
            DebugLog.Log(daa.eqy.DBx() + ex.GetType().Name, daa.eqy.DBY(), daa.eqy.DBo());
        }
    }

    [RelayCommand]
    private async Task ToggleAccountAsync(SubscriptionAccount account)
    {
        var enabling = !account.Enabled;
        var lease = default(AiGatewayWriteGate.Lease);
        if (enabling && !TryCaptureWriteLease(out lease)) return;
        try
        {
            if (enabling && !IsWriteAllowed(lease)) return;
            var request = new SubscriptionUpdateRequest { Enabled = !account.Enabled };
            var updateAccount = UpdateAccountAsync;
            await (updateAccount != null
                ? updateAccount(account.Id, request)
                : AiGatewayAdminClient.UpdateSubscriptionAccountAsync(account.Id, request, lease));
            await (PostDataChangeRefreshAsync ?? RefreshAsync)();
        }
        catch (Exception ex)
        {
            ErrorMessage = GenericErrorMessage;
            DebugLog.Log(daa.eqy.Dbb() + ex.GetType().Name, daa.eqy.DbC(), daa.eqy.DBo());
        }
    }

    [RelayCommand]
    private async Task DisconnectAccountAsync(SubscriptionAccount account)
    {
        var confirmDisconnect = ConfirmDisconnectAsync;
        bool? confirmed;
        if (confirmDisconnect != null)
        {
            confirmed = await confirmDisconnect();
        }
        else
        {
            confirmed = await _dialogService.ShowConfirmation(
                LanguageManager.GetTranslatedText(daa.eqy.aDJ()),
                LanguageManager.GetTranslatedText(daa.eqy.DBs()),
                LanguageManager.GetTranslatedText(daa.eqy.aDJ()),
                true,
                null,
                null);
        }
        if (confirmed != true)
        {
            return;
        }
        try
        {
            ErrorMessage = null;
            StatusMessage = null;
            WarningMessage = null;
            var result = await (DisconnectSubscriptionAsync ?? AiGatewayAdminClient.DisconnectSubscriptionAccountAsync)(account.Id);
            if (!result.LocalCredentialsDeleted)
            {
                ErrorMessage = LanguageManager.GetTranslatedText("ai_gateway.subscription.disconnect_failed");
                return;
            }

            EditingAccountId = null;
            EditingDisplayName = null;
            // The messages are set after the refresh because RefreshAsync clears ErrorMessage when
            // it starts.
            await (PostDataChangeRefreshAsync ?? RefreshAsync)();
            var remoteRevoke = result.RemoteRevoke;
            if (remoteRevoke == daa.eqy.BkK())
            {
                StatusMessage = LanguageManager.GetTranslatedText(AiGatewayUiSafety.SubscriptionRemoteRevokeResultKey(result.RemoteRevoke));
            }
            else if (remoteRevoke == daa.eqy.afn())
            {
                WarningMessage = LanguageManager.GetTranslatedText(AiGatewayUiSafety.SubscriptionRemoteRevokeResultKey(result.RemoteRevoke));
            }
            else if (remoteRevoke == daa.eqy.aGX())
            {
                ErrorMessage = LanguageManager.GetTranslatedText(AiGatewayUiSafety.SubscriptionRemoteRevokeResultKey(result.RemoteRevoke));
            }
            else
            {
                WarningMessage = LanguageManager.GetTranslatedText(AiGatewayUiSafety.SubscriptionRemoteRevokeResultKey(result.RemoteRevoke));
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = GenericErrorMessage;
            DebugLog.Log(daa.eqy.DBt() + ex.GetType().Name, daa.eqy.DBU(), daa.eqy.DBo());
        }
    }

    /// <summary>
    /// Polls every 2 seconds until the token is cancelled or the deadline passes. The pending
    /// fields are read fresh on every pass, while the lease is captured once. On completion, the
    /// rename runs off the UI thread; the refresh, result selection and verification run on it, and
    /// then the pending state is cleared. Any other exception is logged and polling continues.
    /// </summary>
    private void StartPendingAccountPoll()
    {
        _pollCts?.Cancel();
        _pollCts?.Dispose();
        _pollCts = new CancellationTokenSource();
        var token = _pollCts.Token;
        var lease = _authorizationLease;
        Task.Run(async () =>
        {
            while (!token.IsCancellationRequested && DateTimeOffset.UtcNow < _pollDeadline)
            {
                try
                {
                    // Waiting first puts the first check 2 seconds after start. Cancellation
                    // during the wait throws OperationCanceledException and exits without the
                    // timeout handling.
                    await Task.Delay(TimeSpan.FromSeconds(2), token);
                    var accounts = await (PollAccountsAsync ?? AiGatewayAdminClient.GetSubscriptionAccountsAsync)();
                    if (!HasCompletedAuthorization(accounts, _pendingProvider, _pendingTargetAccountId, _pendingTargetStatus, _knownProviderAccountIds))
                    {
                        continue;
                    }
                    var authorized = FindAuthorizedAccount(accounts, _pendingProvider, _pendingTargetAccountId, _knownProviderAccountIds);
                    if (authorized != null)
                    {
                        authorized = await ApplyDesiredDisplayNameAsync(authorized, lease);
                    }
                    await Dispatcher.UIThread.InvokeAsync(new Func<Task>(async () =>
                    {
                        await RefreshAsync();
                        // The instance from the refreshed Accounts list is preferred so the result
                        // is the one shown in the list; the poll's copy is the fallback.
                        OAuthResultAccount = authorized != null
                            ? Accounts.FirstOrDefault(x => x.Id == authorized.Id) ?? authorized
                            : null;
                        if (OAuthResultAccount != null)
                        {
                            await VerifyAccountAsync(OAuthResultAccount, lease);
                        }
                    }));
                    ClearPendingSessionId();
                    ClearPendingAuthorization();
                    return;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    DebugLog.Log(daa.eqy.DgB() + ex.GetType().Name, daa.eqy.Dgb(), daa.eqy.DBo());
                }
            }

            // 轮询被取消（新的授权或取消操作）时不是超时：其会话与待定状态已属于新的流程。在 UI 线程上检查并接手，与启动新授权的代码不并发
            await Dispatcher.UIThread.InvokeAsync(new Func<Task>(async () =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                WarningMessage = LanguageManager.GetTranslatedText(daa.eqy.DBm());
                OAuthStage = daa.eqy.CYq();
                var sessionId = _pendingSessionId;
                _pendingSessionId = null;
                ClearPendingAuthorization();
                if (!string.IsNullOrWhiteSpace(sessionId))
                {
                    await (CancelSessionAsync ?? CancelSessionDefaultAsync)(sessionId);
                }
            }));
        }, token);
    }

    /// <summary>
    /// Creates the onboarding gate on first use and reuses it; the VerifyOnboardingAsync delegate
    /// is passed in at creation. The protocol depends on whether the provider ordinally equals
    /// daa.eqy.boL(). The lease is the explicit one, else the stored authorization lease, else a
    /// default value. The outcome is applied before its success flag is returned.
    /// </summary>
    internal async Task<bool> VerifyAccountAsync(SubscriptionAccount a, AiGatewayWriteGate.Lease? gateLease = null)
    {
        OAuthResultAccount = a;
        if (_onboardingGate == null)
        {
            _onboardingGate = new AiGatewayOnboardingCompletionGate(VerifyOnboardingAsync);
        }
        var outcome = await _onboardingGate.VerifyAsync(new AiGatewayOnboardingVerifyRequest
        {
            SubscriptionAccountId = a.Id,
            Protocol = string.Equals(a.Provider, daa.eqy.boL(), StringComparison.Ordinal)
                ? daa.eqy.aHN()
                : daa.eqy.aHK(),
            PerformGeneration = true,
        }, gateLease ?? _authorizationLease.GetValueOrDefault());
        ApplyOnboardingOutcome(outcome);
        return outcome.Succeeded;
    }

    [RelayCommand(CanExecute = nameof(CanRetryOnboardingVerification))]
    private async Task RetryOnboardingVerificationAsync()
    {
        // The command's CanExecute already uses CanRetry, but it is rechecked because the gate can
        // change or be dropped between checks.
        if (_onboardingGate?.CanRetry != true) return;
        var outcome = await _onboardingGate.RetryAsync();
        ApplyOnboardingOutcome(outcome);
    }

    /// <summary>
    /// Success moves to the success stage with a status message; failure moves to the
    /// verification-failed stage with the outcome's message. Retry availability is raised both as a
    /// property and on the command.
    /// </summary>
    private void ApplyOnboardingOutcome(AiGatewayOnboardingCompletionOutcome a)
    {
        if (a.Succeeded)
        {
            ErrorMessage = null;
            StatusMessage = LanguageManager.GetTranslatedText("ai_gateway.subscription.oauth.success");
            OAuthStage = daa.eqy.afk();
        }
        else
        {
            StatusMessage = null;
            ErrorMessage = a.DisplayMessage;
            OAuthStage = daa.eqy.CYr();
        }
        OnPropertyChanged(nameof(CanRetryOnboardingVerification));
        RetryOnboardingVerificationCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Snapshots what completion detection needs. If the provider already has accounts a1 and a2
    /// and the server later lists an authorized a3, a3 is the new account. ExpiresAt sets the
    /// deadline when it parses; otherwise the deadline is two minutes from now.
    /// </summary>
    private void BeginPendingAuthorization(SubscriptionAuthorizationResult a, string provider, string targetAccountId, AiGatewayWriteGate.Lease lease)
    {
        _authorizationLease = lease;
        _pendingProvider = provider;
        _pendingTargetAccountId = targetAccountId;
        _pendingTargetStatus = targetAccountId == null
            ? null
            : Accounts.FirstOrDefault(x => string.Equals(x.Id, targetAccountId, StringComparison.Ordinal))?.Status;
        _knownProviderAccountIds = Accounts
            .Where(x => string.Equals(x.Provider, provider, StringComparison.Ordinal))
            .Select(x => x.Id)
            .ToHashSet(StringComparer.Ordinal);
        _pollDeadline = DateTimeOffset.TryParse(a.ExpiresAt, out var expiresAt)
            ? expiresAt
            : DateTimeOffset.UtcNow.AddMinutes(2d);
    }

    /// <summary>
    /// The id set is cleared in place rather than replaced. A running poll reads a null provider
    /// afterwards, so it can no longer report completion.
    /// </summary>
    private void ClearPendingAuthorization()
    {
        _authorizationLease = null;
        _pendingProvider = null;
        _pendingTargetAccountId = null;
        _pendingTargetStatus = null;
        _knownProviderAccountIds.Clear();
    }

    /// <summary>
    /// A blank provider is never complete. For reauthorization, if the captured status is not
    /// ordinally equal to daa.eqy.aHW(), the result is false on every poll; otherwise the target
    /// must be listed under the same provider with an authorized status. For a new connection, any
    /// authorized account of the provider whose id is not in the known set counts.
    /// </summary>
    internal static bool HasCompletedAuthorization(IEnumerable<SubscriptionAccount> accounts, string provider, string targetAccountId, string targetStatus, IReadOnlySet<string> knownProviderAccountIds)
    {
        if (string.IsNullOrWhiteSpace(provider))
        {
            return false;
        }
        if (!string.IsNullOrWhiteSpace(targetAccountId))
        {
            if (!string.Equals(targetStatus, daa.eqy.aHW(), StringComparison.Ordinal))
            {
                return false;
            }
            return accounts.Any(x => string.Equals(x.Id, targetAccountId, StringComparison.Ordinal)
                && string.Equals(x.Provider, provider, StringComparison.Ordinal)
                && IsAuthorizedStatus(x.Status));
        }
        return accounts.Any(x => string.Equals(x.Provider, provider, StringComparison.Ordinal)
            && !knownProviderAccountIds.Contains(x.Id)
            && IsAuthorizedStatus(x.Status));
    }

    /// <summary>
    /// Does not check status; it relies on HasCompletedAuthorization having returned true first. A
    /// target is matched by id alone.
    /// </summary>
    private static SubscriptionAccount FindAuthorizedAccount(IEnumerable<SubscriptionAccount> accounts, string provider, string targetAccountId, IReadOnlySet<string> knownProviderAccountIds)
    {
        if (!string.IsNullOrWhiteSpace(targetAccountId))
        {
            return accounts.FirstOrDefault(x => string.Equals(x.Id, targetAccountId, StringComparison.Ordinal));
        }
        return accounts.FirstOrDefault(x => string.Equals(x.Provider, provider, StringComparison.Ordinal)
            && !knownProviderAccountIds.Contains(x.Id));
    }

    /// <summary>
    /// Produces one line per account, sorted ordinally by id, so the order of the input does not
    /// matter. Null fields become empty and Enabled prints as True or False; for example, id a1,
    /// status x, enabled, all else null gives "a1|x|True|||||" followed by a newline.
    /// </summary>
    internal static string BuildAccountsFingerprint(IEnumerable<SubscriptionAccount> accounts)
    {
        var builder = new StringBuilder();
        foreach (var account in accounts.OrderBy(x => x.Id, StringComparer.Ordinal))
        {
            builder.Append(account.Id).Append('|')
                .Append(account.Status).Append('|')
                .Append(account.Enabled).Append('|')
                .Append(account.ExpiresAt ?? string.Empty).Append('|')
                .Append(account.UpdatedAt ?? string.Empty).Append('|')
                .Append(account.SafetyState ?? string.Empty).Append('|')
                .Append(account.CooldownUntil ?? string.Empty).Append('|')
                .Append(account.CircuitOpenUntil ?? string.Empty).Append('\n');
        }
        return builder.ToString();
    }

    /// <summary>
    /// Exact ordinal comparison against three daa.eqy values; null matches none of them.
    /// </summary>
    internal static bool IsAuthorizedStatus(string status)
    {
        return status == daa.eqy.aHX() || status == daa.eqy.aHx() || status == daa.eqy.aHY();
    }

    [RelayCommand]
    private void StartEdit(SubscriptionAccount a)
    {
        if (a == null) return;
        EditingAccountId = a.Id;
        EditingDisplayName = a.DisplayName;
        EditingPriority = a.Priority;
        ErrorMessage = null;
    }

    [RelayCommand]
    private void CancelEdit()
    {
        EditingAccountId = null;
        EditingDisplayName = null;
    }

    [RelayCommand]
    private async Task SaveEditAsync(SubscriptionAccount a)
    {
        if (!TryCaptureWriteLease(out var lease))
        {
            return;
        }
        if (a == null)
        {
            return;
        }
        var newDisplayName = EditingDisplayName;
        if (string.IsNullOrWhiteSpace(newDisplayName) || newDisplayName.Length > MaximumDisplayNameLength)
        {
            ErrorMessage = LanguageManager.GetTranslatedText("ai_gateway.subscription.edit.validation");
            return;
        }

        // The cast truncates toward zero: 12.7 becomes 12 and -3.9 becomes -3, and the result is
        // then checked against the ±10000 range.
        var priorityInt = (int)EditingPriority;
        if (priorityInt < MinimumTypedPriority || priorityInt > MaximumTypedPriority)
        {
            ErrorMessage = LanguageManager.GetTranslatedText("ai_gateway.subscription.edit.validation");
            return;
        }

        var upd = new SubscriptionUpdateRequest
        {
            DisplayName = newDisplayName,
            Priority = priorityInt,
        };

        var originalDisplayName = a.DisplayName;
        var originalPriority = a.Priority;
        var originalIndex = Accounts.IndexOf(a);
        a.DisplayName = newDisplayName;
        a.Priority = priorityInt;
        if (originalIndex >= 0)
        {
            Accounts[originalIndex] = a;
        }
        try
        {
            if (!IsWriteAllowed(lease))
            {
                return;
            }
            await (UpdateAccountAsync ?? ((accountId, request) => AiGatewayAdminClient.UpdateSubscriptionAccountAsync(accountId, request, lease)))(a.Id, upd);
            EditingAccountId = null;
            EditingDisplayName = null;
        }
        catch (Exception ex)
        {
            a.DisplayName = originalDisplayName;
            a.Priority = originalPriority;
            if (originalIndex >= 0)
            {
                Accounts[originalIndex] = a;
            }
            ErrorMessage = GenericErrorMessage;
            DebugLog.Log(daa.eqy.DbA() + ex.GetType().Name, daa.eqy.Dba(), daa.eqy.DBo());
        }
    }

    /// <summary>
    /// Translated on every read, so it follows the current language.
    /// </summary>
    private static string GenericErrorMessage
        => LanguageManager.GetTranslatedText(daa.eqy.CYS());

    partial void OnAllowanceStateChanged(AllowanceLoadState value)
    {
        OnPropertyChanged(nameof(AllowanceListIsEmpty));
    }

    /// <summary>
    /// Skipped while IsUpdatingFeature is true; AgreeRiskAsync makes the call itself afterwards. A
    /// refresh that loads an enabled feature also resumes a pending connect here.
    /// </summary>
    partial void OnFeatureEnabledChanged(bool value)
    {
        if (value && !IsUpdatingFeature && !string.IsNullOrEmpty(PendingConnectProviderId))
        {
            _ = ConnectPendingProviderAsync();
        }
    }

    /// <summary>
    /// Only non-blank ids pulse; clearing the focus starts nothing.
    /// </summary>
    partial void OnFocusedAccountIdChanged(string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            _ = PulseFocusedAccountAsync(value);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.ConfigHelper;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems
{
    // The Keys page's state and helpers that its other pieces use and no file of the tree holds.
    public partial class AiGatewayKeysViewModel : ViewModelBase
    {
        private readonly DialogService _dialogService = new();
        private string _newKeyName = string.Empty;
        private string? _newKeyDescription;
        private string _newKeyRpm = string.Empty;
        private string _newKeyTpm = string.Empty;
        private string _newKeyRpd = string.Empty;
        private string _newKeyTpd = string.Empty;
        private string? _tokenId;
        private string? pendingChannelId;
        private int _boundKeyCount;
        private List<SubscriptionAccount> _subscriptionAccounts = new();
        private List<AiChannel> _availableChannels = new();
        private AiGatewayRoutingPolicyDraft? _routingPolicyDraft;
        private Func<RoutingSimulationRequest, Task<RoutingSimulationResponse>>? _simulateRoutingDecision;
        private Func<CreateTokenRequest, Task<TokenCreationResponse>>? createTokenOverride;
        private Func<string, UpdateTokenRequest, Task<TokenInfo>>? _updateKey;

        // where the key list, channels, allowances and subscription accounts come from
        internal Func<Task<List<TokenInfo>>> TokenSource { get; set; } = AiGatewayAdminClient.GetKeysAsync;
        internal Func<Task<List<AiChannel>>> ChannelSource { get; set; } = AiGatewayAdminClient.GetChannelsAsync;
        internal Func<Task<List<AiAllowance>>> AllowanceSource { get; set; } = AiGatewayAdminClient.GetAllowancesAsync;
        internal Func<Task<UsableChannels>> UsableChannelsSource { get; set; } = AiGatewayAdminClient.GetUsableChannelsAsync;
        internal Func<Task<List<SubscriptionAccount>>> SubscriptionAccountSource { get; set; } = AiGatewayAdminClient.GetSubscriptionAccountsAsync;

        public Action<AiGatewaySubPage>? NavigateRequest { get; set; }

        public ObservableCollection<AiGatewayTokenItem> Keys { get; } = [];
        public ObservableCollection<AiGatewayKeyChipViewModel> AvailableChannelChips { get; } = [];

        [ObservableProperty] public partial string? ErrorMessage { get; set; }
        [ObservableProperty] public partial bool IsEditingKey { get; set; }
        [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanSaveKey))] public partial bool IsSavingKey { get; set; }
        [ObservableProperty] public partial AiGatewayKeyReceipt? NewKeyReceipt { get; set; }

        public bool CanSaveKey => !IsSavingKey;

        public bool HasNewKeyRpmError => !string.IsNullOrEmpty(NewKeyRpmError);
        public bool HasNewKeyTpmError => !string.IsNullOrEmpty(NewKeyTpmError);
        public bool HasNewKeyRpdError => !string.IsNullOrEmpty(NewKeyRpdError);
        public bool HasNewKeyTpdError => !string.IsNullOrEmpty(NewKeyTpdError);
        public bool NewKeyRpmErrorVisibility => HasNewKeyRpmError;
        public bool NewKeyTpmErrorVisibility => HasNewKeyTpmError;
        public bool NewKeyRpdErrorVisibility => HasNewKeyRpdError;
        public bool NewKeyTpdErrorVisibility => HasNewKeyTpdError;

        private string AccessKeyNameExistsMessage => LanguageManager.GetTranslatedText(Resources.accessKeyNameExists);

        public AiGatewayKeysViewModel()
        {
            CopyNewKeyCommand = new AsyncRelayCommand(() => CopyTokenAsync(NewKeyReceipt?.Plaintext ?? NewKeyToken ?? string.Empty));
            DismissNewKeyCommand = new RelayCommand(() =>
            {
                NewKeyReceipt = null;
                NewKeyToken = null;
                IsNewKeyVisible = false;
            });
            GoToClientsCommand = new RelayCommand(() => NavigateRequest?.Invoke(AiGatewaySubPage.Clients));
            ClearAllModelsCommand = new RelayCommand(() =>
            {
                foreach (var chip in AvailableModelChips) chip.IsSelected = false;
            });
        }

        public override void OnPageActivated()
        {
            base.OnPageActivated();
            _ = RefreshKeysAsync();
        }

        /// <summary>Loads the key list (the Channels page's project destination calls it).</summary>
        public Task LoadKeys() => RefreshKeysAsync();

        /// <summary>Loads what a new key's editor offers: subscription accounts, channels and models.</summary>
        public async Task LoadProjects()
        {
            await LoadSubscriptionAccountsAsync();
            await LoadChannelsAndModelsAsync(null, null, null);
        }

        /// <summary>Drops the loaded keys and editor choices; with <paramref name="clearIds"/> also the edited key and the pending channel.</summary>
        public void ReleaseLoadedProjects(bool clearIds)
        {
            Keys.Clear();
            AvailableChannelChips.Clear();
            AvailableModelChips.Clear();
            _availableChannels = new();
            _routingPolicyDraft = null;
            if (!clearIds) return;
            _tokenId = null;
            pendingChannelId = null;
        }

        /// <summary>Routes the new key through <paramref name="channelId"/>: now when its chip is loaded, else when the editor loads.</summary>
        public void ApplyChannelPrefill(string channelId)
        {
            pendingChannelId = channelId;
            if (IsEditingKey || AvailableChannelChips.All(chip => chip.Id != channelId)) return;
            foreach (var chip in AvailableChannelChips) chip.IsSelected = chip.Id == channelId;
            OnChannelSelectionChanged();
        }

        /// <summary>Starts a new key routed through the channel just created.</summary>
        public void BeginDraft(string channelId)
        {
            ApplyChannelPrefill(channelId);
            BeginAddKey();
        }

        public void BeginAddKey() => _ = BeginAddKeyAsync();

        /// <summary>
        /// The channel wizard's project destination: a key through the new channel (named after its address unless
        /// the user named it), saved as the Save button does; <see cref="NewKeyReceipt"/> holds the result.
        /// </summary>
        public async Task ApplyProjectWorkflowAfterChannelCreationAsync(string channelId, string address)
        {
            ApplyChannelPrefill(channelId);
            if (!IsAddingKey || IsEditingKey || AvailableChannelChips.All(chip => chip.Id != channelId))
                await BeginAddKeyAsync();
            if (string.IsNullOrWhiteSpace(NewKeyName))
                NewKeyName = Uri.TryCreate(address, UriKind.Absolute, out var uri) ? uri.Host : address;
            await SaveKeyAndConfirmRouteChangeAsync();
        }

        /// <summary>Opens the editor for a new key with the channels, models and subscription accounts loaded.</summary>
        [RelayCommand]
        private async Task BeginAddKeyAsync()
        {
            ErrorMessage = null;
            _tokenId = null;
            IsEditingKey = false;
            IsAddingKey = true;
            NewKeyName = string.Empty;
            NewKeyDescription = null;
            NewKeyRpm = NewKeyTpm = NewKeyRpd = NewKeyTpd = string.Empty;
            NeverExpires = true;
            await LoadSubscriptionAccountsAsync();
            await LoadChannelsAndModelsAsync(null, null, null);
        }

        [RelayCommand]
        private void CancelAddKey()
        {
            IsAddingKey = false;
            IsEditingKey = false;
            _tokenId = null;
        }

        [RelayCommand]
        private Task SaveKey() => SaveKeyAndConfirmRouteChangeAsync();

        /// <summary>Opens the editor on an existing key (its name, limits and route).</summary>
        [RelayCommand]
        private void SelectKey(AiGatewayTokenItem key)
        {
            ErrorMessage = null;
            _tokenId = key.Id;
            NewKeyName = key.Name;
            NewKeyDescription = key.Description;
            NewKeyRpm = key.RequestsPerMinute?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            NewKeyTpm = key.TokensPerMinute?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            NewKeyRpd = key.RequestsPerDay?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            NewKeyTpd = key.TokensPerDay?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            NeverExpires = string.IsNullOrEmpty(key.ExpiresAt);
            ExpiryDate = DateTimeOffset.TryParse(key.ExpiresAt, out var expiry) ? expiry.LocalDateTime : null;
            IsEditingKey = true;
            IsAddingKey = true;
            _ = LoadChannelsAndModelsAsync(key.AllowedChannels, key.AllowedModels, key.RoutingPolicy);
        }

        /// <summary>A listed key's Copy: its plaintext, as the gateway keeps it, to the clipboard.</summary>
        [RelayCommand]
        private async Task CopyKeyAsync(AiGatewayTokenItem key)
        {
            ErrorMessage = null;
            try
            {
                if (await AiGatewayAdminClient.GetKeyPlaintextAsync(key.Id) is { } plaintext)
                    await CopyTokenAsync(plaintext.Token);
            }
            catch (Exception ex)
            {
                ErrorMessage = UserFacingMessage(ex);
            }
        }

        private bool IsCurrentEditTarget(AiGatewayWriteGate.Lease lease) =>
            IsEditingKey && !string.IsNullOrEmpty(_tokenId) && ApplyLeaseState(AiGatewayWriteGate.EvaluateLease(lease));

        private bool CanWriteKeys() => ApplyLeaseState(AiGatewayWriteGate.StartGateReason(false));

        /// <summary>A refused write shows its reason and sends the login / upgrade prompt.</summary>
        private bool ApplyLeaseState(AiGatewayWriteBlockReason reason)
        {
            if (reason == AiGatewayWriteBlockReason.None) return true;
            ErrorMessage = AiGatewayGatePrompt.Text(reason);
            AiGatewayGatePrompt.Send(reason, this);
            return false;
        }

        private void UpdateAccessKeysState(string selectedTokenId)
        {
            OnPropertyChanged(nameof(Keys));
            if (IsEditingKey && Keys.FirstOrDefault(key => key.Id == selectedTokenId) is { } key) SelectKey(key);
        }

        /// <summary>Each listed key's request and token totals from the gateway's usage.</summary>
        private async Task ApplyAccessKeyTokenUsageAsync(List<string> stored, List<string> channels, AiRoutingPolicy policy)
        {
            foreach (var key in Keys.ToList())
            {
                var usage = await AiGatewayAdminClient.GetUsageAsync(tokenId: key.Id);
                key.TotalRequests = usage.Sum(stat => stat.RequestCount);
                key.TotalTokens = usage.Sum(stat => stat.TotalTokens);
            }
        }

        // the key rows hold no trend series (AiGatewayTokenItem has only totals): nothing to load for them
        private Task ApplyAccessKeyTrendsAsync() => Task.CompletedTask;

        private static IEnumerable<AiGatewayTokenItem> ToItems(
            List<TokenInfo> tokens,
            Dictionary<string, AiGatewayClientBinding> bindings,
            Dictionary<string, string> accountNames) =>
            tokens.Select(token => new AiGatewayTokenItem
            {
                Id = token.Id,
                Name = token.Title,
                Description = token.Description,
                KeyPrefix = token.KeyPrefix ?? string.Empty,
                Enabled = token.Enabled,
                IsValid = token.IsValid,
                IsSystem = token.IsSystem,
                RevokedAt = token.RevokedAt,
                CreatedAt = token.CreatedAt,
                LastUsedAt = token.LastUsedAt,
                ExpiresAt = token.ExpiresAt,
                AllowedModels = token.AllowedModels,
                AllowedChannels = token.AllowedChannels,
                RoutingPolicy = token.RoutingPolicy,
                ClientKind = token.ClientKind,
                SubscriptionAccountId = token.SubscriptionAccountId,
                SubscriptionAccountDisplay = token.SubscriptionAccountId is { } accountId
                    && accountNames.TryGetValue(accountId, out var accountName) ? accountName : null,
                IsClientBindingManaged = bindings.Values.Any(binding => binding.KeyId == token.Id),
                RequestsPerMinute = (uint?)token.RequestsPerMinute,
                TokensPerMinute = (uint?)token.TokensPerMinute,
                RequestsPerDay = (uint?)token.RequestsPerDay,
                TokensPerDay = (uint?)token.TokensPerDay,
                MaxRequests = token.MaxRequests,
                MaxTokens = token.MaxTokens,
                MaxCostUsd = token.MaxCostUsd,
            });

        private static string FormatSubscriptionAccountName(SubscriptionAccount account) =>
            string.IsNullOrWhiteSpace(account.DisplayName) ? account.Provider : account.DisplayName;

        private string ChannelDisplayName(string id) =>
            _availableChannels.FirstOrDefault(channel => channel.Id == id)?.Name ?? id;

        private static string GetGatewayBaseUrl() => $"http://127.0.0.1:{AiGatewayConfHelper.ReadProxyPort()}";

        /// <summary>The gateway's domain address when its site is enabled (as the Endpoints page shows it).</summary>
        private static string GetDomainBaseUrl()
        {
            var endpoints = new AiGatewayEndpointsViewModel();
            endpoints.OnPageActivated();
            return endpoints.DomainSiteEnabled ? endpoints.DomainBaseUrl : string.Empty;
        }

        private void OnChannelSelectionChanged()
        {
            var selected = SelectedChipIds(AvailableChannelChips);
            _routingPolicyDraft = new AiGatewayRoutingPolicyDraft(
                new TokenInfo
                {
                    AllowedChannels = selected,
                    RoutingPolicy = new AiRoutingPolicy
                    {
                        Mode = selected.Count > 1 ? AiRoutePolicyMode.Sticky : AiRoutePolicyMode.Single,
                        ChannelIds = selected
                    }
                },
                _availableChannels, [], 0.1);
            SyncRoutingPolicyFields();
            UpdateRoutingPolicyState();
        }

        private void SyncRoutingPolicyFields()
        {
            var mode = _routingPolicyDraft?.Mode;
            RouteFixed = mode == AiRoutePolicyMode.Single;
            RouteFailover = mode == AiRoutePolicyMode.Sticky;
            RouteBalanced = mode == AiGatewayRoutePlanModes.Balanced;
            foreach (var chip in AvailableChannelChips)
                chip.IsSelected = _routingPolicyDraft?.OrderedChannelIds.Contains(chip.Id) == true;
        }

        private void UpdateRoutingPolicyState()
        {
            ChipHintText = _routingPolicyDraft is { OrderedChannelIds.Count: > 0 } draft
                ? string.Join(draft.Mode == AiRoutePolicyMode.Sticky ? " → " : "、", draft.OrderedChannelIds.Select(ChannelDisplayName))
                : null;
            OnPropertyChanged(nameof(HasNoPermissionData));
        }

        /// <summary>Reads the four limit fields; an entry that is not a whole number ≥ 0 is marked and refused.</summary>
        private bool TryGetDraftLimits(out UpdateTokenRequest limits)
        {
            int? Read(string text, Action<string?> setError)
            {
                if (string.IsNullOrWhiteSpace(text)) { setError(null); return null; }
                if (int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) && value >= 0)
                {
                    setError(null);
                    return value == 0 ? null : value;
                }
                setError(LanguageManager.GetTranslatedText(Resources.invalidLimitValue));
                return null;
            }

            limits = new UpdateTokenRequest
            {
                RequestsPerMinute = Read(NewKeyRpm, error => NewKeyRpmError = error),
                TokensPerMinute = Read(NewKeyTpm, error => NewKeyTpmError = error),
                RequestsPerDay = Read(NewKeyRpd, error => NewKeyRpdError = error),
                TokensPerDay = Read(NewKeyTpd, error => NewKeyTpdError = error),
            };
            return !HasNewKeyRpmError && !HasNewKeyTpmError && !HasNewKeyRpdError && !HasNewKeyTpdError;
        }

        private string? FormatDraftExpiresAt() =>
            NeverExpires || ExpiryDate is null
                ? null
                : ExpiryDate.Value.ToUniversalTime().ToString(AiGatewayConstants.TimestampFormat, CultureInfo.InvariantCulture);

        internal static List<string> SelectedChipIds(IEnumerable<AiGatewayKeyChipViewModel> chips) =>
            chips.Where(chip => chip.IsSelected).Select(chip => chip.Id).ToList();

        private static string UserFacingMessage(Exception ex) => AiGatewayUiSafety.SafeUiMessage(ex.Message);
    }

    /// <summary>Routing policy modes the Keys page names (the gateway's route plan modes).</summary>
    public static class AiRoutePolicyMode
    {
        public const string Single = AiGatewayRoutePlanModes.Fixed;
        public const string Sticky = AiGatewayRoutePlanModes.Failover;
    }

    /// <summary>
    /// The source protocol/model pairs a key's route is checked with before it is saved: each protocol its
    /// channels speak, with the first allowed (else first supported) model.
    /// </summary>
    public static class AiGatewayRoutingSimulationProtocols
    {
        public static IEnumerable<(string Id, string Model)> Accessible(
            AiRoutingPolicy policy, List<string>? allowedModels, IEnumerable<AiChannel> channels)
        {
            var chosen = channels.Where(channel => policy.ChannelIds.Contains(channel.Id)).ToList();
            foreach (var group in chosen.GroupBy(channel => channel.ChannelType == "anthropic" ? "anthropic" : "openai"))
            {
                var model = allowedModels?.FirstOrDefault()
                    ?? group.SelectMany(channel => channel.Models ?? new List<string>()).FirstOrDefault();
                if (!string.IsNullOrEmpty(model)) yield return (group.Key, model);
            }
        }

        public static bool HasRoute(RoutingSimulationResponse simulation, AiRoutingPolicy policy) =>
            simulation.TokenModelAllowed && simulation.Candidates.Any(candidate => policy.ChannelIds.Contains(candidate.Id));

        public static string Message(RoutingSimulationResponse simulation, string model) =>
            string.Format(CultureInfo.CurrentCulture, LanguageManager.GetTranslatedText(Resources.routeUnreachable), model);
    }

    /// <summary>Language keys of the Keys page's texts.</summary>
    public static class Resources
    {
        public const string sametypename = "AI_GATEWAY_KEYS_NAME_REQUIRED";
        public const string accessKeyNameExists = "AI_GATEWAY_KEYS_NAME_EXISTS";
        public const string noneAiChannel = "AI_GATEWAY_KEYS_NO_CHANNEL";
        public const string noUsableAiChannel = "AI_GATEWAY_KEYS_NO_USABLE_CHANNEL";
        public const string invalidAiRoutingPolicy = "AI_GATEWAY_KEYS_ROUTE_REQUIRED";
        public const string invalidLimitValue = "AI_GATEWAY_KEYS_LIMIT_INVALID";
        public const string routeUnreachable = "AI_GATEWAY_KEYS_ROUTE_UNREACHABLE";
        public const string aiNextAccessKeyTitle = "AI_GATEWAY_KEYS_NEW_KEY_TITLE";
        public const string aiRoutingPolicyModePrefix = "AI_GATEWAY_KEYS_ROUTE_MODE_";
        public const string perModelHintLine = "AI_GATEWAY_KEYS_ALL_MODELS";
        public const string aiReceiptCreatedVerified = "AI_GATEWAY_KEYS_RECEIPT_VERIFIED";
        public const string deleteTokenTitle = "AI_GATEWAY_KEYS_DELETE";
        public const string deleteTokenMessage = "AI_GATEWAY_KEYS_DELETE_CONFIRM";
        // log tags
        public const string addTokenFailed = "AiGatewayKeys.Add";
        public const string deleteTokenFailed = "AiGatewayKeys.Delete";
        public const string loadModelListFailed = "AiGatewayKeys.LoadChannels";
    }

    /// <summary>Texts shown when their language key has no translation.</summary>
    public static class Config
    {
        public const string tokenNameEmpty = "Enter a name for the key.";
        public const string noneAiChannel = "Add a channel before creating a key.";
        public const string noUsableAiChannel = "No channel is usable; check the channels first.";
    }
}

namespace VelraNo.Resources.Enums
{
    /// <summary>Language keys of the Keys page's revoke confirmation.</summary>
    public static class AiGatewayKeys
    {
        public const string Revoke = "AI_GATEWAY_KEYS_REVOKE";
        public const string RevokeConfirmDescription = "AI_GATEWAY_KEYS_REVOKE_CONFIRM";
    }
}

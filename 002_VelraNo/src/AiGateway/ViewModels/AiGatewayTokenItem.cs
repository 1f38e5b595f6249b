/*
 * One row of the gateway key list. It turns a key's stored fields into display values: status
 * colour and text, model and route summaries, quota progress and last-used time. It also handles
 * inline editing of the key's channel whitelist. Opening the row loads all channels as chips. Each
 * chip change sorts out the "all" chip against the concrete chips, checks the write gate and sends
 * an update. A failed change resets the chips from AllowedChannels, which holds the saved state
 * used by load, save and rollback. Change notification is raised only for TotalRequests (with
 * RequestCountText), IsExpanded, CanEditChannels and ChipErrorMessage; the plain auto-properties
 * raise none.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// One rendered row of the gateway key list. A mutable observable mirror of a
/// gateway API key.
/// </summary>
public partial class AiGatewayTokenItem : ObservableObject
{
    /// <summary>Replacement for the key update call; null uses the admin client.</summary>
    internal static Func<string, VelraNo.Models.UpdateTokenRequest, Task<VelraNo.Models.TokenInfo>>? UpdateKeyOverride;

    /// <summary>
    /// Key identity used as the target of the channel update call and in debug log lines.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string KeyPrefix { get; set; } = string.Empty;
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Read by the status brush and text only while Enabled is true; a disabled or revoked state
    /// takes precedence over it.
    /// </summary>
    public bool IsValid { get; set; } = true;
    public bool IsSystem { get; set; }

    /// <summary>Revocation marker; `IsRevoked` reads `RevokedAt`.</summary>
    public string? RevokedAt { get; set; }

    public bool IsRevoked => !string.IsNullOrEmpty(RevokedAt);
    /// <summary>
    /// Always the negation of IsRevoked: a key counts toward a free slot exactly while RevokedAt is
    /// null or empty.
    /// </summary>
    public bool OccupiesFreeSlot => string.IsNullOrEmpty(RevokedAt);

    /// <summary>
    /// Reads Enabled alone, so a revoked key whose Enabled flag is still true reports active here.
    /// </summary>
    public bool IsActive => Enabled;
    /// <summary>
    /// Precedence is disabled, then invalid, then the default colour; revocation is not considered
    /// for this brush.
    /// </summary>
    public Avalonia.Media.IBrush StatusBrush => Avalonia.Media.Brush.Parse(
        !Enabled ? "#E74C3C" : !IsValid ? "#FF9500" : "#34C759");

    /// <summary>
    /// Revocation is checked first, and a revoked key gets the same colour string as a disabled key
    /// in StatusBrush.
    /// </summary>
    public Avalonia.Media.IBrush StatusTextBrush => Avalonia.Media.Brush.Parse(
        IsRevoked ? "#E74C3C" : !Enabled ? "#13000000" : !IsValid ? "#FF9500" : "#10000000");

    /// <summary>
    /// Precedence is revoked, then disabled, then invalid, then active; for example Enabled=true,
    /// IsValid=false with RevokedAt set yields the "revoked" text.
    /// </summary>
    public string StatusText => IsRevoked
        ? VelraNo.Helpers.LanguageManager.GetTranslatedText("revoked")
        : Enabled
            ? (IsValid
                ? VelraNo.Helpers.LanguageManager.GetTranslatedText("active")
                : VelraNo.Helpers.LanguageManager.GetTranslatedText("invalid"))
            : VelraNo.Helpers.LanguageManager.GetTranslatedText("disabled");

    public string? CreatedAt { get; set; }
    public string? LastUsedAt { get; set; }
    public string? ExpiresAt { get; set; }

    /// <summary>Model whitelist on the key: null or empty = no restriction.</summary>
    public List<string>? AllowedModels { get; set; }

    /// <summary>True when the key has no model restriction (all models allowed).</summary>
    public bool AllowsAllModels =>
        AllowedModels == null || AllowedModels.Count == 0 ||
        (AllowedModels.Count == 1 && AllowedModels[0] == "__all__");

    /// <summary>
    /// The models column content: the model list for a whitelist key, an
    /// "all models" text for an unrestricted key.
    /// </summary>
    public string AllowedModelsDisplay => AllowsAllModels
        ? VelraNo.Helpers.LanguageManager.GetTranslatedText("admin-ai-gateway-keys-models-all")
        : string.Join(", ", AllowedModels!);

    /// <summary>Full model list for the cell tooltip; null for an all-models key.</summary>
    public string? AllowedModelsTooltip => AllowsAllModels ? null : string.Join(", ", AllowedModels!);

    /// <summary>Per-key channel whitelist.</summary>
    public List<string>? AllowedChannels { get; set; }
    public VelraNo.Models.AiRoutingPolicy? RoutingPolicy { get; set; }
    /// <summary>
    /// A null RoutingPolicy or any Mode other than the two named constants falls through to the
    /// plain priority text.
    /// </summary>
    public string RoutingModeDisplay => RoutingPolicy?.Mode switch
    {
        VelraNo.Models.AiRoutingPolicy.WeightedRandomMode => VelraNo.Helpers.LanguageManager.GetTranslatedText("admin-ai-gateway-keys-routing-weighted-random"),
        VelraNo.Models.AiRoutingPolicy.SpecifiedPriorityMode => VelraNo.Helpers.LanguageManager.GetTranslatedText("admin-ai-gateway-keys-routing-specified-priority"),
        _ => VelraNo.Helpers.LanguageManager.GetTranslatedText("admin-ai-gateway-keys-routing-priority"),
    };
    /// <summary>
    /// Maps channel ids to names for RouteChannelsDisplay; ids missing from it are shown as raw
    /// ids.
    /// </summary>
    public IReadOnlyDictionary<string, string>? ChannelNameLookup { get; set; }
    public string RouteChannelsDisplay
    {
        get
        {
            // Non-null policy channel ids win over AllowedChannels, and "__all__" is removed only
            // from AllowedChannels. For example, with no policy and AllowedChannels ["__all__"],
            // the list is empty and the "applies to none" text is returned.
            var ids = RoutingPolicy?.ChannelIds
                ?? AllowedChannels?.Where(id => id != "__all__").ToList()
                ?? [];
            if (ids.Count == 0) return VelraNo.Helpers.LanguageManager.GetTranslatedText("wallet-scope-applies-to-none");
            // Weighted-random routing joins names with " / ", and every other mode uses " → " to
            // show an ordered chain.
            return string.Join(RoutingPolicy?.Mode == VelraNo.Models.AiRoutingPolicy.WeightedRandomMode ? " / " : " → ", ids.Select(ResolveChannelName));
        }
    }

    /// <summary>
    /// The generated TotalRequests property notifies RequestCountText only; LimitProgressValue,
    /// LimitProgressText and UsageSummary also read it but get no change notification.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RequestCountText))]
    private long _totalRequests;
    public string RequestCountText => string.Format(System.Globalization.CultureInfo.CurrentCulture,
        VelraNo.Helpers.LanguageManager.GetTranslatedText("admin-ai-gateway-keys-requests-count"),
        TotalRequests);

    /// <summary>Application kind of the key's client (e.g. Cursor, Claude Code, Codex CLI).</summary>
    public string? ClientKind { get; set; }

    /// <summary>Bound subscription id. Null means unbound.</summary>
    public string? SubscriptionAccountId { get; set; }

    /// <summary>
    /// Null, empty or whitespace client kinds show the translated "unknown" text; any other value
    /// is shown as stored.
    /// </summary>
    public string ClientKindDisplay =>
        string.IsNullOrWhiteSpace(ClientKind)
            ? VelraNo.Helpers.LanguageManager.GetTranslatedText("ai-gateway-client-unknown")
            : ClientKind;

    /// <summary>Subscription display text; empty string means unbound.</summary>
    public string? SubscriptionAccountDisplay { get; set; }
    /// <summary>
    /// Derived from the display text rather than from SubscriptionAccountId, so an id without
    /// display text counts as unbound here.
    /// </summary>
    public bool HasSubscriptionAccount => !string.IsNullOrWhiteSpace(SubscriptionAccountDisplay);

    /// <summary>Known plan-bound client family, such as Cursor or Claude Code.</summary>
    public string? TakeoverClientKind { get; set; }

    public bool IsClientBindingManaged { get; set; }

    /// <summary>
    /// Any one of the three signals marks a takeover key, including a bare ClientKind with no
    /// takeover family.
    /// </summary>
    public bool IsTakeoverKey =>
        !string.IsNullOrWhiteSpace(TakeoverClientKind)
            || IsClientBindingManaged
            || !string.IsNullOrWhiteSpace(ClientKind);

    public string TakeoverBadgeText
    {
        get
        {
            if (!IsTakeoverKey)
            {
                return string.Empty;
            }

            var target = VelraNo.Helpers.LanguageManager.GetTranslatedText(
                "admin-ai-gateway-keys-takeover-target");
            // TakeoverClientKind is preferred over ClientKind. For example, with
            // TakeoverClientKind null and ClientKind "X" the badge is target + " · X". With only
            // IsClientBindingManaged set, it is the target text alone.
            var family = string.IsNullOrWhiteSpace(TakeoverClientKind)
                ? ClientKind
                : TakeoverClientKind;

            return string.IsNullOrWhiteSpace(family)
                ? target
                : target + " · " + family;
        }
    }

    public string TakeoverBadgeTooltip =>
        IsTakeoverKey
            ? VelraNo.Helpers.LanguageManager.GetTranslatedText(
                "admin-ai-gateway-keys-takeover-target-tooltip")
            : string.Empty;

    /// <summary>
    /// Per-minute and per-day rate limits, carried on the row but not read by any display property
    /// here.
    /// </summary>
    public uint? RequestsPerMinute { get; set; }
    public uint? TokensPerMinute { get; set; }
    public uint? RequestsPerDay { get; set; }
    public uint? TokensPerDay { get; set; }

    /// <summary>Quotas. Null / 0 = no limit.</summary>
    public long? MaxRequests { get; set; }
    public long? MaxTokens { get; set; }
    public double? MaxCostUsd { get; set; }

    /// <summary>
    /// Token usage counter that feeds the token quota ratio and the usage summary.
    /// </summary>
    public long TotalTokens { get; set; }

    /// <summary>True when a positive request quota is configured.</summary>
    public bool HasRequestLimit => MaxRequests is > 0;

    /// <summary>True when a positive token quota is configured.</summary>
    public bool HasTokenLimit => MaxTokens is > 0;

    /// <summary>True when at least one positive quota exists.</summary>
    public bool HasLimitProgress => HasRequestLimit || HasTokenLimit;

    /// <summary>Quota progress ratio, clamped to [0, 1].</summary>
    public double LimitProgressValue
    {
        get
        {
            // A positive request quota takes precedence, and the token ratio is used only without
            // one. For example, MaxRequests=200 and TotalRequests=50 give 0.25, while 300 requests
            // clamp to 1.
            if (HasRequestLimit)
            {
                // The null-forgiving Value is covered by HasRequestLimit, which also rules out a
                // zero divisor.
                return ClampLimitRatio(TotalRequests / (double)MaxRequests!.Value);
            }

            if (HasTokenLimit)
            {
                return ClampLimitRatio(TotalTokens / (double)MaxTokens!.Value);
            }

            return 0d;
        }
    }

    public string LimitProgressText
    {
        get
        {
            // Uses the same request-before-token order as LimitProgressValue, so the text
            // describes the same quota as the bar. The format receives label, used count and
            // maximum, in that order.
            if (HasRequestLimit)
            {
                var label = VelraNo.Helpers.LanguageManager.GetTranslatedText("wallet-key-detail-requests");
                return string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    VelraNo.Helpers.LanguageManager.GetTranslatedText(LimitProgressFormat),
                    label, TotalRequests, MaxRequests!.Value);
            }

            if (HasTokenLimit)
            {
                var label = VelraNo.Helpers.LanguageManager.GetTranslatedText("wallet-key-detail-tokens-used-label");
                return string.Format(System.Globalization.CultureInfo.CurrentCulture,
                    VelraNo.Helpers.LanguageManager.GetTranslatedText(LimitProgressFormat),
                    label, TotalTokens, MaxTokens!.Value);
            }

            // No positive quota gives empty text, matching the 0 returned by LimitProgressValue.
            return string.Empty;
        }
    }

    private const string LimitProgressFormat =
        "ai-gateway-key-usage-ratio-format";

    /// <summary>Localized request/token usage summary.</summary>
    public string UsageSummary => string.Format(
        System.Globalization.CultureInfo.CurrentCulture,
        VelraNo.Helpers.LanguageManager.GetTranslatedText("ai-gateway-key-usage-summary-format"),
        VelraNo.Helpers.LanguageManager.GetTranslatedText("ai-gateway-key-usage-requests-label"),
        TotalRequests,
        VelraNo.Helpers.LanguageManager.GetTranslatedText("ai-gateway-key-usage-tokens-label"),
        TotalTokens);

    private static double ClampLimitRatio(double value)
    {
        // Keeps the ratio inside [0, 1], so usage above the quota shows a full bar and negative
        // counts show an empty one.
        return value < 0 ? 0 : value > 1 ? 1 : value;
    }

    /// <summary>yyyy-MM-dd HH:mm in local time.</summary>
    public string LastUsedDisplay
    {
        get
        {
            // A null or empty timestamp means the key was never used and shows the translated
            // "never" text.
            if (string.IsNullOrEmpty(LastUsedAt))
            {
                return VelraNo.Helpers.LanguageManager.GetTranslatedText("admin-ai-gateway-keys-last-used-never");
            }

            if (!DateTimeOffset.TryParse(LastUsedAt, out var parsed))
            {
                // Unparseable timestamps are shown exactly as stored rather than hidden.
                return LastUsedAt;
            }

            // The parsed offset is converted to the machine's local time before formatting.
            return parsed.ToLocalTime().ToString("yyyy-MM-dd HH:mm");
        }
    }

    /// <summary>
    /// Detail-panel channel menu: a leading "all channels" chip followed by
    /// one chip per channel.
    /// </summary>
    public ObservableCollection<AiGatewayKeyChipViewModel> ChannelChips { get; } = [];

    [ObservableProperty] public partial bool IsExpanded { get; set; }

    /// <summary>True while the channel chips may be edited.</summary>
    [ObservableProperty] public partial bool CanEditChannels { get; set; }

    /// <summary>Non-null when the channel load or last save attempt failed.</summary>
    [ObservableProperty] public partial string? ChipErrorMessage { get; set; }

    // the detail panel's channel chips load when it opens
    partial void OnIsExpandedChanged(bool value)
    {
        // The load is started without awaiting and runs again on every expand; its exceptions are
        // caught inside, and collapsing leaves the chips in place.
        if (value) _ = LoadChannelChipsAsync();
    }

    /// <summary>Loads channels (all-chip + channels) and the saved-selection chip states.</summary>
    private async Task LoadChannelChipsAsync()
    {
        try
        {
            // Channels are fetched before the chips are cleared, so a failed fetch keeps the
            // previous chips and only sets the error.
            var knownChannels = await VelraNo.Services.AiGatewayAdminClient.GetChannelsAsync();
            ChannelChips.Clear();
            var selected = AllowedChannels ?? [];
            // An empty saved list or one containing "__all__" means unrestricted: the all chip is
            // selected and every concrete chip starts unselected.
            var all = selected.Count == 0 || selected.Contains("__all__");
            var allChip = new AiGatewayKeyChipViewModel(
                "__all__",
                VelraNo.Helpers.LanguageManager.GetTranslatedText("admin-ai-gateway-keys-selector-all-channels"))
            { IsSelected = all };
            // SelectionChanged is attached after the initial IsSelected is set, so the hook is not
            // in place while the loaded state is applied.
            allChip.SelectionChanged = () => OnChipSelectionChangedAsync(allChip);
            ChannelChips.Add(allChip);
            foreach (var channel in knownChannels)
            {
                var chip = new AiGatewayKeyChipViewModel(channel.Id, channel.Name)
                {
                    IsSelected = !all && selected.Contains(channel.Id),
                };
                chip.SelectionChanged = () => OnChipSelectionChangedAsync(chip);
                ChannelChips.Add(chip);
            }

            // Editing is enabled only after a successful load and stays off for revoked keys. A
            // failed load leaves CanEditChannels at its previous value.
            CanEditChannels = !IsRevoked;
        }
        catch (Exception ex)
        {
            ChipErrorMessage = ex.Message;
            VelraNo.Utils.DebugLog.Log(
                $"AiGatewayTokenItem: channel chips failed for {Id}: {ex.Message}",
                nameof(AiGatewayTokenItem),
                "debug");
        }
    }

    /// <summary>
    /// Chip-change hook. Selecting the all chip clears concrete chips, selecting
    /// a concrete chip clears the all chip, an emptied selection falls back to
    /// the all chip, and a failed save rolls the pane back to the saved state.
    /// </summary>
    private async Task OnChipSelectionChangedAsync(AiGatewayKeyChipViewModel triggered)
    {
        // Editing is locked while the save runs and unlocked in finally; the previous error is
        // cleared first.
        CanEditChannels = false;
        ChipErrorMessage = null;
        try
        {
            // Selecting the all chip deselects every concrete chip, and selecting a concrete chip
            // deselects the all chip, so both are never saved together.
            if (triggered.Id == "__all__" && triggered.IsSelected)
            {
                foreach (var chip in ChannelChips.Where(chip => chip.Id != "__all__"))
                {
                    chip.IsSelected = false;
                }
            }
            else if (triggered.Id != "__all__" && triggered.IsSelected)
            {
                var all = ChannelChips.FirstOrDefault(chip => chip.Id == "__all__");
                if (all is not null)
                {
                    all.IsSelected = false;
                }
            }

            // Deselecting the last chip falls back to the all chip. For example, unticking the
            // only selected channel leaves nothing selected, so the key returns to all channels.
            if (!ChannelChips.Any(chip => chip.IsSelected))
            {
                var all = ChannelChips.FirstOrDefault(chip => chip.Id == "__all__");
                if (all is not null)
                {
                    all.IsSelected = true;
                }
            }

            var selection = AiGatewayKeysViewModel.SelectedChipIds(ChannelChips)!;
            // The lease is captured once, checked by the gate and then passed to the update call,
            // so the write runs under the lease that was checked.
            var lease = VelraNo.Services.AiGatewayWriteGate.CaptureLease();
            var gate = VelraNo.Services.AiGatewayWriteGate.EvaluateLease(lease, false, false, false);
            if (gate is not VelraNo.Services.AiGatewayWriteBlockReason.None)
            {
                ChipErrorMessage = VelraNo.Helpers.AiGatewayGatePrompt.Text(gate);
                VelraNo.Helpers.AiGatewayGatePrompt.Send(gate, this, null);
                // Throwing sends a blocked write through the same catch as a failed save, which
                // restores the chips to the saved state.
                throw new OperationCanceledException("AI gateway write blocked");
            }
            // A non-null UpdateKeyOverride replaces the admin client call; otherwise the update
            // goes through the admin client with the captured lease.
            await (AiGatewayTokenItem.UpdateKeyOverride
                ?? ((id, request) => VelraNo.Services.AiGatewayAdminClient.UpdateKeyAsync(id, request, lease)))(
                Id,
                new VelraNo.Models.UpdateTokenRequest { AllowedChannels = selection });
            // AllowedChannels changes only after the update returns, so it always holds the last
            // saved selection that the rollback reads.
            AllowedChannels = selection;
        }
        catch (Exception ex)
        {
            var selectedChannels = AllowedChannels ?? [];
            // Uses the same rule as loading: an empty list or one containing "__all__" restores
            // the all chip alone.
            var savedAll = selectedChannels.Count == 0 || selectedChannels.Contains("__all__");
            foreach (var chip in ChannelChips)
            {
                chip.IsSelected = chip.Id == "__all__"
                    ? savedAll
                    : !savedAll && selectedChannels.Contains(chip.Id);
            }

            ChipErrorMessage = ex.Message;
            VelraNo.Utils.DebugLog.Log(
                $"AiGatewayTokenItem: channel save failed for {Id}: {ex.Message}",
                nameof(AiGatewayTokenItem),
                "debug");
        }
        finally
        {
            // Runs after success, block and failure alike, and keeps revoked keys read-only.
            CanEditChannels = !IsRevoked;
        }
    }

    private string ResolveChannelName(string id)
    {
        // Falls back to the raw id when there is no lookup or the id is absent from it.
        if (ChannelNameLookup == null || !ChannelNameLookup.TryGetValue(id, out var name))
        {
            return id;
        }

        return name;
    }

    /// <summary>Collapses / expands the row's inline detail panel.</summary>
    [RelayCommand]
    private void ToggleExpand()
    {
        // Setting IsExpanded to true triggers OnIsExpandedChanged, which reloads the channel
        // chips.
        IsExpanded = !IsExpanded;
    }
}

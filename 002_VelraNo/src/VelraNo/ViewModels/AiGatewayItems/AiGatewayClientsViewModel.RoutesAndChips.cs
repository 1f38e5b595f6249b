/*
 * Decides each client card's takeover state and drives the setup dialog's routing and model
 * pickers. A card that detection reports as connected is upgraded to Verified only when a stored
 * integration receipt matches the card's binding, credential hash, model, config path and gateway
 * instance. In the setup flow, the policy draft is the source of truth. Mode changes, channel
 * toggles and reorders change the draft first. The route rows and channel chips are then rebuilt
 * from it, the model candidates and chips are recomputed, and the confirm command's CanExecute is
 * re-raised. The client kind string picks which model fields the dialog asks for.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using VelraNo.Models;
using VelraNo.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayClientsViewModel : ViewModelBase
{
    /// <summary>
    /// Resolves the key id through ResolveClientKeyId, using the settings binding for the card's
    /// client kind, then looks up the token with that exact Id; returns null when no id resolves or
    /// no token has it.
    /// </summary>
    private static VelraNo.Models.TokenInfo FindBoundToken(
        IEnumerable<VelraNo.Models.TokenInfo> tokens,
        AiGatewayClientCardViewModel card)
    {
        // Uses the sequence as is when it is already a read-only collection, otherwise lists it
        // once, so it is not enumerated separately for the resolve and the lookup.
        var tokenList = tokens as IReadOnlyCollection<VelraNo.Models.TokenInfo>
                 ?? tokens.ToList();
        var tokenId = ResolveClientKeyId(tokenList, card, FindBinding(card.ClientKind));
        return string.IsNullOrEmpty(tokenId)
               ? null
               : tokenList.FirstOrDefault(t => t.Id == tokenId);
    }

    /// <summary>
    /// Returns null when the settings hold no binding for this kind; IsReceiptVerified treats a
    /// null binding as unverified.
    /// </summary>
    private static VelraNo.Models.AiGatewayClientBinding FindBinding(string clientKind)
    {
        return VelraNo.Services.UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings.TryGetValue(clientKind, out var binding)
            ? binding : null;
    }

    /// <summary>
    /// ConnectedOurs maps only to ConnectedUnverified; RefreshCardState promotes it to Verified
    /// after a receipt check. Any status not listed falls to NotConnected.
    /// </summary>
    private static AiClientTakeoverState ToTakeoverState(ClaudeConnectStatus status)
    {
        return status switch
        {
            ClaudeConnectStatus.Unknown => AiClientTakeoverState.Unknown,
            ClaudeConnectStatus.ConnectedOurs => AiClientTakeoverState.ConnectedUnverified,
            ClaudeConnectStatus.ConnectedOther => AiClientTakeoverState.ConnectedElsewhere,
            ClaudeConnectStatus.ClientNotFound => AiClientTakeoverState.NotInstalled,
            _ => AiClientTakeoverState.NotConnected
        };
    }

    private static string Translate(string key)
    {
        return VelraNo.Helpers.LanguageManager.GetTranslatedText(key);
    }

    /// <summary>Maps an admin error to a user-facing string.</summary>
    private static string AdminErrorMessage(Exception ex)
    {
        // ValidationFailed and Conflict errors show the exception's own message; every other error
        // is shown through a translated message looked up by the key AiGatewayUiSafety gives.
        if (ex is VelraNo.Services.AiGatewayAdminException
            {
                Kind: VelraNo.Services.AiGatewayAdminErrorKind.ValidationFailed
                   or VelraNo.Services.AiGatewayAdminErrorKind.Conflict
            } adminException)
        {
            return adminException.Message;
        }

        return Translate(VelraNo.Helpers.AiGatewayUiSafety.AdminErrorKey(ex));
    }

    private void ApplyCompletionOutcome(AiGatewayOnboardingCompletionOutcome outcome)
    {
        // A successful outcome clears the error, and a failed one shows its display message; the
        // retry flag and the confirm command are re-raised because both can depend on this
        // outcome.
        SetupErrorMessage = outcome.Succeeded ? null : outcome.DisplayMessage;
        this.OnPropertyChanged(nameof(CanRetryOnboardingVerification));
        ((IRelayCommand)ConfirmSetupClientCommand).NotifyCanExecuteChanged();
    }

    private void RefreshCardState(AiGatewayClientCardViewModel card)
    {
        try
        {
            card.State = card.DetectState();
            // Only cards detected as ConnectedUnverified that have an onboarding kind are checked
            // against a receipt; every other card keeps its detected state.
            if (card.State == AiClientTakeoverState.ConnectedUnverified && card.OnboardingKind is { } kind)
            {
                // ToReceiptClientKind throws for an unmapped kind; the catch below then sets the
                // state to Unknown.
                var receipt = integrationReceiptStore.Get(ToReceiptClientKind(kind));
                var binding = FindBinding(card.ClientKind);
                if (receipt is not null && IsReceiptVerified(receipt, binding, card))
                {
                    card.State = AiClientTakeoverState.Verified;
                }
            }
        }
        catch (Exception ex)
        {
            // A failure in detection or in the receipt lookup marks only this card Unknown and
            // logs a warning, so RefreshStates still goes on to the remaining cards.
            card.State = AiClientTakeoverState.Unknown;
            DebugLog.Log("AI Gateway Client"
                         + card.DisplayName + "Status detection failed:"
                         + ex.Message, "Warning", "General");
        }
        // Runs after both the success path and the failure path.
        NotifyClientsChanged();
    }

    /// <summary>
    /// Every condition must hold, and the string comparisons are ordinal: the status is "verified",
    /// a binding exists, the client kinds match, the receipt token equals the binding's key id, and
    /// the stored fingerprint equals the hash of the card's current credential, so a changed
    /// credential drops back to unverified. The model must equal the last written model when one is
    /// recorded. The config paths must resolve alike, the instance must be "default", and the card
    /// must accept the model.
    /// </summary>
    internal static bool IsReceiptVerified(
        VelraNo.Services.AiGatewayIntegrationReceipt receipt,
        VelraNo.Models.AiGatewayClientBinding binding,
        AiGatewayClientCardViewModel card)
        => string.Equals(receipt.VerificationStatus, "verified", StringComparison.Ordinal)
        && binding is not null
        && string.Equals(receipt.ClientKind, card.ClientKind, StringComparison.Ordinal)
        && string.Equals(receipt.TokenId, binding.KeyId, StringComparison.Ordinal)
        && string.Equals(
            receipt.CredentialFingerprint,
            ComputeCredentialFingerprint(card.CurrentCredential()),
            StringComparison.Ordinal)
        && (string.IsNullOrWhiteSpace(binding.LastWrittenModel)
            || string.Equals(
                receipt.Model,
                binding.LastWrittenModel,
                StringComparison.Ordinal))
        && IsSamePath(receipt.ConfigPath, card.ConfigPath)
        && string.Equals(receipt.GatewayInstance, "default", StringComparison.Ordinal)
        && card.ReceiptMatches(receipt.Model);

    /// <summary>
    /// Returns "sha256:" plus the 64 lowercase hex digits of the UTF-8 bytes' SHA-256 hash; a blank
    /// credential gives null instead of a hash.
    /// </summary>
    internal static string ComputeCredentialFingerprint(string credential)
    {
        return string.IsNullOrWhiteSpace(credential)
               ? null
               : "sha256:" + Convert.ToHexString(
                       SHA256.HashData(Encoding.UTF8.GetBytes(credential)))
                                     .ToLowerInvariant();
    }

    /// <summary>
    /// A blank path on either side counts as different. Otherwise both paths are made full, so a
    /// relative path resolves against the current directory, and they are compared
    /// case-insensitively. A path that GetFullPath rejects yields false.
    /// </summary>
    private static bool IsSamePath(string left, string right)
    {
        if (string.IsNullOrWhiteSpace(left) ||
            string.IsNullOrWhiteSpace(right))
        {
            return false;
        }

        try
        {
            return string.Equals(
                Path.GetFullPath(left),
                Path.GetFullPath(right),
                StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Gives the client-kind string used as the receipt store's key and throws for any other enum
    /// value.
    /// </summary>
    private static string ToReceiptClientKind(
        AiGatewayOnboardingClientKind kind)
    {
        return kind switch
        {
            AiGatewayOnboardingClientKind.ClaudeCode => "ClaudeCode",
            AiGatewayOnboardingClientKind.Codex => "Codex",
            AiGatewayOnboardingClientKind.QwenCode => "QwenCode",
            AiGatewayOnboardingClientKind.KimiCli => "KimiCli",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
        };
    }

    /// <summary>Re-detect the status and receipts of all client cards.</summary>
    [RelayCommand]
    private void RefreshStates()
    {
        // Each RefreshCardState call raises NotifyClientsChanged, so the notification fires once
        // per card.
        foreach (var card in Clients)
        {
            this.RefreshCardState(card);
        }
    }

    /// <summary>
    /// Recounted from Clients on every read and not cached.
    /// </summary>
    public int SetupSelectedClientCount => Clients.Count(card => card.IsBatchSelected);

    /// <summary>
    /// The inverse of SetupUseAllChannels, for binding the second option of a two-way choice.
    /// </summary>
    public bool IsSetupUseSpecificChannels { get => !SetupUseAllChannels; set => SetupUseAllChannels = !value; }
    public System.Collections.ObjectModel.ObservableCollection<AiGatewayKeyChipViewModel> SetupChannelChips { get => _setupChannelChips; }
    public System.Collections.ObjectModel.ObservableCollection<AiGatewayRouteChannelRowViewModel> SetupRouteChannels { get => _setupRouteChannelRows; }
    /// <summary>
    /// Each of the three mode properties reads true when the draft's mode equals its string, and
    /// all three read false when there is no draft. Setting one to false does nothing; only true
    /// switches the mode.
    /// </summary>
    public bool SetupRouteFixed { get => _setupPolicyDraft?.Mode == "fixed"; set { if (value) SetRouteMode("fixed"); } }
    public bool SetupRouteFailover { get => _setupPolicyDraft?.Mode == "failover"; set { if (value) SetRouteMode("failover"); } }
    public bool SetupRouteBalanced { get => _setupPolicyDraft?.Mode == "balanced"; set { if (value) SetRouteMode("balanced"); } }

    private void SetRouteMode(string mode)
    {
        // Returns early when there is no draft or the mode is unchanged, so a radio button setting
        // its value again does not cause a rebuild.
        if (this._setupPolicyDraft == null || this._setupPolicyDraft.Mode == mode)
        {
            return;
        }

        // The draft changes first because the rows, candidates and routing decision below are all
        // read back from it.
        this._setupPolicyDraft.SetMode(mode);
        this.RebuildRouteRows();
        this.NotifyRoutingChanged();
        this.RefreshModelCandidates();
        this.RefreshSetupRoutingDecision();
        this.NotifyConfirmCanExecuteChanged();
    }

    private void ToggleRouteChannel(AiGatewayRouteChannelRowViewModel row)
    {
        // Rows that report they cannot toggle are ignored.
        if (this._setupPolicyDraft == null || !row.CanToggle)
        {
            return;
        }

        // Flips the row's selection in the draft; RebuildRouteRows then raises the routing
        // notifications, so the mode change's separate NotifyRoutingChanged call is not needed
        // here.
        this._setupPolicyDraft.SetSelected(!row.IsSelected, row.Id);
        this.RebuildRouteRows();
        this.RefreshModelCandidates();
        this.RefreshSetupRoutingDecision();
        this.NotifyConfirmCanExecuteChanged();
    }

    private void MoveRouteChannel(AiGatewayRouteChannelRowViewModel row, int offset)
    {
        if (this._setupPolicyDraft == null)
        {
            return;
        }

        // The offset is relative; for example, a row at index 2 with offset -1 asks the draft to
        // move it to index 1. Only the rows are rebuilt, since the candidate list is sorted and
        // does not depend on channel order.
        var index = this._setupPolicyDraft.OrderedChannelIds.IndexOf(row.Id);
        this._setupPolicyDraft.MoveChannel(index, index + offset);
        this.RebuildRouteRows();
    }

    /// <summary>Rebuilds the route rows from the draft and syncs the channel chip selection.</summary>
    private void RebuildRouteRows()
    {
        // Cleared before the draft check, so the list is left empty when there is no draft.
        SetupRouteChannels.Clear();

        if (this._setupPolicyDraft == null)
        {
            return;
        }

        AiGatewayRouteEditorProjection.Populate(this._setupPolicyDraft, this.SetupRouteChannels, this.ToggleRouteChannel, this.MoveRouteChannel);

        this.NotifyRoutingChanged();

        // A chip is marked selected exactly when its id appears in the draft's OrderedChannelIds.
        var selectedIds = this._setupPolicyDraft.OrderedChannelIds.ToHashSet(StringComparer.Ordinal);
        foreach (var chip in this.SetupChannelChips)
        {
            chip.IsSelected = selectedIds.Contains(chip.Id);
        }
    }

    private void NotifyRoutingChanged()
    {
        OnPropertyChanged(nameof(SetupShowRouting));
        OnPropertyChanged(nameof(SetupRoutingHint));
        OnPropertyChanged(nameof(SetupRoutingSummary));
    }

    public ObservableCollection<AiGatewaySetupModelChipViewModel> SetupPrimaryModelChips { get => _setupPrimaryModelChips; }

    public ObservableCollection<AiGatewaySetupModelChipViewModel> SetupSmallModelChips { get => _setupSmallModelChips; }

    /// <summary>
    /// True for any set kind other than ClaudeCode and ClaudeDesktop, and false when no kind is
    /// set.
    /// </summary>
    public bool SetupNeedsModelConfig { get { var clientKind = _setupConfigureClientKind; return !(clientKind == null || clientKind == "ClaudeCode" || clientKind == "ClaudeDesktop"); } }

    /// <summary>
    /// Lists the kinds that take a single primary model; CanConfirmSetupClient checks the
    /// characters of that model for them.
    /// </summary>
    public bool SetupNeedsSinglePrimary { get { var clientKind = _setupConfigureClientKind; return clientKind == "Codex" || clientKind == "KimiCli" || clientKind == "CodeBuddy"; } }

    public bool SetupNeedsSmallModel { get { return _setupConfigureClientKind == "ClaudeCode"; } }

    public bool SetupNeedsModelList { get { return _setupConfigureClientKind == "QwenCode"; } }

    /// <summary>
    /// ClaudeCode, ClaudeDesktop and QwenCode get fixed hints; any other kind gets a hint that
    /// depends on whether any model candidates exist.
    /// </summary>
    public string SetupModelHint
    {
        get
        {
            var clientKind = _setupConfigureClientKind;
            string hint;
            if (clientKind == "ClaudeCode")
            {
                hint = Translate("Claude replacement");
            }
            else if (clientKind == "ClaudeDesktop")
            {
                hint = Translate("Claude Desktop replacement");
            }
            else if (clientKind == "QwenCode")
            {
                hint = Translate("Qwen Code configuration");
            }
            else
            {
                hint = SetupModelCandidates.Count == 0
                    ? Translate("Access. Currently no model is available on the selected channel.")
                    : Translate("Model hint");
            }

            return hint;
        }
    }

    private void SetSetupClientKind(string clientKind)
    {
        // The Setup* kind flags are computed from this field and not stored, so each one is raised
        // by hand after it changes.
        this._setupConfigureClientKind = clientKind;
        this.OnPropertyChanged(nameof(SetupNeedsModelConfig));
        this.OnPropertyChanged(nameof(SetupNeedsSinglePrimary));
        this.OnPropertyChanged(nameof(SetupNeedsModelList));
        this.OnPropertyChanged(nameof(SetupNeedsSmallModel));
        this.OnPropertyChanged(nameof(SetupModelHint));
    }

    /// <summary>Collects the models of the chosen channels as the sorted candidate list and rebuilds the model chips.</summary>
    private void RefreshModelCandidates()
    {
        // seen removes duplicates across channels, and the final sort makes the result independent
        // of channel order; for example, channels with [m2, m1] and [m1, m3] give [m1, m2, m3].
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var candidates = new List<string>();

        void AddCandidates(IEnumerable<string> channelIds)
        {
            foreach (var channelId in channelIds)
            {
                // An id with no matching routing channel, or routing channels not set yet, adds no
                // models.
                var models = this._setupRoutingChannels?.FirstOrDefault(channel => string.Equals(channel.Id, channelId, StringComparison.Ordinal))?.Models ?? [];
                foreach (var model in models) { if (seen.Add(model)) { candidates.Add(model); } }
            }
        }

        // Draft ids take precedence. Without a draft, the selected chips' ids are used, or the
        // single id "aggregated" when all channels are in use, which is looked up like any other
        // channel id.
        var channelIds = _setupPolicyDraft?.OrderedChannelIds;
        if (channelIds == null)
        {
            channelIds = !this.SetupUseAllChannels
                ? this.SetupChannelChips.Where(chip => chip.IsSelected).Select(chip => chip.Id).ToList()
                : new List<string> { "aggregated" };
        }

        AddCandidates(channelIds);
        candidates.Sort(StringComparer.Ordinal);
        // Assigned before the chips are rebuilt; SetupModelHint reads this list's count.
        SetupModelCandidates = candidates;

        this.RebuildModelChips(candidates);
    }

    /// <summary>Create/Update model Picks options: up to 12, over 12 hide chips and use the model drop-down box.</summary>
    private void RebuildModelChips(IReadOnlyList<string> models)
    {
        // For example, 0 or 13 models hide the chips and leave both lists empty, while 1 to 12
        // models show them.
        SetupShowModelChips = models.Count > 0 && models.Count <= 12;

        SetupPrimaryModelChips.Clear();
        SetupSmallModelChips.Clear();

        if (!SetupShowModelChips)
        {
            return;
        }

        foreach (var model in models)
        {
            // Each model gets two chips bound to different callbacks, one for the primary model
            // and one for the small model.
            SetupPrimaryModelChips.Add(new AiGatewaySetupModelChipViewModel(model, this.ApplySetupPrimaryModel));
            SetupSmallModelChips.Add(new AiGatewaySetupModelChipViewModel(model, this.ApplySetupSmallModel));
        }

        SyncModelChipSelection();
    }

    /// <summary>Marks the chips that match the current primary and small model.</summary>
    private void SyncModelChipSelection()
    {
        foreach (var chip in SetupPrimaryModelChips)
        {
            // The match is ordinal, so a model that differs only in case, or a null current model,
            // selects no chip.
            chip.IsSelected = string.Equals(chip.Model, SetupPrimaryModel, StringComparison.Ordinal);
        }

        foreach (var chip in SetupSmallModelChips)
        {
            chip.IsSelected = string.Equals(chip.Model, SetupSmallModel, StringComparison.Ordinal);
        }
    }

    internal void SetRoutingChannels(IReadOnlyList<AiGatewayRoutingConnectChannel> channels)
    {
        // Copies the channels, then recomputes the candidates because they are read from these
        // channels.
        _setupRoutingChannels = channels.ToList();
        RefreshModelCandidates();
    }

    private bool CanConfirmSetupClient()
    {
        // Blocked while a setup is being applied.
        if (IsApplyingSetup)
        {
            return false;
        }

        List<AiGatewayClientCardViewModel> targets;
        if (!SetupIsBatch)
        {
            targets = _setupClient != null
                ? new List<AiGatewayClientCardViewModel> { _setupClient }
                : new List<AiGatewayClientCardViewModel>();
        }
        else
        {
            targets = Clients.Where(card => card.IsBatchSelected).ToList();
        }

        // A single setup needs a chosen client, and a batch needs at least one selected card. Any
        // target that is not installed blocks the whole confirm.
        if (targets.Count == 0 || targets.Any(card => card.State == AiClientTakeoverState.NotInstalled))
        {
            return false;
        }

        if (!SetupIsBatch)
        {
            // Only a single-client setup must supply a new key name that matches
            // SetupKeyNameRegex.
            if (string.IsNullOrWhiteSpace(SetupNewName) || !SetupKeyNameRegex.IsMatch(SetupNewName))
            {
                return false;
            }
        }

        // A missing draft, or a draft that cannot produce a routing policy, blocks the confirm.
        if (_setupPolicyDraft?.ToRoutingPolicy() == null)
        {
            return false;
        }

        // In single mode, KimiCli must have a primary model; the other single-primary kinds may
        // leave it blank.
        if (!SetupIsBatch && string.Equals(_setupConfigureClientKind, "KimiCli", StringComparison.Ordinal) && string.IsNullOrWhiteSpace(SetupPrimaryModel))
        {
            return false;
        }

        if (SetupNeedsSinglePrimary || SetupNeedsSmallModel)
        {
            var primaryModel = SetupPrimaryModel;
            // Blank models pass. A model holding a newline, a carriage return or '*' blocks the
            // confirm, and this is checked only for kinds that need a single primary or a small
            // model.
            if (!string.IsNullOrWhiteSpace(primaryModel) && primaryModel.IndexOfAny(['\n', '\r', '*']) >= 0)
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(SetupSmallModel) && SetupSmallModel.IndexOfAny(['\n', '\r', '*']) >= 0)
            {
                return false;
            }
        }

        return true;
    }

    private void NotifyConfirmCanExecuteChanged()
    {
        ((IRelayCommand)ConfirmSetupClientCommand).NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Each rebuilt chip sends its selection changes to RefreshSetupChannelScope, so the channel
    /// scope is recomputed when the user picks or drops a channel.
    /// </summary>
    private void RebuildChannelChips(IEnumerable<VelraNo.Models.AiChannel> channels)
    {
        SetupChannelChips.Clear();
        foreach (var channel in channels)
        {
            var chip = new AiGatewayKeyChipViewModel(channel.Id, channel.Name);
            chip.SelectionChanged = RefreshSetupChannelScope;
            SetupChannelChips.Add(chip);
        }
    }
}

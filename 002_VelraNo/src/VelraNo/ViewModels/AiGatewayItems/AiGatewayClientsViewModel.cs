/*
 * Keeps the Clients tab's view state for the AI coding clients the local gateway can take over,
 * and hands each client's work to the shared connect service. For each client, small wrappers
 * detect its on-disk configuration (converted through ToTakeoverState) and run its connect or
 * disconnect. Some clients also get a current-token lookup, and Codex, Qwen and Kimi also get a
 * roster check. Generated change hooks for the setup inputs re-sync the channel selection, rebuild
 * the channel choices and recompute the model candidates. CollectChannelModels is the routine that
 * gathers the models offered by the selected routing channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// View model for the Clients tab — AI coding clients that can be taken over
/// by the local AI gateway.
/// </summary>
public partial class AiGatewayClientsViewModel : ViewModelBase
{
    /// <summary>
    /// Matches only lowercase letters or digits ending in a single trailing underscore, with
    /// nothing after it: "abc123_" matches, but "Abc_" and "abc" do not.
    /// </summary>
    private static readonly Regex TokenPrefixRegex = new(@"^[a-z0-9]+_$", RegexOptions.Compiled);

    /// <summary>
    /// Sets the pulse opacity to full and returns the assigned value, 1, because an assignment
    /// expression yields its value.
    /// </summary>
    private double BeginClientActionPulse() => FocusedClientPulseOpacity = 1;

    /// <summary>
    /// Returns 0 after clearing the pulse opacity.
    /// </summary>
    private double EndClientActionPulse() => FocusedClientPulseOpacity = 0;

    /// <summary>Detects the on-disk Claude Code configuration state.</summary>
    private AiClientTakeoverState DetectClaudeCodeTakeover() => ToTakeoverState(_connectService.DetectClaudeCode());

    private Task<AiClientActionResult> ApplyClaudeCodeConnectAsync(AiGatewayConnectService.SetupKeyChoice keyChoice, AiGatewayConnectService.SetupModelChoice modelChoice) => _connectService.ConnectClaudeCodeAsync(keyChoice, modelChoice);

    private Task<AiClientDisconnectResult> ApplyClaudeCodeDisconnectAsync() => _connectService.DisconnectClaudeCodeAsync();

    /// <summary>Gets the client token currently used by Claude Code.</summary>
    private string GetClaudeCodeCurrentToken() => _connectService.GetClaudeCodeCurrentToken();

    /// <summary>Detects the Codex CLI takeover state.</summary>
    private AiClientTakeoverState DetectCodexTakeover() => ToTakeoverState(_connectService.DetectCodex());

    private Task<AiClientActionResult> ApplyCodexConnectAsync(AiGatewayConnectService.SetupKeyChoice keyChoice, AiGatewayConnectService.SetupModelChoice modelChoice) => _connectService.ConnectCodexAsync(keyChoice, modelChoice);

    private Task<AiClientDisconnectResult> ApplyCodexDisconnectAsync() => _connectService.DisconnectCodexAsync();

    /// <summary>
    /// Blank or whitespace tokens count as present, so there is nothing to reject. Any other token
    /// must equal the roster token exactly under ordinal comparison, so "abc" and "ABC" do not
    /// match.
    /// </summary>
    private bool IsCodexTokenInRoster(string token)
    {
        if (string.IsNullOrWhiteSpace(token)) return true;
        return string.Equals(_connectService.GetCodexRosterToken(), token, StringComparison.Ordinal);
    }

    private string GetCodexCurrentToken() => _connectService.GetCodexCurrentToken();

    /// <summary>Detects Qwen Code configuration state.</summary>
    private AiClientTakeoverState DetectQwenTakeover() => ToTakeoverState(_connectService.DetectQwen());
    private Task<AiClientActionResult> ApplyQwenConnectAsync(AiGatewayConnectService.SetupKeyChoice keyChoice, AiGatewayConnectService.SetupModelChoice modelChoice) => _connectService.ConnectQwenAsync(keyChoice, modelChoice);
    private Task<AiClientDisconnectResult> ApplyQwenDisconnectAsync() => _connectService.DisconnectQwenAsync();
    /// <summary>
    /// Same blank-token rule as the Codex check, but the service decides membership instead of a
    /// single roster token being compared here.
    /// </summary>
    private bool IsQwenTokenInRoster(string token) => string.IsNullOrWhiteSpace(token) || _connectService.QwenTokenInRoster(token);
    private string GetQwenCurrentToken() => _connectService.GetQwenCurrentToken();

    /// <summary>Detects Kimi Code configuration state.</summary>
    private AiClientTakeoverState DetectKimiTakeover() => ToTakeoverState(_connectService.DetectKimi());
    private Task<AiClientActionResult> ApplyKimiConnectAsync(AiGatewayConnectService.SetupKeyChoice keyChoice, AiGatewayConnectService.SetupModelChoice modelChoice) => _connectService.ConnectKimiAsync(keyChoice, modelChoice);
    private Task<AiClientDisconnectResult> ApplyKimiDisconnectAsync() => _connectService.DisconnectKimiAsync();
    /// <summary>
    /// Same rule as IsCodexTokenInRoster: blank passes, and otherwise the token must equal Kimi's
    /// roster token under case-sensitive ordinal comparison.
    /// </summary>
    private bool IsKimiTokenInRoster(string token) => string.IsNullOrWhiteSpace(token) || string.Equals(_connectService.GetKimiRosterToken(), token, StringComparison.Ordinal);
    private string GetKimiCurrentToken() => _connectService.GetKimiCurrentToken();

    /// <summary>Detects CodeBuddy configuration state.</summary>
    private AiClientTakeoverState DetectCodeBuddyTakeover() => ToTakeoverState(_connectService.DetectCodeBuddy());
    private Task<AiClientActionResult> ApplyCodeBuddyConnectAsync(AiGatewayConnectService.SetupKeyChoice keyChoice, AiGatewayConnectService.SetupModelChoice modelChoice) => _connectService.ConnectCodeBuddyAsync(keyChoice, modelChoice);
    private Task<AiClientDisconnectResult> ApplyCodeBuddyDisconnectAsync() => _connectService.DisconnectCodeBuddyAsync();

    /// <summary>Detects OpenCode configuration state.</summary>
    private AiClientTakeoverState DetectOpencodeTakeover() => ToTakeoverState(_connectService.DetectOpencode());
    private Task<AiClientActionResult> ApplyOpencodeConnectAsync(AiGatewayConnectService.SetupKeyChoice keyChoice, AiGatewayConnectService.SetupModelChoice modelChoice) => _connectService.ConnectOpencodeAsync(keyChoice, modelChoice);
    private Task<AiClientDisconnectResult> ApplyOpencodeDisconnectAsync() => _connectService.DisconnectOpencodeAsync();

    /// <summary>Detects Crush configuration state.</summary>
    private AiClientTakeoverState DetectCrushTakeover() => ToTakeoverState(_connectService.DetectCrush());
    private Task<AiClientActionResult> ApplyCrushConnectAsync(AiGatewayConnectService.SetupKeyChoice keyChoice, AiGatewayConnectService.SetupModelChoice modelChoice) => _connectService.ConnectCrushAsync(keyChoice, modelChoice);
    private Task<AiClientDisconnectResult> ApplyCrushDisconnectAsync() => _connectService.DisconnectCrushAsync();

    /// <summary>
    /// Raises a change notice for SetupUseAllChannels so bindings re-read it, then recomputes the
    /// model candidates.
    /// </summary>
    private void RefreshTimedDisplays()
    {
        OnPropertyChanged(nameof(SetupUseAllChannels));
        RefreshModelCandidates();
    }

    /// <summary>A token is usable when it is enabled and valid.</summary>
    internal static bool IsUsableToken(TokenInfo token) => token.Enabled && token.IsValid;

    /// <summary>Adds the models of the selected channels once each, keeping their order.</summary>
    private void CollectChannelModels(IEnumerable<string> channelIds, HashSet<string> seenModels, List<string> models)
    {
        // Ordinal comparison makes channel ids case-sensitive. If the all-channels sentinel is
        // present, every routing channel is used no matter which other ids are listed.
        var selectedIds = new HashSet<string>(channelIds, StringComparer.Ordinal);
        var includesAllChannels = selectedIds.Contains(AiGatewayConstants.AllChannelsSelectionSentinel);
        // Output order follows _setupRoutingChannels, not the order of channelIds. For example,
        // channels A [m1, m2] and B [m2, m3], both selected, give m1, m2, m3.
        foreach (var channel in _setupRoutingChannels)
        {
            if (!includesAllChannels && !selectedIds.Contains(channel.Id))
            {
                continue;
            }

            // A null or empty Models list falls back to DiscoveredModels, so explicitly configured
            // models take precedence over discovered ones.
            var channelModels = channel.Models is { Count: > 0 } ? channel.Models : channel.DiscoveredModels;
            if (channelModels is null)
            {
                continue;
            }

            foreach (var model in channelModels)
            {
                // Null or empty names are dropped. Because seenModels belongs to the caller, a
                // model already seen in an earlier call is not added again.
                if (!string.IsNullOrEmpty(model) && seenModels.Add(model))
                {
                    models.Add(model);
                }
            }
        }
    }

    private void ApplySetupPrimaryModel(string model) => SetupPrimaryModel = model;

    private void ApplySetupSmallModel(string model) => SetupSmallModel = model;

    /// <summary>
    /// Runs the same three steps as the SetupUseAllChannels hook: sync the selected channels,
    /// rebuild the channel choices, then refresh the candidates.
    /// </summary>
    private void RefreshSetupChannelScope()
    {
        SyncSetupSelectedChannels();
        RefreshSetupChannelChoices();
        RefreshModelCandidates();
    }

    /// <summary>
    /// Same test as IsUsableToken: the token must be both enabled and valid.
    /// </summary>
    internal static bool IsSelectableToken(TokenInfo token) => token.Enabled && token.IsValid;

    partial void OnClientSearchTextChanged(string value)
    {
        // Only non-blank search text starts the pulse. Clearing the box does not end it here.
        if (!string.IsNullOrWhiteSpace(value))
        {
            BeginClientActionPulse();
        }
    }

    partial void OnSetupShowAllModelsChanged(bool value)
    {
        RefreshModelCandidates();
    }

    partial void OnSetupUseSpecificChannelsChanged(bool value)
    {
        // Toggling specific channels also notifies SetupUseAllChannels, so anything bound to that
        // property re-reads it.
        OnPropertyChanged(nameof(SetupUseAllChannels));
        RefreshModelCandidates();
    }

    partial void OnSetupModelFilterTextChanged(string value)
    {
        RefreshModelCandidates();
    }

    partial void OnSetupUseAllChannelsChanged(bool value)
    {
        SyncSetupSelectedChannels();
        RefreshSetupChannelChoices();
        RefreshModelCandidates();
    }

    partial void OnSetupPrimaryModelChanged(string value)
    {
        // A primary-model change reconciles the setup inputs and then refreshes the candidates,
        // while a small-model change only reconciles.
        ReconcileSetupInputs();
        RefreshModelCandidates();
    }

    partial void OnSetupSmallModelChanged(string value)
    {
        ReconcileSetupInputs();
    }

    /// <summary>
    /// Bundles one client's setup result with its card, the routing policy and the chosen model
    /// choice, so all four can be passed around as a single value.
    /// </summary>
    private sealed record ClientSetupOutcome(
        AiGatewayClientCardViewModel Card,
        AiClientActionResult Result,
        AiRoutingPolicy Policy,
        AiGatewayConnectService.SetupModelChoice ModelChoice);
}

using System;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// What the cards of the constructor (selvaro piece) are built with, under the names it gives them: each client's
/// state detection, connect and disconnect (the connect service's, through VelraNo/…/AiGatewayClientsViewModel.cs),
/// whether a receipt's model is still the one the client's config names, and the credential the config holds.
/// </summary>
public partial class AiGatewayClientsViewModel
{
    private AiClientTakeoverState GetClaudeTakeoverState() => DetectClaudeCodeTakeover();
    private Task<AiClientActionResult> ConnectAsync(AiGatewayConnectService.SetupKeyChoice key, AiGatewayConnectService.SetupModelChoice model) => ApplyClaudeCodeConnectAsync(key, model);
    private Task<AiClientDisconnectResult> DisconnectItemAsync() => ApplyClaudeCodeDisconnectAsync();
    private string? ResolveClaudePolicyPath() => GetClaudeCodeCurrentToken();

    private AiClientTakeoverState GetCodexTakeoverState() => DetectCodexTakeover();
    private Task<AiClientActionResult> ConnectCodexAsync(AiGatewayConnectService.SetupKeyChoice key, AiGatewayConnectService.SetupModelChoice model) => ApplyCodexConnectAsync(key, model);
    private Task<AiClientDisconnectResult> DisconnectCodexAsync() => ApplyCodexDisconnectAsync();
    private bool AcceptsCodexPolicy(string model) => string.Equals(_connectService.CurrentCodexModel(), model, StringComparison.Ordinal);
    private string? ResolveCodexPolicyPath() => GetCodexCurrentToken();

    private AiClientTakeoverState GetQwenTakeoverState() => DetectQwenTakeover();
    private Task<AiClientActionResult> ConnectQwenAsync(AiGatewayConnectService.SetupKeyChoice key, AiGatewayConnectService.SetupModelChoice model) => ApplyQwenConnectAsync(key, model);
    private Task<AiClientDisconnectResult> DisconnectQwenAsync() => ApplyQwenDisconnectAsync();
    private bool AcceptsQwenPolicy(string model) => _connectService.QwenSettingsContainsOurModel(model);
    private string? ResolveQwenPolicyPath() => GetQwenCurrentToken();

    private AiClientTakeoverState GetKimiTakeoverState() => DetectKimiTakeover();
    private Task<AiClientActionResult> ConnectKimiAsync(AiGatewayConnectService.SetupKeyChoice key, AiGatewayConnectService.SetupModelChoice model) => ApplyKimiConnectAsync(key, model);
    private Task<AiClientDisconnectResult> DisconnectKimiAsync() => ApplyKimiDisconnectAsync();
    private bool AcceptsKimiPolicy(string model) => string.Equals(_connectService.CurrentKimiModel(), model, StringComparison.Ordinal);
    private string? ResolveKimiPolicyPath() => GetKimiCurrentToken();

    private AiClientTakeoverState GetCodeBuddyTakeoverState() => DetectCodeBuddyTakeover();
    private Task<AiClientActionResult> ConnectCodeBuddyAsync(AiGatewayConnectService.SetupKeyChoice key, AiGatewayConnectService.SetupModelChoice model) => ApplyCodeBuddyConnectAsync(key, model);
    private Task<AiClientDisconnectResult> DisconnectCodeBuddyAsync() => ApplyCodeBuddyDisconnectAsync();

    private AiClientTakeoverState GetOpenCodeTakeoverState() => DetectOpencodeTakeover();
    private Task<AiClientActionResult> ConnectOpenCodeAsync(AiGatewayConnectService.SetupKeyChoice key, AiGatewayConnectService.SetupModelChoice model) => ApplyOpencodeConnectAsync(key, model);
    private Task<AiClientDisconnectResult> DisconnectOpenCodeAsync() => ApplyOpencodeDisconnectAsync();

    private AiClientTakeoverState GetCrushTakeoverState() => DetectCrushTakeover();
    private Task<AiClientActionResult> ConnectCrushAsync(AiGatewayConnectService.SetupKeyChoice key, AiGatewayConnectService.SetupModelChoice model) => ApplyCrushConnectAsync(key, model);
    private Task<AiClientDisconnectResult> DisconnectCrushAsync() => ApplyCrushDisconnectAsync();

    private static AiGatewayClientBinding? ReadClientBinding(string clientKind) => FindBinding(clientKind);
}

/// <summary>What a Claude Code receipt's model means for the account's plan.</summary>
internal static class ClaudePolicyExpansion
{
    /// <summary>A Claude model routed through the gateway leaves the Claude plan's own entitlements behind.</summary>
    public sealed record Expansion(bool EntitlementLossAcknowledgementRequired);

    public static Expansion Expand(string model) => new(model.StartsWith("claude-", StringComparison.OrdinalIgnoreCase));
}

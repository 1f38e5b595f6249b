using System.Collections.Generic;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>One client whose first request the onboarding verifies: its new key, the model and the protocol it speaks.</summary>
public sealed record AiGatewayOnboardingTarget(string TokenId, string Model, string Protocol);

/// <summary>The types the Clients page's pieces pass between them (none of them declares these).</summary>
public partial class AiGatewayClientsViewModel
{
    /// <summary>A single client's setup as the receipt reports it.</summary>
    private sealed record SingleClientSetup(
        AiGatewayClientCardViewModel Card,
        AiClientActionResult Result,
        AiRoutingPolicy RoutingPolicy,
        AiGatewayConnectService.SetupModelChoice ModelChoice);

    /// <summary>What one client of a batch setup got: its key and the model written to its config.</summary>
    private sealed record BatchClientOutcome(string ClientKind, string? TokenId, string WrittenModel);

    /// <summary>A batch setup: the cards, their shared route and each one's model choice and outcome.</summary>
    private sealed record BatchClientSetup(
        IReadOnlyList<AiGatewayClientCardViewModel> Cards,
        AiRoutingPolicy RoutingPolicy,
        IReadOnlyDictionary<string, AiGatewayConnectService.SetupModelChoice> ModelChoices,
        List<BatchClientOutcome> Outcomes);

    /// <summary>The client and key the open setup sheet works on.</summary>
    private record struct SetupContext(AiGatewayClientCardViewModel? Card, string? KeyId);

    /// <summary>The client and key the open route sheet changes.</summary>
    private record struct ChangeContext(AiGatewayClientCardViewModel? Card, TokenInfo? Key);

    /// <summary>A channel the setup sheet offers (a page of SetupChannelPageSize of them at a time).</summary>
    private sealed record SetupChannelOption(string Id, string Name);
}

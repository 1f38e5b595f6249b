/*
 * Onboarding view-model items: a channel option labelled with its channel's name, and a stage row
 * whose status key is turned into translated text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems;

public sealed class AiGatewayOnboardingChannelOption
{
    public AiChannel Channel { get; init; } = new();

    public string Label => Channel.Name;
}

public sealed class AiGatewayOnboardingStageItem
{
    public string Name { get; init; } = "";

    public string Status { get; init; } = "pass";

    /// <summary>
    /// Status defaults to "pass", giving the key status.ai_gateway.stage_pass. Any other status
    /// string is appended unchanged.
    /// </summary>
    public string StatusText => LanguageManager.GetTranslatedText("status.ai_gateway.stage_" + Status);

    public string Detail { get; init; } = null!;
}

namespace VelraNo.Models;

/// <summary>
/// Channel-type keys that subscription providers map to for <see cref="AiGatewayProvider.ResolveIconName"/>
/// (SubscriptionProviderInfo.ProviderIconName).
/// </summary>
public static class AiGatewayProviderType
{
    public const string MicrosoftCopilot = "microsoft_copilot";
}

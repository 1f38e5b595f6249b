namespace VelraNo.Models;

/// <summary>
/// Keys of <see cref="AiGatewayProvider.ClientProfiles"/>: the client protocol a profile applies to.
/// </summary>
public static class AiGatewayClientTargets
{
    public const string OpenAi = "openai";
}

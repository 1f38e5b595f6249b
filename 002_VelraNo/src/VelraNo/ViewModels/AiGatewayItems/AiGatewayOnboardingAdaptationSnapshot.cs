/*
 * Records a client's base URL and its environment variable names.
 */
namespace VelraNo.ViewModels.AiGatewayItems;

internal sealed record AiGatewayOnboardingAdaptationSnapshot(
    string ClientId,
    string BaseUrl,
    string BaseUrlEnvironmentVariable,
    string ApiKeyEnvironmentVariable);

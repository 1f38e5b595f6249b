namespace VelraNo.Models;

/// <summary>
/// How a coding-plan provider is billed and signed in (<see cref="AiGatewayProvider.PlanKind"/>); the
/// wire strings are <see cref="AiGatewayPlanKindExtensions.ToWireValue(AiGatewayPlanKind)"/>.
/// A provider without a plan kind is a normal API-key provider.
/// </summary>
public enum AiGatewayPlanKind
{
    CodingPlanApiKey,
    CodingPlanOauth,
}

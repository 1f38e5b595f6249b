/*
 * Holds the outcome of an AI gateway onboarding attempt along with its detail text, an optional
 * verification response and a receipt.
 */
using VelraNo.Models;

namespace VelraNo.Services;

public enum AiGatewayOnboardingOutcome
{
    Verified,
    Partial,
    Failed,
    Unknown
}

public sealed class AiGatewayOnboardingTransactionResult
{
    public AiGatewayOnboardingOutcome Outcome { get; init; }

    public string Detail { get; init; } = null!;

    public AiGatewayOnboardingVerifyResponse? Verification { get; init; }

    public AiGatewayIntegrationReceipt Receipt { get; init; } = null!;

    /// <summary>
    /// Partial counts as success along with Verified, while Failed and Unknown both make this
    /// false.
    /// </summary>
    public bool Success => Outcome is AiGatewayOnboardingOutcome.Verified or AiGatewayOnboardingOutcome.Partial;
}

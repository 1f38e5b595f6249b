using System.Collections.Generic;
using System.Linq;

namespace VelraNo.Services;

/// <summary>
/// Result of finalizing an active AI gateway onboarding session.
/// </summary>
/// <param name="Succeeded">True when the onboarding completed.</param>
/// <param name="RequestId">Opaque id surfaced for log correlation.</param>
/// <param name="ErrorCode">Machine-readable error code or null on success.</param>
/// <param name="Detail">Human-readable detail suitable for direct display.</param>
/// <param name="SuggestedActions">Remediation hints.</param>
public sealed record AiGatewayOnboardingCompletionOutcome(
    bool Succeeded,
    string? RequestId,
    string? ErrorCode,
    string? Detail,
    IReadOnlyList<string> SuggestedActions)
{
    /// <summary>One-line summary suitable for UI display.</summary>
    public string DisplayMessage =>
        string.Join(" ·", new[] { ErrorCode, Detail, SuggestedActions.Count == 0 ? null : string.Join(" · ", SuggestedActions) }
            .Where(static part => !string.IsNullOrWhiteSpace(part)));
}

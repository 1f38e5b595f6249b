using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNo.Models;

namespace VelraNo.Services;

/// <summary>
/// Runs the gateway's onboarding verification for a freshly connected account and keeps the last request, so that a
/// failed verification can be retried with the same request and lease.
/// </summary>
public sealed class AiGatewayOnboardingCompletionGate(
    Func<AiGatewayOnboardingVerifyRequest, AiGatewayWriteGate.Lease, Task<AiGatewayOnboardingVerifyResponse>> verify)
{
    private AiGatewayOnboardingVerifyRequest? _request;
    private AiGatewayWriteGate.Lease _lease;

    /// <summary>The last verification failed and can run again.</summary>
    public bool CanRetry { get; private set; }

    /// <summary>The request of the last verification and its outcome (the Clients page's receipt reads them).</summary>
    public AiGatewayOnboardingVerifyRequest? PendingRequest => _request;

    public AiGatewayOnboardingCompletionOutcome? LastOutcome { get; private set; }

    public async Task<AiGatewayOnboardingCompletionOutcome> VerifyAsync(AiGatewayOnboardingVerifyRequest request, AiGatewayWriteGate.Lease lease)
    {
        _request = request;
        _lease = lease;
        AiGatewayOnboardingCompletionOutcome outcome;
        try
        {
            var response = await verify(request, lease);
            outcome = new AiGatewayOnboardingCompletionOutcome(string.IsNullOrEmpty(response.ErrorCode), response.RequestId,
                response.ErrorCode, null, response.SuggestedActions ?? new List<string>());
        }
        catch (Exception ex)
        {
            outcome = new AiGatewayOnboardingCompletionOutcome(false, null, null, ex.Message, Array.Empty<string>());
        }
        CanRetry = !outcome.Succeeded;
        LastOutcome = outcome;
        return outcome;
    }

    /// <summary>Forgets the request: the flow was closed.</summary>
    public void Cancel()
    {
        _request = null;
        CanRetry = false;
    }

    public Task<AiGatewayOnboardingCompletionOutcome> RetryAsync() => VerifyAsync(_request!, _lease);
}

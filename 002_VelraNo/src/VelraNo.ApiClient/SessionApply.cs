/*
 * Bundles a session-apply outcome with its credential; only Applied counts as success.
 */
using VelraNo.Services;

namespace VelraNo.ApiClient;

public readonly record struct SessionApplyResult(SessionApplyOutcome Outcome, AuthCredential Lease)
{
    public bool Succeeded => Outcome == SessionApplyOutcome.Applied;
}

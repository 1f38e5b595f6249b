/*
 * Maps a stored license and its context to one credential verdict, checked in fixed priority:
 * degraded storage first, then a missing license or owner mismatch (ordinal, case-sensitive, empty
 * counts as missing), then a non-v4 or unpaid license as free tier, then the caller's isEntitled
 * test.
 */
namespace VelraNo.Services.Entitlement;

public static class EntitlementCredentialAudit
{
    public static EntitlementCredentialVerdict Verdict(
        VelraNo.Models.EntitlementLicense? license,
        string? recordOwner,
        string? currentOwner,
        string? localFingerprint,
        bool isPersistenceDegraded,
        Func<VelraNo.Models.EntitlementLicense, bool> isEntitled)
    {
        if (isPersistenceDegraded)
            return EntitlementCredentialVerdict.StorageDegraded;
        if (license is null ||
            string.IsNullOrEmpty(recordOwner) ||
            string.IsNullOrEmpty(currentOwner) ||
            !string.Equals(recordOwner, currentOwner, StringComparison.Ordinal))
            return EntitlementCredentialVerdict.NoCredentialYet;
        if (license.V != 4 ||
            !EntitlementService.IsPaidEntitlement(license))
            return EntitlementCredentialVerdict.FreeTier;
        if (isEntitled(license))
            return EntitlementCredentialVerdict.Entitled;
        // A failed entitlement is put down to machine identity only when the license is bound to a
        // machine and no local fingerprint is available; every other case counts as expired.
        if (!string.IsNullOrEmpty(license.MachineFingerprint) &&
            string.IsNullOrEmpty(localFingerprint))
            return EntitlementCredentialVerdict.MachineIdentityUnavailable;
        return EntitlementCredentialVerdict.CredentialExpired;
    }
}

/*
 * Declares seven entitlement credential verdicts, two refresh-health values and four
 * refresh-cadence values, each starting at zero with its first member.
 */
namespace VelraNo.Services.Entitlement
{
    public enum EntitlementCredentialVerdict
    {
        StorageDegraded,
        NoCredentialYet,
        FreeTier,
        Entitled,
        CredentialExpired,
        MachineIdentityUnavailable,
        ClockUntrusted,
    }

    public enum EntitlementRefreshHealth
    {
        Healthy,
        Abnormal,
    }

    public enum EntitlementRefreshCadence
    {
        Normal,
        NewSubscription,
        Abnormal,
        Suppressed,
    }
}

/*
 * Decides whether a license grants VIP access: it must be version 4, pass LicenseVerifier against
 * the given public key, be a paid tier, match the local machine fingerprint when it names one, and
 * have a parseable expiry that now has not passed by more than the five-day grace.
 */
using System.Globalization;

namespace VelraNo.Services.Entitlement;

public static class EntitlementService
{
    public static readonly TimeSpan Grace = TimeSpan.FromDays(5);

    public static bool IsEntitledVip(
        VelraNo.Models.EntitlementLicense? license,
        string? localFingerprint,
        DateTimeOffset now,
        string publicKeyHex = "630772c7ed221575a53daaa193867b68505516d804a4be94b972d865c9bab436")
    {
        if (license is null) return false;
        if (license.V != 4) return false;
        if (!LicenseVerifier.Verify(license, publicKeyHex)) return false;
        if (!IsPaidEntitlement(license)) return false;

        // An unbound license skips this check; a bound one fails when localFingerprint is null or
        // differs by ordinal comparison.
        if (!string.IsNullOrEmpty(license.MachineFingerprint) &&
            license.MachineFingerprint != localFingerprint)
            return false;

        if (string.IsNullOrEmpty(license.ExpiresAt) ||
            !DateTimeOffset.TryParse(
                license.ExpiresAt,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
                out var expiresAt))
            return false;

        if (now <= expiresAt) return true;

        // With expiry at T, access holds through T plus five days inclusive and fails just after.
        var graceEnd = expiresAt + Grace;
        return now <= graceEnd;
    }

    /// <summary>
    /// Plain VIP is always paid; trial and monthly tiers count only while the plan status is active
    /// or canceled.
    /// </summary>
    public static bool IsPaidEntitlement(VelraNo.Models.EntitlementLicense license)
        => license.Tier switch
        {
            VelraNo.Models.EntitlementLicense.VipTier => true,
            VelraNo.Models.EntitlementLicense.VipTrialTier
                or VelraNo.Models.EntitlementLicense.VipMonthTier =>
                license.PlanStatus == VelraNo.Models.SubscriptionStatus.Active.ToServerValue()
                || license.PlanStatus == VelraNo.Models.SubscriptionStatus.Canceled.ToServerValue(),
            _ => false
        };
}

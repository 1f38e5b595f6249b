/*
 * Reads a local trial end: missing needs an online recheck, and now equal to the end still counts
 * as active.
 */
namespace VelraNo.Services.Entitlement;

public static class SubscriptionTrialEndsAtGuard
{
    public static LocalTrialPeriodVerdict Classify(DateTime? trialEndsAt, DateTime now)
    {
        if (trialEndsAt is not { } value)
            return LocalTrialPeriodVerdict.NeedsOnlineRecheck;

        return now <= value
            ? LocalTrialPeriodVerdict.Active
            : LocalTrialPeriodVerdict.Expired;
    }
}

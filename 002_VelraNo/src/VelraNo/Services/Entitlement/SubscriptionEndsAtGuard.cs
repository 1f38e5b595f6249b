/*
 * Accepts a local plan end date unless it is missing or more than two years past now; a past end
 * date still counts as usable here.
 */
namespace VelraNo.Services.Entitlement;

public static class SubscriptionEndsAtGuard
{
    public const int MaxLookaheadYears = 2;

    public static LocalPlanEndsAtUsability Classify(DateTime? planEndsAt, DateTime now)
    {
        if (planEndsAt is not { } value)
            return LocalPlanEndsAtUsability.NeedsOnlineRecheck;

        return value > now.AddYears(MaxLookaheadYears)
            ? LocalPlanEndsAtUsability.NeedsOnlineRecheck
            : LocalPlanEndsAtUsability.Usable;
    }
}

/*
 * Chooses how often entitlement should be refreshed: Decide picks a cadence and interval, and
 * ShouldRefreshNow compares that interval with the last refresh time. Abnormal health wins over
 * everything, a subscription started within the last seven days refreshes daily, and otherwise the
 * Normal cadence carries no interval, which ShouldRefreshNow treats as never due. The remaining
 * helpers turn a raw string or a plan DateTime into the start instant, preferring the envelope
 * value.
 */
using System.Globalization;

namespace VelraNo.Services.Entitlement;

public readonly record struct EntitlementRefreshDecision(
    EntitlementRefreshCadence Cadence,
    TimeSpan? Interval);

public static class EntitlementRefreshSchedule
{
    public static readonly TimeSpan NewSubscriptionWindow = TimeSpan.FromDays(7);
    public static readonly TimeSpan NewSubscriptionInterval = TimeSpan.FromDays(1);
    public static readonly TimeSpan AbnormalBaseInterval = TimeSpan.FromHours(6);
    public static readonly TimeSpan AbnormalMaxInterval = TimeSpan.FromHours(24);

    public static EntitlementRefreshDecision Decide(
        DateTimeOffset? startAt,
        DateTimeOffset now,
        EntitlementRefreshHealth health,
        int consecutiveFailures)
    {
        if (health == EntitlementRefreshHealth.Abnormal)
            return new EntitlementRefreshDecision(
                EntitlementRefreshCadence.Abnormal,
                AbnormalInterval(consecutiveFailures));
        if (IsNewSubscription(startAt, now))
            return new EntitlementRefreshDecision(
                EntitlementRefreshCadence.NewSubscription,
                NewSubscriptionInterval);
        return new EntitlementRefreshDecision(
            EntitlementRefreshCadence.Normal,
            null);
    }

    private static bool IsNewSubscription(DateTimeOffset? startAt, DateTimeOffset now)
    {
        if (startAt is not { } started) return false;
        // A start in the future, for example after the local clock moved back, is still treated as
        // new.
        if (started > now) return true;
        return now - started < NewSubscriptionWindow;
    }

    private static TimeSpan AbnormalInterval(int consecutiveFailures)
    {
        // Counts the doublings needed to reach the cap: 6h to 12h to 24h gives capExponent 2, so
        // failures are clamped to 0..2 and repeated doubling cannot overflow; 0 failures gives 6h,
        // 1 gives 12h, 2 or more gives 24h, and a negative count gives 6h.
        var capExponent = 0;
        var cap = AbnormalBaseInterval;
        while (cap < AbnormalMaxInterval)
        {
            cap += cap;
            capExponent++;
        }
        var exponent = Math.Clamp(consecutiveFailures, 0, capExponent);
        var interval = AbnormalBaseInterval;
        for (var index = 0; index < exponent; index++)
            interval += interval;
        return interval > AbnormalMaxInterval ? AbnormalMaxInterval : interval;
    }

    public static bool ShouldRefreshNow(
        DateTimeOffset? lastRefreshedAt,
        DateTimeOffset now,
        EntitlementRefreshDecision decision)
    {
        if (decision.Interval is not { } interval) return false;
        if (lastRefreshedAt is not { } last) return true;
        // A last refresh later than now means the clock moved back, so a refresh is forced rather
        // than waiting.
        if (last > now) return true;
        return now - last >= interval;
    }

    public static DateTimeOffset? ParseStartAt(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;
        // Strings without an offset are read as UTC, and the result is normalized to a zero
        // offset.
        if (!DateTimeOffset.TryParse(
            raw,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out var startAt))
            return null;
        return startAt;
    }

    public static DateTimeOffset? FromSubscriptionStartAt(DateTime? planStartsAt)
    {
        if (planStartsAt is not { } value) return null;
        // Unspecified kind is taken as UTC, while Local keeps the machine's local offset.
        var normalized = value.Kind switch
        {
            DateTimeKind.Utc => new DateTimeOffset(value, TimeSpan.Zero),
            DateTimeKind.Local => new DateTimeOffset(value),
            _ => new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc), TimeSpan.Zero)
        };
        return normalized;
    }

    public static DateTimeOffset? ResolveStartAt(
        DateTimeOffset? envelopeStartAt,
        DateTime? planStartsAt)
        => envelopeStartAt ?? FromSubscriptionStartAt(planStartsAt);
}

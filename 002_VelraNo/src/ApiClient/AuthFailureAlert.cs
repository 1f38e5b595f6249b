using VelraNo.Utils;

namespace VelraNo.ApiClient;

/// <summary>
///     Rate-limits authentication failure alerts independently per kind.
/// </summary>
public sealed class AuthFailureAlertThrottle
{
    /// <summary>
    ///     The seconds after a kind's last alert before the same kind presents
    ///     again.
    /// </summary>
    public const int WindowSeconds = 60;

    private readonly Dictionary<AuthFailureKind, DateTime> lastPresented = new();

    /// <summary>
    ///     Whether an alert for the kind should present now.
    ///     
    ///     <para>
    ///     Recording the time here, at the decision, is what stops five
    ///     concurrent failures from all presenting: the first through claims the
    ///     window and the rest are refused.
    ///     </para>
    /// </summary>
    public bool ShouldPresent(AuthFailureKind kind, DateTime now)
    {
        // None never presents and never claims a window.
        if (kind == AuthFailureKind.None)
        {
            return false;
        }

        // Lookup and record share one lock, so two concurrent callers cannot both find the window
        // expired.
        lock (lastPresented)
        {
            // A recorded time after now, as when the clock steps back, is not waited out; the
            // alert presents and restarts the window.
            if (lastPresented.TryGetValue(kind, out var last)
                && last <= now)
            {
                var elapsed = (now - last).TotalSeconds;

                // With the last alert at 100 s, a call at 159 s is refused and one at 160 s
                // presents.
                if (elapsed < WindowSeconds)
                {
                    return false;
                }
            }

            lastPresented[kind] = now;
            return true;
        }
    }
}

/// <summary>
///     Presents throttled alerts for authentication failures.
/// </summary>
public static class AuthFailureNotifier
{
    private static AuthFailureAlertThrottle throttle = new();

    /// <summary>
    ///     Clears the throttle.
    /// </summary>
    internal static void ResetThrottleForTesting()
    {
        throttle = new AuthFailureAlertThrottle();
    }

    /// <summary>
    ///     What the user is told for a kind.
    /// </summary>
    public static string MessageKeyFor(AuthFailureKind kind)
    {
        return kind switch
        {
            AuthFailureKind.Unauthenticated => daa.eqy.Cat(),
            AuthFailureKind.Forbidden => daa.eqy.CaU(),
            AuthFailureKind.EnvironmentUntrusted => daa.eqy.Cau(),
            AuthFailureKind.SessionRestoreDeclined => daa.eqy.CaV(),
            _ => string.Empty,
        };
    }

    /// <summary>
    ///     Alerts for an authentication failure, unless <paramref name="kind"/>
    ///     is None or that kind is still inside its throttle window.
    /// </summary>
    /// <param name="kind">The failure classification.</param>
    /// <param name="context">Where the failure was observed, for the log.</param>
    /// <param name="now">The current time; defaults to UTC now.</param>
    /// <returns>True when an alert was presented.</returns>
    public static bool Notify(
        AuthFailureKind kind,
        string context,
        DateTime? now = null)
    {
        var key = MessageKeyFor(kind);

        // Kinds without a message return here, before the throttle, so they claim no window.
        if (key.Length == 0)
        {
            return false;
        }

        // Refused alerts return before logging, so they leave no log line.
        var presented = throttle.ShouldPresent(kind, now ?? DateTime.UtcNow);

        if (!presented)
        {
            return false;
        }

        DebugLog.Log($"[AUTH-FAILURE] {kind} in {context}: {key}{daa.eqy.aOa()}");

        // Read once, so a concurrent change cannot null the presenter between the check and the
        // call.
        var show = AlertPresenter;

        if (show != null)
        {
            show(key);
        }
        else
        {
            // Not awaited: true means the alert was dispatched, not that it finished showing.
            _ = GlobalMessageService.ShowAsync(key);
        }

        return true;
    }

    /// <summary>
    ///     The presenter. When null, the alert is shown through
    ///     <see cref="GlobalMessageService.ShowAsync(string, TimeSpan?)"/>.
    /// </summary>
    internal static Action<string>? AlertPresenter;
}

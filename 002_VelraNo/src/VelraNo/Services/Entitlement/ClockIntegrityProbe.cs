/*
 * Tracks whether the wall clock can be trusted by feeding paired wall-clock and monotonic readings
 * into a ClockIntegrityMonitor backed by an IClockIntegrityStore. The clocks, store, label and log
 * sink are swapped under _gate, and each public call copies them before calling the monitor
 * outside the lock. Observe records one reading and logs its verdict with running stats. The
 * server-date path accepts only the Date header of an authenticated, successful response: a
 * trusted clock just gets an anchor, while a distrusted one may recover, which triggers OnAction,
 * by default recomputing EntitlementStore.Shared.
 */
using VelraNo.Utils;

namespace VelraNo.Services.Entitlement;

public sealed class ClockIntegrityProbe
{
    private readonly object _gate = new();
    private ClockIntegrityMonitor _monitor;
    private IClockIntegrityStore _store;
    private string _storeLabel;
    private Action<string> _log = message => DebugLog.Log(message);
    private Func<DateTimeOffset> _wallClock;
    private Func<TimeSpan> _monotonicClock;

    /// <summary>
    /// Built with the settings-backed store labelled "device"; static fields initialize in textual
    /// order, so _onAction is assigned after this instance exists, which works because the
    /// constructor never reads it.
    /// </summary>
    public static readonly ClockIntegrityProbe Shared = CreateDevice();

    private static Action _onAction = ResolveOnAction;

    internal static ClockIntegrityProbe CreateDevice()
    {
        return new ClockIntegrityProbe(new SettingsClockIntegrityStore(), "device");
    }

    public ClockIntegrityProbe(
        IClockIntegrityStore store = null,
        string storeLabel = "memory l2-across-restart=not-armed",
        Func<DateTimeOffset> wallClock = null,
        Func<TimeSpan> monotonicClock = null)
    {
        _wallClock = wallClock ?? (() => DateTimeOffset.UtcNow);
        // TickCount64 counts milliseconds since system start and does not follow wall-clock edits,
        // so it is the reference that exposes a moved wall clock.
        _monotonicClock = monotonicClock ?? (() => TimeSpan.FromMilliseconds(Environment.TickCount64));
        _storeLabel = storeLabel;
        _store = store ?? new MemoryClockIntegrityStore();
        // The monitor is seeded with one reading of each clock taken at construction.
        _monitor = new ClockIntegrityMonitor(_store, _wallClock(), _monotonicClock());
    }

    public void SetLogSink(Action<string> sink)
    {
        lock (_gate)
        {
            _log = sink;
        }
    }

    internal void InstallForTest(
        Func<DateTimeOffset> wallClock,
        Func<TimeSpan> monotonicClock)
    {
        InstallForTest(null, wallClock, monotonicClock, "install");
    }

    internal void ResetForTest()
    {
        InstallForTest(null, null, null, "install");
    }

    internal IClockIntegrityStore GetStoreSnapshotForTest()
    {
        lock (_gate)
        {
            return _store;
        }
    }

    /// <summary>
    /// Replaces the whole configuration at once; because a new monitor is built, State, Stats and
    /// IsClockTrusted afterwards reflect only that monitor, and null arguments fall back to the
    /// memory store and system clocks.
    /// </summary>
    internal void InstallForTest(
        IClockIntegrityStore store = null,
        Func<DateTimeOffset> wallClock = null,
        Func<TimeSpan> monotonicClock = null,
        string storeLabel = "memory l2-across-restart=not-armed")
    {
        lock (_gate)
        {
            _store = store ?? new MemoryClockIntegrityStore();
            _wallClock = wallClock ?? (() => DateTimeOffset.UtcNow);
            _monotonicClock = monotonicClock ?? (() => TimeSpan.FromMilliseconds(Environment.TickCount64));
            _storeLabel = storeLabel;
            _monitor = new ClockIntegrityMonitor(_store, _wallClock(), _monotonicClock());
        }
    }

    internal static Action OnAction
    {
        get => _onAction;
        set => _onAction = value;
    }

    private static void ResolveOnAction()
    {
        EntitlementStore.Shared.Recompute();
    }

    public bool IsClockTrusted => !_monitor.State.RollbackDetected;

    public ClockObservation Observe(string reason)
    {
        Func<DateTimeOffset> wallClock;
        Func<TimeSpan> monotonicClock;
        Action<string> log;
        // Copy the delegates under the lock so one call uses a consistent set even if
        // InstallForTest runs meanwhile; the clocks themselves are read outside it.
        lock (_gate)
        {
            wallClock = _wallClock;
            monotonicClock = _monotonicClock;
            log = _log;
        }

        var observation = _monitor.Observe(wallClock(), monotonicClock());
        var stats = _monitor.Stats;
        log?.Invoke(string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"[ClockIntegrity] observe reason={reason} verdict={observation.Verdict} skewSeconds={observation.SkewSeconds} belowWatermarkSeconds={observation.BelowWatermarkSeconds} | "
            + $"observations={stats.Observations} normal={stats.Normal} forwardJump={stats.ForwardJump} rollbackInProcess={stats.RollbackInProcess} rollbackAcrossRestart={stats.RollbackAcrossRestart} wouldHaveDowngraded={stats.WouldHaveDowngraded} clockTrusted={IsClockTrusted} | "
            + $"persistWrites={stats.PersistWrites} persistFailures={stats.PersistFailures} store={_storeLabel}"));
        return observation;
    }

    public ClockObservationStats Stats => _monitor.Stats;

    public ClockIntegrityState State => _monitor.State;

    /// <summary>
    /// Yields a date only for authenticated 2xx responses, and even then null when the response
    /// carries no Date header.
    /// </summary>
    public static DateTimeOffset? TrustedServerDate(HttpResponseMessage? response, bool authenticated)
    {
        if (!authenticated) return null;
        if (response is null) return null;
        if (!response.IsSuccessStatusCode) return null;
        return response.Headers.Date;
    }

    public bool RecordServerDate(HttpResponseMessage? response, bool authenticated, string source)
    {
        var serverDate = TrustedServerDate(response, authenticated);
        if (!serverDate.HasValue) return false;
        return RecordTrustedServerTime(serverDate.Value, source);
    }

    public bool RecordTrustedServerTime(DateTimeOffset serverDate, string source)
    {
        Func<DateTimeOffset> wallClock;
        Func<TimeSpan> monotonicClock;
        Action<string> log;
        lock (_gate)
        {
            wallClock = _wallClock;
            monotonicClock = _monotonicClock;
            log = _log;
        }

        // A trusted clock only gets a server anchor, and false is returned because nothing was
        // recovered.
        if (IsClockTrusted)
        {
            _monitor.RecordServerTimeAnchor(serverDate);
            return false;
        }
        bool recovered;
        // A throwing recovery, such as a failed write, is logged by exception type name only and
        // reported as not recovered.
        try
        {
            recovered = _monitor.RecordTrustedRecovery(serverDate, wallClock(), monotonicClock());
        }
        catch (Exception exception)
        {
            log?.Invoke(string.Create(System.Globalization.CultureInfo.InvariantCulture,
                $"[ClockIntegrity] serverDate reject source={source} reason=recovery-write-failed serverDate={serverDate:O} exception={exception.GetType().Name}"));
            return false;
        }
        // False from the monitor is logged as the wall clock being ahead of the server date.
        if (!recovered)
        {
            log?.Invoke(string.Create(System.Globalization.CultureInfo.InvariantCulture,
                $"[ClockIntegrity] serverDate reject source={source} reason=wall-ahead serverDate={serverDate:O}"));
            return false;
        }
        log?.Invoke(string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"[ClockIntegrity] serverDate accept source={source} serverDate={serverDate:O} clockTrusted=true recovered=true"));
        // Runs only after an accepted recovery, so entitlement state is recomputed once the clock
        // is trusted again.
        OnAction();
        return true;
    }
}

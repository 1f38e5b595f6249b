using System;

namespace VelraNo.Services.Entitlement;

/// <summary>
/// Detects a client clock that was turned back, for <see cref="ClockIntegrityProbe"/>.
/// <list type="bullet">
///   <item><description>In process: the wall clock is compared with the start wall time plus the
///   monotonic time elapsed since; falling behind by more than <see cref="Tolerance"/> is
///   <see cref="ClockVerdict.RollbackInProcess"/>. Running ahead (e.g. after sleep) is
///   <see cref="ClockVerdict.ForwardJump"/> and harmless.</description></item>
///   <item><description>Across restarts: the highest wall time ever observed is persisted in the store
///   (the watermark); a wall clock below it by more than <see cref="Tolerance"/> is
///   <see cref="ClockVerdict.RollbackAcrossRestart"/>.</description></item>
/// </list>
/// A rollback sets <see cref="ClockIntegrityState.RollbackDetected"/>, which is persisted and stays set
/// until a trusted server time confirms the wall clock again (<see cref="RecordTrustedRecovery"/>).
/// </summary>
public sealed class ClockIntegrityMonitor
{
    /// <summary>Backward movement tolerated as ordinary clock correction (NTP, manual adjustment).</summary>
    public static readonly TimeSpan Tolerance = TimeSpan.FromMinutes(5);

    /// <summary>The watermark is persisted again only once it has advanced by this much.</summary>
    private static readonly TimeSpan WatermarkPersistStep = TimeSpan.FromMinutes(1);

    private readonly object _gate = new();
    private readonly IClockIntegrityStore _store;
    private ClockIntegrityState _state;
    private ClockIntegrityState _persisted;
    private ClockObservationStats _stats;
    private DateTimeOffset _baseWall;
    private TimeSpan _baseMonotonic;

    public ClockIntegrityMonitor(IClockIntegrityStore store, DateTimeOffset wallNow, TimeSpan monotonicNow)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        try
        {
            _state = _store.Load();
        }
        catch (Exception)
        {
            // an unreadable store starts without a watermark; a recorded rollback cannot be read either
            _state = default;
        }
        _persisted = _state;
        _baseWall = wallNow;
        _baseMonotonic = monotonicNow;
    }

    public ClockIntegrityState State
    {
        get
        {
            lock (_gate)
            {
                return _state;
            }
        }
    }

    public ClockObservationStats Stats
    {
        get
        {
            lock (_gate)
            {
                return _stats;
            }
        }
    }

    /// <summary>
    /// Classifies the wall clock <paramref name="wall"/> read together with the monotonic clock <paramref name="monotonic"/>.
    /// </summary>
    public ClockObservation Observe(DateTimeOffset wall, TimeSpan monotonic)
    {
        lock (_gate)
        {
            DateTimeOffset expectedWall = _baseWall + (monotonic - _baseMonotonic);
            long skewSeconds = (long)Math.Round((wall - expectedWall).TotalSeconds);
            long belowWatermarkSeconds = _state.MaxObservedWall is { } max && wall < max
                ? (long)Math.Round((max - wall).TotalSeconds)
                : 0;

            ClockVerdict verdict;
            if (skewSeconds < -(long)Tolerance.TotalSeconds)
            {
                verdict = ClockVerdict.RollbackInProcess;
            }
            else if (belowWatermarkSeconds > (long)Tolerance.TotalSeconds)
            {
                verdict = ClockVerdict.RollbackAcrossRestart;
            }
            else if (skewSeconds > (long)Tolerance.TotalSeconds)
            {
                verdict = ClockVerdict.ForwardJump;
            }
            else
            {
                verdict = ClockVerdict.Normal;
            }

            _stats.Observations++;
            _stats.LastSkewSeconds = skewSeconds;
            _stats.LastVerdict = verdict;
            switch (verdict)
            {
                case ClockVerdict.Normal:
                    _stats.Normal++;
                    break;
                case ClockVerdict.ForwardJump:
                    _stats.ForwardJump++;
                    break;
                case ClockVerdict.RollbackInProcess:
                    _stats.RollbackInProcess++;
                    break;
                case ClockVerdict.RollbackAcrossRestart:
                    _stats.RollbackAcrossRestart++;
                    break;
            }

            if (verdict is ClockVerdict.RollbackInProcess or ClockVerdict.RollbackAcrossRestart)
            {
                _state = _state with { RollbackDetected = true };
            }
            else if (_state.MaxObservedWall is not { } watermark || wall > watermark)
            {
                _state = _state with { MaxObservedWall = wall };
            }

            bool mustPersist = _state.RollbackDetected != _persisted.RollbackDetected
                               || _persisted.MaxObservedWall is not { } persistedMax
                               || (_state.MaxObservedWall is { } currentMax && currentMax - persistedMax >= WatermarkPersistStep);
            if (mustPersist)
            {
                TryPersist();
            }

            return new ClockObservation(verdict, skewSeconds, belowWatermarkSeconds);
        }
    }

    /// <summary>
    /// Remembers a trusted server time while the clock is trusted.
    /// </summary>
    public void RecordServerTimeAnchor(DateTimeOffset serverTime)
    {
        lock (_gate)
        {
            _state = _state with { ServerTimeAnchor = serverTime };
            TryPersist();
        }
    }

    /// <summary>
    /// Clears a detected rollback when the trusted <paramref name="serverTime"/> confirms the wall clock
    /// (within <see cref="Tolerance"/>): the watermark and the in-process baseline restart from the wall clock.
    /// Returns false, leaving the clock untrusted, when the wall clock disagrees with the server.
    /// Throws <see cref="ClockIntegrityStoreException"/> (state unchanged) when the recovery cannot be stored.
    /// </summary>
    public bool RecordTrustedRecovery(DateTimeOffset serverTime, DateTimeOffset wall, TimeSpan monotonic)
    {
        lock (_gate)
        {
            if ((wall - serverTime).Duration() > Tolerance)
            {
                _stats.TrustedRecoveryFailures++;
                return false;
            }

            var recovered = new ClockIntegrityState(wall, serverTime, false);
            try
            {
                _store.Save(recovered);
                _stats.PersistWrites++;
            }
            catch (Exception ex)
            {
                _stats.PersistFailures++;
                _stats.TrustedRecoveryFailures++;
                throw ex as ClockIntegrityStoreException ?? new ClockIntegrityStoreException(ex.GetType().Name);
            }

            _state = recovered;
            _persisted = recovered;
            _baseWall = wall;
            _baseMonotonic = monotonic;
            _stats.TrustedRecoveries++;
            return true;
        }
    }

    private void TryPersist()
    {
        try
        {
            _store.Save(_state);
            _persisted = _state;
            _stats.PersistWrites++;
        }
        catch (Exception)
        {
            // the in-memory state stays in force; the write is retried on the next change
            _stats.PersistFailures++;
        }
    }
}

using System;
using System.Text.Json;
using Microsoft.Win32;
using VelraNo.Helpers;

namespace VelraNo.Services.Entitlement;

/// <summary>
/// A single client clock observation.
/// </summary>
public readonly record struct ClockObservation(
    ClockVerdict Verdict, long SkewSeconds, long BelowWatermarkSeconds)
{
    /// <summary>
    /// Only the two rollback verdicts count; Normal and ForwardJump never report a rollback.
    /// </summary>
    public bool IsRollback => Verdict == ClockVerdict.RollbackInProcess
                              || Verdict == ClockVerdict.RollbackAcrossRestart;
}

/// <summary>
/// Persisted clock integrity state.
/// </summary>
public readonly record struct ClockIntegrityState(
    DateTimeOffset? MaxObservedWall, DateTimeOffset? ServerTimeAnchor,
    bool RollbackDetected);

/// <summary>
/// In-memory implementation of the clock integrity store. Save can be made to fail
/// with ClockIntegrityStoreException; the constructor takes an initial persisted value.
/// State lives for the lifetime of the process.
/// </summary>
public sealed class MemoryClockIntegrityStore : IClockIntegrityStore
{
    private ClockIntegrityState persisted;
    private bool failSaves;
    private readonly object gate = new();

    /// <summary>
    /// The default seed has no observed wall time, no server anchor and no rollback flagged.
    /// </summary>
    public MemoryClockIntegrityStore(ClockIntegrityState seed = default)
    {
        this.persisted = seed;
    }

    public ClockIntegrityState Load()
    {
        // Load, Save and Persisted share one lock, so a reader never sees a multi-field state
        // half-written by a concurrent Save.
        lock (gate)
        {
            return persisted;
        }
    }

    public void Save(ClockIntegrityState state)
    {
        lock (gate)
        {
            if (failSaves)
            {
                // Throwing before the assignment leaves the previously persisted state unchanged
                // when a save fails.
                throw new ClockIntegrityStoreException(daa.eqy.cDE());
            }
            this.persisted = state;
        }
    }

    /// <summary>
    /// Test hook: toggle whether Save fails.
    /// </summary>
    public void SetFailSaves(bool fail)
    {
        lock (gate)
        {
            // The flag is set under the same lock Save reads it with, so the change applies to the
            // next Save call.
            failSaves = fail;
        }
    }

    /// <summary>
    /// Test hook: the currently persisted value.
    /// </summary>
    public ClockIntegrityState Persisted
    {
        get
        {
            lock (gate)
            {
                return persisted;
            }
        }
    }
}

/// <summary>
/// Store read/write failure.
/// </summary>
public sealed class ClockIntegrityStoreException : Exception
{
    public ClockIntegrityStoreException(string message) : base(message) { }
}

/// <summary>
/// Counters of client clock observations by verdict, recoveries and store writes.
/// </summary>
public record struct ClockObservationStats
{
    /// <summary>
    /// Count of observations.
    /// </summary>
    public long Observations;

    /// <summary>
    /// Count of ClockVerdict.Normal.
    /// </summary>
    public long Normal;

    /// <summary>
    /// Count of ClockVerdict.ForwardJump.
    /// </summary>
    public long ForwardJump;

    /// <summary>
    /// Count of ClockVerdict.WithinSafeBackward.
    /// </summary>
    public long RollbackInProcess;

    /// <summary>
    /// Count of ClockVerdict.OutOfRangeBackward.
    /// </summary>
    public long RollbackAcrossRestart;

    /// <summary>
    /// Count of trusted window recoveries.
    /// </summary>
    public long TrustedRecoveries;

    /// <summary>
    /// Count of trusted window recovery failures.
    /// </summary>
    public long TrustedRecoveryFailures;

    /// <summary>
    /// Cumulative store writes.
    /// </summary>
    public long PersistWrites;

    /// <summary>
    /// Cumulative store write failures.
    /// </summary>
    public long PersistFailures;

    /// <summary>
    /// Skew of the most recent observation, in seconds.
    /// </summary>
    public long LastSkewSeconds;

    /// <summary>
    /// Verdict of the most recent observation.
    /// </summary>
    public ClockVerdict LastVerdict;

    /// <summary>
    /// Sum of RollbackInProcess and RollbackAcrossRestart.
    /// </summary>
    public readonly long WouldHaveDowngraded => RollbackInProcess + RollbackAcrossRestart;
}

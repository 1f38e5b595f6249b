using System;

namespace VelraNo.Utils
{
    /// <summary>
    /// Three-state degraded flag.
    ///
    /// An attempt writes a pending marker before the settings are touched and
    /// resolves it once the saved settings are confirmed. The marker is
    /// cleared when possible and otherwise stamped with the resolving nonce.
    /// </summary>
    public sealed class PersistentDegradedFlag
    {
        private readonly IDegradedMarkerStore _store;
        private readonly string _reason;
        /// <summary>
        /// All reads and writes of this flag go through _sync.
        /// </summary>
        private bool _arrivedDegraded;
        private readonly object _sync = new object();

        public PersistentDegradedFlag(IDegradedMarkerStore store, string reason)
        {
            _store = store;
            _reason = reason;
        }

        public bool IsDegradedInMemory
        {
            get
            {
                lock (_sync)
                {
                    return _arrivedDegraded;
                }
            }
        }

        /// <summary>
        /// Exposes the underlying store's probe so later work acts on the
        /// marker's actual state.
        /// </summary>
        public DegradedMarkerProbe Probe(out string? payload)
        {
            return _store.Probe(out payload);
        }

        /// <summary>
        /// True when a read-only caller must assume the marker is still in effect.
        ///
        /// <para>
        /// One read answers the whole question, so callers do not pair their own
        /// probe with their own check.
        /// </para>
        ///
        /// <para>
        /// Unknown is treated as degraded. A probe that cannot answer leaves the
        /// restriction in place, the same stance the marker format takes on
        /// anything it does not recognise.
        /// </para>
        /// </summary>
        public bool IsDegraded(Func<DegradedMarkerPayload?, bool> isResolved)
        {
            lock (_sync)
            {
                // A degraded state held in memory answers without touching the store.
                if (_arrivedDegraded)
                {
                    return true;
                }
            }

            // The probe runs outside the lock, so file IO never holds _sync.
            var probe = Probe(out var payload);
            switch (probe)
            {
                case DegradedMarkerProbe.Absent:
                    return false;
                case DegradedMarkerProbe.Unknown:
                    return true;
                case DegradedMarkerProbe.Obstructed:
                    Utils.DebugLog.Log($"{_reason}: degraded marker path does not hold a readable file; node paths stay disabled for this session.", "IsDegraded");
                    return false;
            }
            // Only Present reaches here. A payload that failed to read is null, parses to null,
            // and is counted as degraded.
            var payloadModel = DegradedMarkerPayload.TryParse(payload);
            if (payloadModel is null)
            {
                Utils.DebugLog.Log($"{_reason}: degraded marker is unreadable; keeping node paths disabled for this session.", "IsDegraded");
                return true;
            }
            // The caller decides what counts as resolved, for example the Resolved field or a
            // nonce match.
            return !isResolved(payloadModel);
        }

        /// <summary>
        /// Writes and persists the pending marker for this attempt.
        /// Returns true when the marker reached the disk.
        /// </summary>
        public bool BeginAttempt()
        {
            // This overwrites any earlier marker, including a resolved one. A false result means
            // the settings must not be touched.
            var written = _store.TryWrite(DegradedMarkerPayload.Pending(_reason));
            if (!written)
            {
                Utils.DebugLog.Log($"{_reason}: cannot persist the degraded marker before touching settings; the action is not started.", "BeginAttempt");
            }
            return written;
        }

        /// <summary>
        /// Promotes the in-memory degraded state.
        /// </summary>
        public void MarkDegraded()
        {
            // Memory only. Nothing is written to the store.
            lock (_sync)
            {
                _arrivedDegraded = true;
            }
        }

        /// <summary>
        /// Resolves the cross-boot marker after the settings payload this
        /// attempt intended has been confirmed, and reports what actually
        /// happened.
        ///
        /// <para>
        /// The marker is cleared when possible; otherwise the nonce is written
        /// into a resolved payload. If neither works, an obstructed marker path
        /// is reported as such and any other failure leaves the flag degraded.
        /// </para>
        /// </summary>
        public DegradedMarkerResolution FinishAttempt(string resolvedByNonce)
        {
            // Order matters: clear first, stamp only if the clear failed, and probe only after
            // both failed.
            if (_store.TryClear())
            {
                lock (_sync)
                {
                    _arrivedDegraded = false;
                }
                return DegradedMarkerResolution.Cleared;
            }
            // A stamped payload has Resolved set to true. The isResolved callback given to
            // IsDegraded must accept it, or the marker still reads as degraded.
            if (_store.TryWrite(DegradedMarkerPayload.Resolve(_reason, resolvedByNonce)))
            {
                lock (_sync)
                {
                    _arrivedDegraded = false;
                }
                Utils.DebugLog.Log($"{_reason}: degraded marker resolved by stamping; the nonce stands against the unguarded startup crash marker.", "FinishAttempt");
                return DegradedMarkerResolution.ResolvedInPlace;
            }
            // The payload is discarded. Only the kind of failure matters here.
            var payloadProbe = Probe(out _);
            // A blocker that is still there after the failed clear and the failed
            // stamp is a property of the data root.
            if (payloadProbe == DegradedMarkerProbe.Obstructed)
            {
                lock (_sync)
                {
                    // An obstructed path does not keep this session degraded.
                    _arrivedDegraded = false;
                }
                Utils.DebugLog.Log($"{_reason}: the degraded marker path is still held by a non-file entry after settings were confirmed; next startup will reattempt cleanup.", "FinishAttempt");
                return DegradedMarkerResolution.PathObstructed;
            }
            lock (_sync)
            {
                // Any other outcome, including Unknown or a file that is still present, keeps the
                // flag degraded in memory.
                _arrivedDegraded = true;
            }
            Utils.DebugLog.Log($"{_reason}: marker could not be cleared or resolved after settings were confirmed; modification stays disabled until the next startup retries cleanup.", "FinishAttempt");
            return DegradedMarkerResolution.Unresolved;
        }
    }
}

using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.Utils;

namespace VelraNo.Services.Entitlement
{
    /// <summary>
    /// The on-machine cache of the verified entitlement license. <see cref="Shared"/> is the canonical owner: other
    /// components read from it and call <see cref="Update"/> / <see cref="ClearCache"/> on sign-in, sign-out, a
    /// membership change, or startup priming.
    /// </summary>
    /// <remarks>
    /// The last verified, signed license is persisted (<see cref="LicenseCache"/>), not just kept in memory, so
    /// entitlement survives a restart or a transient network failure at startup. <see cref="ReloadFromCache"/> is the
    /// load-time companion: it reads the cache at construction and restores the in-memory state.
    /// </remarks>
    public sealed partial class EntitlementStore
    {
        /// <summary>
        /// Built at type initialisation. The constructor reads the database cache synchronously.
        /// </summary>
        public static readonly EntitlementStore Shared = new EntitlementStore(new DatabaseLicenseCache());

        /// <summary>How long a computed VIP verdict is reused by <see cref="IsVipEntitled()"/>.</summary>
        private static readonly TimeSpan VipVerdictCacheDuration = TimeSpan.FromSeconds(60);

        private const string RevocationPendingReason = "revocation-pending";

        /// <summary>The persistence boundary.</summary>
        private readonly LicenseCache m_Cache;

        private readonly PersistentDegradedFlag m_DegradedFlag;

        /// <remarks>
        /// Every access is wrapped in <c>lock</c> because <see cref="Update"/>, <see cref="ClearCache"/>
        /// and the load-time start run on arbitrary threads.
        /// </remarks>
        private readonly object m_Lock = new();

        /// <summary>The cached, signed V2 license. <see langword="null"/> means unentitled (free).</summary>
        private EntitlementLicense? m_License;

        /// <summary>
        /// The account identity this licence is verified for. <see cref="IsVipEntitled()"/> grants only while
        /// the session is still that account.
        /// </summary>
        private string? m_Owner;

        /// <summary>The last computed VIP verdict and when it was computed.</summary>
        private (bool Entitled, DateTimeOffset At) m_Observation;

        /// <summary>
        /// Set when the cache could not be read or a persist failed. Cleared only by a successful
        /// save or clear, or by a reload whose marker needs no restore.
        /// </summary>
        private bool m_Degraded;

        /// <summary>
        /// Separate from m_Degraded. It is set only through RaiseStorageUnwritable and reset only
        /// by a write whose marker resolved.
        /// </summary>
        private bool m_StorageUnwritable;

        internal EntitlementStore(
            LicenseCache cache,
            IDegradedMarkerStore observationMarker = null)
        {
            m_Cache = cache;
            // Without an injected store, the marker is file-backed at
            // Optimizations.EntitlementPersistDegradedMarkerPath.
            m_DegradedFlag = new PersistentDegradedFlag(observationMarker ?? new FileDegradedMarkerStore(() => Optimizations.EntitlementPersistDegradedMarkerPath), nameof(EntitlementStore));
            // Runs last, after the cache and the flag it depends on are assigned.
            ReloadFromCache();
        }

        /// <summary>
        /// A snapshot-probe of the observation marker the store's degraded flag writes.
        /// </summary>
        internal DegradedMarkerProbe EntitlementStorageObservationProbe() =>
            m_DegradedFlag.Probe(out _);

        /// <summary>
        /// Whether the on-machine license cache could not be written. Withdrawn by the next successful write.
        /// </summary>
        public bool IsStorageUnwritable
        {
            get { lock (m_Lock) return m_StorageUnwritable; }
        }

        /// <summary>Load the persisted license cache and restore the in-memory state from it.</summary>
        public void ReloadFromCache()
        {
            var loaded = m_Cache.LoadOwned();
            // The cache read and the marker probe happen outside the lock. Only the state swap
            // below is locked.
            var markDegraded = ShouldRestoreDegraded(m_DegradedFlag.Probe(out var markerPayload), markerPayload, loaded);

            lock (m_Lock)
            {
                // Any reused verdict describes the previous state, so it is dropped before the
                // state changes.
                m_Observation = default;
                switch (loaded.Status)
                {
                    case LicenseCacheLoadStatus.Loaded:
                        m_License = loaded.License;
                        m_Owner = loaded.Owner;
                        m_Degraded = false;
                        break;
                    // An ownerless cache is not trusted at startup. Only TryAdoptLegacyLicense may
                    // take it, once an account is authenticated.
                    case LicenseCacheLoadStatus.LegacyWithoutOwner:
                        m_License = null;
                        m_Owner = null;
                        m_Degraded = false;
                        DebugLog.Log(Strings.F_entitlement_legacy_cache_not_replayed, nameof(EntitlementStore), Strings.DebugLog_Root);
                        break;
                    // An unreadable cache starts the store free but degraded, never as if the
                    // cache were empty.
                    case LicenseCacheLoadStatus.Failed:
                        m_License = null;
                        m_Owner = null;
                        m_Degraded = true;
                        DebugLog.Log(Strings.F_entitlement_license_cache_unreadable, nameof(EntitlementStore), Strings.DebugLog_Root);
                        break;
                    // Empty: the free baseline.
                    default:
                        m_License = null;
                        m_Owner = null;
                        m_Degraded = false;
                        break;
                }

                // A marker the cache content does not resolve forces degraded, even over a Loaded
                // license, which is still kept in memory.
                if (markDegraded)
                {
                    m_Degraded = true;
                }
            }

            // Republishing the marker runs after the lock is released.
            if (markDegraded)
            {
                m_DegradedFlag.MarkDegraded();
            }
        }

        /// <summary>
        /// Whether the published degraded marker means the store must start degraded, given what the cache held.
        /// </summary>
        private static bool ShouldRestoreDegraded(DegradedMarkerProbe probe, string markerPayload, LicenseCacheLoadResult loaded)
        {
            // Doubtful marker states lean toward degraded: unknown, unparseable and unresolved
            // markers all restore it. An obstructed marker path is only logged.
            switch (probe)
            {
                case DegradedMarkerProbe.Absent:
                    return false;
                case DegradedMarkerProbe.Unknown:
                    DebugLog.Log(Strings.F_entitlement_degraded_marker_unknown, nameof(EntitlementStore), Strings.DebugLog_Root);
                    return true;
                case DegradedMarkerProbe.Obstructed:
                    DebugLog.Log(Strings.F_entitlement_degraded_marker_obstructed, nameof(EntitlementStore), Strings.DebugLog_Root);
                    return false;
                default:
                    // A present marker clears degraded only if its payload parses, is resolved,
                    // and matches what the cache now holds.
                    var payload = DegradedMarkerPayload.TryParse(markerPayload);
                    if (payload == null)
                    {
                        DebugLog.Log(Strings.F_entitlement_degraded_marker_unparseable, nameof(EntitlementStore), Strings.DebugLog_Root);
                        return true;
                    }

                    if (!payload.Resolved)
                    {
                        DebugLog.Log(Strings.F_entitlement_degraded_marker_unresolved, nameof(EntitlementStore), Strings.DebugLog_Root);
                        return true;
                    }

                    if (IsMarkerResolvedBy(payload, loaded))
                    {
                        return false;
                    }

                    DebugLog.Log(
                        $"{Strings.F_entitlement_degraded_marker_mismatch_prefix}{loaded.Status}{Strings.F_entitlement_degraded_marker_mismatch_suffix}",
                        nameof(EntitlementStore),
                        Strings.DebugLog_Root);
                    return true;
            }
        }

        /// <summary>
        /// Whether the cache content is the one the resolved marker names: the licence with the resolving nonce,
        /// or an empty cache when the marker was resolved by a clear.
        /// </summary>
        private static bool IsMarkerResolvedBy(DegradedMarkerPayload payload, LicenseCacheLoadResult loaded)
        {
            var nonce = payload.ResolvedByNonce;
            // An empty nonce means the marker was resolved by a clear, so only an Empty cache
            // matches.
            if (string.IsNullOrEmpty(nonce))
            {
                return loaded.Status == LicenseCacheLoadStatus.Empty;
            }

            // Otherwise the loaded license must carry the resolving nonce, compared ordinally. For
            // example, a marker resolved by "n1" with a cache holding "n2", or nothing, keeps the
            // store degraded.
            return loaded.Status == LicenseCacheLoadStatus.Loaded
                   && loaded.License is not null
                   && string.Equals(loaded.License.Nonce, nonce, StringComparison.Ordinal);
        }

        /// <summary>
        /// Try to persist the current license (or lack of one) to the persistence layer.
        /// </summary>
        private bool TrySaveToCache(Func<bool> persist, string nonce = null, Func<bool> siblingEvict = null)
        {
            // BeginAttempt reports whether this is the first attempt. Both the sibling eviction
            // and the unwritable verdict depend on it.
            var firstAttempt = m_DegradedFlag.BeginAttempt();
            if (!persist())
            {
                // The failure is recorded in the marker, so the next start restores degraded
                // unless a later write resolves it.
                m_DegradedFlag.MarkDegraded();
                var siblingWritable = false;
                // Eviction is tried only on a retry, and only when the caller supplied one (a free
                // license in Update).
                if (!firstAttempt && siblingEvict is not null)
                {
                    siblingWritable = siblingEvict();
                    if (siblingWritable)
                    {
                        DebugLog.Log(Strings.F_daa_lio_roomier_persist_slot_freed, nameof(EntitlementStore), Strings.DebugLog_Root);
                    }
                    else
                    {
                        DebugLog.Log(Strings.F_daa_lio_roomier_persist_slot_locked, nameof(EntitlementStore), Strings.DebugLog_Root);
                    }
                }

                if (DegradedStorageVerdict.IsStorageUnwritable(firstAttempt, siblingWritable))
                {
                    RaiseStorageUnwritable(Strings.F_daa_lio_storage_unwritable);
                }
                return false;
            }

            // The clears pass no nonce, which IsMarkerResolvedBy reads as a marker resolved by a
            // clear.
            var resolution = m_DegradedFlag.FinishAttempt(nonce);
            // The data was written, so this still returns true. The marker could not be updated,
            // though, so storage is reported unwritable.
            if (resolution == DegradedMarkerResolution.PathObstructed)
            {
                RaiseStorageUnwritable(Strings.F_daa_lio_storage_budget_exhausted);
                return true;
            }
            // Only a write whose marker resolved withdraws the unwritable flag.
            if (resolution != DegradedMarkerResolution.Unresolved)
            {
                lock (m_Lock)
                {
                    m_StorageUnwritable = false;
                }
                return true;
            }

            // The write succeeded but the marker stays unresolved, so the save is reported as
            // failed.
            RaiseStorageUnwritable(Strings.F_daa_lio_license_cache_disabled);
            return false;
        }

        private void RaiseStorageUnwritable(string why)
        {
            // The flag is set under the lock. Logging, messaging and the notice run outside it.
            lock (m_Lock)
            {
                m_StorageUnwritable = true;
            }
            DebugLog.Log(why, nameof(EntitlementStore), Strings.DebugLog_Root);
            _ = WeakReferenceMessenger.Default.Send(new EntitlementStorageUnwritableMessage());
            GlobalMessageService.ShowAsync(Strings.F_entitlement_storage_unwritable_notice);
        }

        /// <summary>
        /// Whether the entitlement storage is currently considered degraded.
        /// </summary>
        public bool IsDegraded
        {
            get { lock (m_Lock) return m_Degraded; }
        }

        /// <summary>
        /// The account identity the current licence is verified for, or <see langword="null"/> when there is none.
        /// </summary>
        public string? CurrentOwner
        {
            get { lock (m_Lock) return m_Owner; }
        }

        /// <summary>
        /// The cached, signed entitlement license of <i>exactly</i> <paramref name="owner"/>, or <see langword="null"/>
        /// when there is none or it belongs to a different account.
        /// </summary>
        /// <returns>The cached license, or <see langword="null"/> when none exists or its owner is not <paramref name="owner"/>.</returns>
        public EntitlementLicense? CurrentLicense(string owner)
        {
            // A null or empty owner never matches, even when m_Owner is null too.
            if (string.IsNullOrEmpty(owner))
            {
                return null;
            }

            lock (m_Lock)
            {
                return m_License is not null && string.Equals(m_Owner, owner, StringComparison.Ordinal)
                    ? m_License
                    : null;
            }
        }

        /// <summary>
        /// Record the freshly VERIFIED license of the lease's owner, both on disk and in memory. The caller must verify
        /// it first and pass it together with the credential the verified response is for.
        /// </summary>
        /// <remarks>
        /// A free license also clears the cache when a retried write fails, so a downgrade is not lost to a stale
        /// paid entry.
        /// </remarks>
        public bool Update(EntitlementLicense license, AuthCredential lease)
        {
            var owner = lease.Owner;
            var isFreeLicense = !EntitlementService.IsPaidEntitlement(license);

            // Disk first, memory second. The persist runs only while the lease is current, and
            // in-memory state changes only after it succeeds.
            if (!AuthSession.PersistIfCurrent(
                lease,
                () => TrySaveToCache(
                    () => m_Cache.SaveOwned(owner, license),
                    license.Nonce,
                    isFreeLicense
                        ? () => m_Cache.TryClear()
                        : null)))
            {
                // A failure for a superseded lease leaves the newer session's flags alone. The
                // previous in-memory licence stays either way.
                var isCurrent = AuthSession.IsCurrent(lease);
                lock (m_Lock)
                {
                    if (isCurrent)
                    {
                        m_Degraded = true;
                        m_Observation = default;
                    }
                }
                DebugLog.Log(Strings.F_daa_lio_ruv_entitlement_license_persist_degraded_mark, nameof(EntitlementStore), Strings.DebugLog_Root);
                // Listeners are notified even on failure, because the degraded flag and the reused
                // verdict may have changed.
                NotifyVipEntitlementChanged();
                return false;
            }

            // The session can move on between persist and commit. In that case disk holds this
            // licence but memory does not, and false is returned.
            var updated = AuthSession.CommitIfCurrent(lease, () =>
            {
                lock (m_Lock)
                {
                    m_License = license;
                    m_Owner = owner;
                    m_Observation = default;
                    m_Degraded = false;
                }
            });

            NotifyVipEntitlementChanged();
            if (!updated)
            {
                DebugLog.Log(Strings.F_daa_lio_ruv_entitlement_license_persist_outcome, nameof(EntitlementStore), Strings.DebugLog_Root);
            }
            return updated;
        }

        /// <summary>
        /// Adopt a cached license that was stored without an owner, for the authenticated account of
        /// <paramref name="lease"/>, when it verifies as a VIP license for this machine.
        /// </summary>
        /// <returns><see langword="true"/> when the license was adopted and stored for the owner.</returns>
        public bool TryAdoptLegacyLicense(AuthCredential lease, DateTimeOffset now)
        {
            if (!lease.IsAuthenticated)
            {
                return false;
            }

            lock (m_Lock)
            {
                // Adoption writes through Update, so it is skipped while storage is already known
                // to be failing.
                if (m_Degraded || m_StorageUnwritable)
                {
                    return false;
                }
            }

            // Reads the cache again, because startup never copies an ownerless licence into
            // memory.
            var loaded = m_Cache.LoadOwned();
            if (loaded.Status != LicenseCacheLoadStatus.LegacyWithoutOwner)
            {
                return false;
            }

            var license = loaded.License;
            // Legacy results from content that is not JSON carry no license.
            if (license is null)
            {
                return false;
            }

            // Verified against the production key and this machine's fingerprint before it is
            // bound to the account.
            if (!EntitlementService.IsEntitledVip(license, MachineFingerprint.Current, now, LicenseVerifier.ProductionPublicKeyHex))
            {
                DebugLog.Log(Strings.F_daa_lio_enw_entitlement_legacy_replay_declined, nameof(EntitlementStore), Strings.DebugLog_Root);
                return false;
            }

            var installed = Update(license, lease);
            DebugLog.Log(
                installed ? Strings.F_daa_lio_enw_entitlement_legacy_adopted : Strings.F_daa_lio_enw_entitlement_legacy_rest,
                nameof(EntitlementStore),
                Strings.DebugLog_Root);
            return installed;
        }

        /// <summary>Remove the cached license, e.g. on sign-out.</summary>
        public void ClearCache()
        {
            // Memory is cleared unconditionally and before the persist, so entitlement is
            // withdrawn even if the disk clear fails.
            lock (m_Lock)
            {
                m_License = null;
                m_Owner = null;
                m_Observation = default;
            }

            var persisted = false;
            // If the delegate does not run or the clear fails, persisted stays false and the store
            // is marked degraded.
            AuthSession.PurgeUnderPersistLock(() => persisted = TrySaveToCache(() => m_Cache.TryClear()));
            if (!persisted)
            {
                lock (m_Lock)
                {
                    m_Degraded = true;
                }
                DebugLog.Log(Strings.F_daa_lio_clear_timeout, nameof(EntitlementStore), Strings.DebugLog_Root);
            }
            else
            {
                lock (m_Lock)
                {
                    m_Degraded = false;
                }
            }

            NotifyVipEntitlementChanged();
        }

        /// <summary>
        /// <see cref="ClearCache"/>, but only while the calling session is still current, so a newer identity's
        /// licence is not clobbered.
        /// </summary>
        /// <returns><see langword="true"/> when the cache was cleared; <see langword="false"/> when the session had moved on.</returns>
        public bool ClearIfCurrent(AuthCredential lease)
        {
            // Unlike ClearCache, memory is cleared only while the lease is current, so a newer
            // account's licence survives.
            var cleared = AuthSession.CommitIfCurrent(lease, () =>
            {
                lock (m_Lock)
                {
                    m_License = null;
                    m_Owner = null;
                    m_Observation = default;
                }
            });

            if (!cleared)
            {
                return false;
            }

            // True is still returned if this disk clear fails. The failure only marks degraded,
            // and only for a lease that is still current.
            if (!AuthSession.PersistIfCurrent(lease, () => TrySaveToCache(() => m_Cache.TryClear())))
            {
                if (AuthSession.IsCurrent(lease))
                {
                    lock (m_Lock)
                    {
                        m_Degraded = true;
                    }
                    DebugLog.Log(Strings.F_daa_lio_owner_clear_restore_failed, nameof(EntitlementStore), Strings.DebugLog_Root);
                }
            }
            else
            {
                lock (m_Lock)
                {
                    m_Degraded = false;
                }
            }

            NotifyVipEntitlementChanged();
            return true;
        }

        /// <summary>
        /// Notify the UI that entitlement changed, via the weak reference messenger.
        /// </summary>
        private static void NotifyVipEntitlementChanged()
        {
            _ = WeakReferenceMessenger.Default.Send(new VipEntitlementChangedMessage());
        }

        private (EntitlementLicense? License, string? Owner, bool Degraded) Snapshot()
        {
            lock (m_Lock)
            {
                return (m_License, m_Owner, m_Degraded);
            }
        }

        /// <summary>
        /// Whether the signed-in account currently holds a valid VIP license on this machine. Requires a trusted
        /// clock; the verdict is reused for a short time.
        /// </summary>
        public bool IsVipEntitled()
        {
            // An untrusted clock denies without touching the reused verdict.
            if (!ClockIntegrityProbe.Shared.IsClockTrusted)
            {
                DebugLog.Log(Strings.F_entitlement_vip_clock_untrusted, nameof(EntitlementStore), Strings.DebugLog_Root);
                return false;
            }

            var now = DateTimeOffset.UtcNow;
            lock (m_Lock)
            {
                // The reuse window is 60 s: a verdict computed at 12:00:00 answers until 12:00:59.
                // After a reset, At is the default DateTimeOffset, so the difference far exceeds
                // the window.
                if (now - m_Observation.At < VipVerdictCacheDuration)
                {
                    return m_Observation.Entitled;
                }
            }

            var (license, owner, _) = Snapshot();
            bool entitled;
            // A licence grants only while its recorded owner equals the session's current owner,
            // compared ordinally. A null owner never grants.
            if (owner is null || !string.Equals(owner, AuthSession.CurrentOwner, StringComparison.Ordinal))
            {
                entitled = false;
            }
            else
            {
                entitled = EntitlementService.IsEntitledVip(license, MachineFingerprint.Current, now, LicenseVerifier.ProductionPublicKeyHex);
            }

            lock (m_Lock)
            {
                // The verdict is stamped with the time read before it was computed.
                m_Observation = (entitled, now);
            }
            return entitled;
        }

        /// <summary>Drop the reused VIP verdict so the next check recomputes it.</summary>
        internal void InvalidateVipObservation()
        {
            lock (m_Lock)
            {
                m_Observation = default;
            }
        }

        /// <summary>Whether the cached license is a valid VIP license for the given machine, time and key.</summary>
        public bool IsVipEntitled(DateTimeOffset now, string localFingerprint, string publicKeyHex)
        {
            // This overload skips the clock check, the owner match and the reused verdict. It
            // judges the cached licence alone.
            return EntitlementService.IsEntitledVip(Snapshot().License, localFingerprint, now, publicKeyHex);
        }

        /// <summary>
        /// An audit verdict on the cached credential for the signed-in account.
        /// </summary>
        public EntitlementCredentialVerdict CredentialVerdict(
            DateTimeOffset now,
            string localFingerprint = null,
            string publicKeyHex = LicenseVerifier.ProductionPublicKeyHex)
        {
            if (!ClockIntegrityProbe.Shared.IsClockTrusted)
            {
                DebugLog.Log(Strings.F_entitlement_verdict_clock_untrusted, nameof(EntitlementStore), Strings.DebugLog_Root);
                return EntitlementCredentialVerdict.ClockUntrusted;
            }

            var (license, owner, degraded) = Snapshot();
            // A null fingerprint argument means this machine's fingerprint.
            var fingerprint = localFingerprint ?? MachineFingerprint.Current;

            bool IsValid(EntitlementLicense candidate) =>
                EntitlementService.IsEntitledVip(candidate, fingerprint, now, publicKeyHex);

            var entitled = license is not null
                           && owner is not null
                           && string.Equals(owner, AuthSession.CurrentOwner, StringComparison.Ordinal)
                           && IsValid(license);

            // Degraded is reported only when the owned licence does not verify. A valid licence
            // for the current owner overrides it.
            return EntitlementCredentialAudit.Verdict(license, owner, AuthSession.CurrentOwner, fingerprint, degraded && !entitled, IsValid);
        }
    }
}

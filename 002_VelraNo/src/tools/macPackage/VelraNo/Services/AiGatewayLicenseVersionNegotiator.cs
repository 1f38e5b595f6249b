using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNo.Services
{
    /// <summary>
    /// The result of asking the gateway which licence versions it supports.
    ///
    /// <para><b>Absent, not failed.</b> A gateway that declares no version list and a request
    /// that failed are two separate facts — hence <see cref="Declared"/> and
    /// <see cref="IsFailure"/> — and only the former may be cached as a decision.</para>
    /// </summary>
    public readonly struct AiGatewayLicenseProbe : IEquatable<AiGatewayLicenseProbe>
    {
        /// <summary>
        /// Private, so only three shapes exist: a declared list (never a failure), Absent, and
        /// Failed.
        /// </summary>
        private AiGatewayLicenseProbe(IReadOnlyList<int>? declared, bool isFailure)
        {
            Declared = declared;
            IsFailure = isFailure;
        }

        /// <summary>
        /// The versions the gateway declared, or <c>null</c> when no list is available.
        /// </summary>
        public IReadOnlyList<int>? Declared { get; }

        /// <summary>
        /// The version request itself failed. This is not "no endpoint" and is never recorded
        /// as a stable fact.
        /// </summary>
        public bool IsFailure { get; }

        public static AiGatewayLicenseProbe FromDeclared(IReadOnlyList<int> versions)
            => new(versions, false);

        /// <summary>No version list declared by the gateway.</summary>
        public static readonly AiGatewayLicenseProbe Absent = new(null, false);

        /// <summary>The version request failed.</summary>
        public static readonly AiGatewayLicenseProbe Failed = new(null, true);

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            // Mirrors record-struct formatting. Declared prints through the list's own ToString,
            // not its items.
            sb.Append(nameof(AiGatewayLicenseProbe)); sb.Append(" { "); if (PrintMembers(sb)) sb.Append(' '); sb.Append('}');
            return sb.ToString();
        }

        private bool PrintMembers(System.Text.StringBuilder sb)
        {
            sb.Append(nameof(Declared)); sb.Append(" = "); sb.Append(Declared); sb.Append(", ");
            sb.Append(nameof(IsFailure)); sb.Append(" = "); sb.Append(IsFailure.ToString());
            return true;
        }

        public static bool operator !=(AiGatewayLicenseProbe left, AiGatewayLicenseProbe right)
            => !(left == right);

        public static bool operator ==(AiGatewayLicenseProbe left, AiGatewayLicenseProbe right)
            => left.Equals(right);

        /// <summary>
        /// A null Declared hashes to 0. A list hashes by its own GetHashCode.
        /// </summary>
        public override int GetHashCode()
            => EqualityComparer<IReadOnlyList<int>?>.Default.GetHashCode(Declared!) * -1521134295
               + EqualityComparer<bool>.Default.GetHashCode(IsFailure);

        public override bool Equals(object? obj)
            => obj is AiGatewayLicenseProbe other && Equals(other);

        /// <summary>
        /// Declared uses the list's own Equals, so two probes built from separate lists with the
        /// same numbers may compare unequal. Absent and Failed never compare equal.
        /// </summary>
        public bool Equals(AiGatewayLicenseProbe other)
            => EqualityComparer<IReadOnlyList<int>?>.Default.Equals(Declared, other.Declared)
               && EqualityComparer<bool>.Default.Equals(IsFailure, other.IsFailure);
    }

    /// <summary>
    /// The V3/V4 licence-push decision. One decision per gateway version, taken from the
    /// versions the gateway declares and cached for <see cref="FactTtl"/>.
    /// </summary>
    public static class AiGatewayLicenseVersionNegotiator
    {
        /// <summary>The current push contract (V4).</summary>
        public const int PreferredVersion = 4;

        /// <summary>The contract used when V4 is not declared.</summary>
        public const int FallbackVersion = 3;

        /// <summary>
        /// How long a stable fact is trusted; the cache is keyed on the gateway version.
        /// </summary>
        public static readonly TimeSpan FactTtl = TimeSpan.FromSeconds(60);

        /// <summary>
        /// All three cache fields are read and written together under this lock, so no reader sees
        /// a decision paired with another version's timestamp.
        /// </summary>
        private static readonly object guard = new();
        private static string? cachedFor;
        private static AiGatewayLicensePushVersion? cached;
        private static DateTimeOffset cachedAt;

        /// <summary>Turns a declared version list into a probe; <c>null</c> means absent.</summary>
        public static AiGatewayLicenseProbe Probe(IReadOnlyList<int>? supportedVersions)
            => supportedVersions != null ? AiGatewayLicenseProbe.FromDeclared(supportedVersions) : AiGatewayLicenseProbe.Absent;

        /// <summary>V4 only when the gateway declares it; V3 otherwise.</summary>
        public static AiGatewayLicensePushVersion Decide(AiGatewayLicenseProbe probe)
        {
            var declared = probe.Declared;
            // Covers both Absent and Failed, since neither carries a list.
            if (declared == null) return AiGatewayLicensePushVersion.V3;
            // An empty list, or one without 4, such as [2, 3], gives V3.
            return declared.Contains(PreferredVersion) ? AiGatewayLicensePushVersion.V4 : AiGatewayLicensePushVersion.V3;
        }

        /// <summary>Whether the probe may be cached: anything but a failed request.</summary>
        public static bool IsStableFact(AiGatewayLicenseProbe probe)
            => !probe.IsFailure;

        /// <summary>
        /// Latest recorded decision, or <c>null</c> when there is none worth using: a different
        /// gateway version, a stale fact, or nothing recorded.
        /// </summary>
        public static AiGatewayLicensePushVersion? CachedDecision(string gatewayVersion, DateTimeOffset now)
        {
            lock (guard)
            {
                if (cached is not { } v) return null;
                if (!string.Equals(cachedFor, gatewayVersion, StringComparison.Ordinal)) return null;
                // A timestamp later than now is treated as stale. A fact recorded at t is used
                // through t+59s and dropped at exactly t+60s.
                if (cachedAt > now || now - cachedAt >= FactTtl) return null;
                return v;
            }
        }

        /// <summary>Decide and (if the fact was stable) remember.</summary>
        public static AiGatewayLicensePushVersion Record(AiGatewayLicenseProbe probe, string gatewayVersion, DateTimeOffset now)
        {
            var decision = Decide(probe);
            // A failed probe still yields a decision (V3) but leaves any earlier cached entry as
            // it was, so the next resolve probes again.
            if (!IsStableFact(probe)) return decision;
            lock (guard)
            {
                cachedFor = gatewayVersion;
                cached = decision;
                cachedAt = now;
            }
            return decision;
        }

        /// <summary>Drop the cached decision — after anything that says the gateway changed.</summary>
        public static void Forget()
        {
            lock (guard)
            {
                // Cleared together, so CachedDecision returns null until the next stable Record.
                cachedFor = null;
                cached = null;
                cachedAt = default;
            }
        }

        /// <summary>
        /// Picks what to push for the negotiated version: the V4 licence when V4 is negotiated
        /// and one is held, otherwise the V3 blob if there is one.
        /// </summary>
        public static AiGatewayLicensePushPlan Plan(AiGatewayLicensePushVersion version, bool hasV4License, bool hasV3Blob)
        {
            // V4 negotiated but no V4 licence held falls back to the V3 blob.
            if (version == AiGatewayLicensePushVersion.V4)
                return hasV4License ? AiGatewayLicensePushPlan.PushV4
                     : hasV3Blob    ? AiGatewayLicensePushPlan.PushV3
                     : AiGatewayLicensePushPlan.NothingToPush;

            // Under V3 a held V4 licence is never pushed.
            return hasV3Blob ? AiGatewayLicensePushPlan.PushV3 : AiGatewayLicensePushPlan.NothingToPush;
        }

        /// <summary>
        /// Reuses a cached decision for <paramref name="gatewayVersion"/> when it is still fresh;
        /// otherwise runs <paramref name="probe"/> and records the result through
        /// <see cref="Record"/>, which skips the cache write for a failed probe.
        /// </summary>
        public static async Task<AiGatewayLicensePushVersion> ResolveAsync(
            string gatewayVersion, DateTimeOffset now, Func<Task<AiGatewayLicenseProbe>> probe)
        {
            // The check and the probe are not atomic. Concurrent callers may both probe, and the
            // last Record wins.
            var reuse = CachedDecision(gatewayVersion, now);
            if (reuse.HasValue) return reuse.Value;
            // The time is taken before the probe runs, so the TTL counts from before the probe's
            // own latency.
            return Record(await probe(), gatewayVersion, now);
        }
    }
}

using System;
using System.Collections.Generic;

namespace VelraNo.Services
{
    /// <summary>
    /// Certificate generation outcome.
    /// `Success=true` carries the issued leaf's identifying fields.
    /// `Success=false` carries a human-readable failure detail.
    /// </summary>
    public sealed class CertIssueResult
    {
        public bool Success { get; init; }

        public string? Serial { get; init; }

        public string? CommonName { get; init; }

        /// <summary>
        /// Defaults to an empty list, so a Fail result has no domains rather than null. Ok stores
        /// the caller's list as given.
        /// </summary>
        public IReadOnlyList<string>? Domains { get; init; } = new List<string>();

        /// <summary>Expires-after timestamp; <see cref="DateTime.MinValue"/> on failure.</summary>
        public DateTime NotAfter { get; init; }

        /// <summary>Human-readable failure detail; null on success.</summary>
        public string? Detail { get; init; }

        public static CertIssueResult Ok(string serial, string? commonName,
                                         IReadOnlyList<string> domains, DateTime notAfter) =>
            new CertIssueResult
            {
                Success = true,
                Serial = serial,
                CommonName = commonName,
                Domains = domains,
                NotAfter = notAfter
            };

        /// <summary>
        /// Serial and CommonName stay null, and NotAfter stays at its default DateTime.MinValue.
        /// </summary>
        public static CertIssueResult Fail(string detail) =>
            new CertIssueResult
            {
                Success = false,
                Detail = detail
            };
    }

    /// <summary>
    /// Certificate delete outcome.
    /// `Found=true` carries the `Serial` that was deleted.
    /// </summary>
    public sealed class CertDeleteResult
    {
        public bool Found { get; init; }

        public string? Serial { get; init; }

        /// <summary>
        /// Serial stays null when nothing was found.
        /// </summary>
        public static CertDeleteResult NotFound() => new CertDeleteResult { Found = false };

        public static CertDeleteResult Deleted(string serial) =>
            new CertDeleteResult { Found = true, Serial = serial };
    }

    /// <summary>
    /// Outcome of a certificate reissue pass.
    /// `Success=true` carries the domains that were rewritten.
    /// `Success=false` carries a human-readable failure detail.
    /// </summary>
    public sealed class CertReissueResult
    {
        public bool Success { get; init; }
        /// <summary>
        /// Defaults to an empty list, so a Fail result reports no reissued domains.
        /// </summary>
        public IReadOnlyList<string>? Reissued { get; init; } = new List<string>();
        public string? Detail { get; init; }

        public static CertReissueResult Ok(IReadOnlyList<string> reissued) =>
            new CertReissueResult { Success = true, Reissued = reissued };
        /// <summary>
        /// Reissued keeps its empty-list default; Detail carries the reason.
        /// </summary>
        public static CertReissueResult Fail(string detail) =>
            new CertReissueResult { Success = false, Detail = detail };
    }
}

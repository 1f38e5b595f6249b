/*
 * Builds a repair plan for each HTTPS website row that uses a locally signed certificate. The
 * row's first domain and the private ssl directory give the intended certificate and key paths,
 * and the injected fileExists probe checks those paths. Missing files lead to a Reissue plan.
 * Files that exist but whose recorded paths differ lead to a FixPathOnly plan. Rows that already
 * match produce no plan, so the result can be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNo.Helpers;
using SslMode = VelraNo.Models.SSLMode;
namespace VelraNo.Utils;

/// <summary>
/// Inspects HTTPS Website rows for removed certificate material inside the app's private
/// ssl directory and decides, per row, whether the certificate must be regenerated or only
/// re-pointed at its intended paths.
/// </summary>
public static class CertificateHealthInspector
{
    public static IReadOnlyList<CertificateRepairPlan> Inspect(
        IEnumerable<CertificateHealthSnapshot> websites,
        string? privateSslDirectory,
        Func<string, bool> fileExists)
    {
        ArgumentNullException.ThrowIfNull(websites);
        ArgumentNullException.ThrowIfNull(fileExists);

        var plans = new List<CertificateRepairPlan>();
        foreach (var site in websites)
        {
            // Null rows, non-HTTPS rows and rows in any other SSL mode are skipped silently.
            if (site is null || !site.IsHttps || site.SslMode != SslMode.Locally_signed)
            {
                continue;
            }
            // Only the first comma-separated domain counts, so "a.test, b.test" gives "a.test". A
            // null Domains value gives an empty domain.
            var domain = (site.Domains ?? string.Empty).Split(',').FirstOrDefault()?.Trim() ?? string.Empty;
            var (intendedCert, intendedKey) = PkiHelper.GetTlsCertFilePaths(privateSslDirectory, domain);
            // If either intended file is missing, the recorded paths are not examined and the
            // certificate is reissued.
            if (!fileExists(intendedCert) || !fileExists(intendedKey))
            {
                plans.Add(new CertificateRepairPlan(site, intendedCert, intendedKey,
                    CertificateRepairAction.Reissue));
                continue;
            }

            // Reached only when both intended files exist.
            if (!PathsMatch(site.CertPath, intendedCert)
                || !PathsMatch(site.KeyPath, intendedKey))
            {
                plans.Add(new CertificateRepairPlan(site, intendedCert, intendedKey,
                    CertificateRepairAction.FixPathOnly));
            }
        }
        return plans;
    }

    private static bool PathsMatch(string? recorded, string? intended)
    {
        // A blank recorded path counts as a mismatch, so a row with no stored path gets
        // FixPathOnly.
        if (string.IsNullOrWhiteSpace(recorded) || string.IsNullOrWhiteSpace(intended))
        {
            return false;
        }
        // Comparison ignores case after normalizing, so "C:\ssl\a.crt" and "c:/ssl/a.crt/" match.
        return string.Equals(Normalize(recorded), Normalize(intended), StringComparison.OrdinalIgnoreCase);
    }

    private static string Normalize(string path)
    {
        return path.Replace('\\', '/').TrimEnd('/');
    }
}

using VelraNo.Models;

namespace VelraNo.Utils;

/// <summary>What <see cref="CertificateHealthInspector"/> needs to know of one website row.</summary>
public sealed record CertificateHealthSnapshot(
    long? WebsiteId,
    string Name,
    string Domains,
    bool IsHttps,
    SSLMode SslMode,
    string? CertPath,
    string? KeyPath);

/// <summary>How one website's certificate is to be repaired, and where its files belong.</summary>
public sealed record CertificateRepairPlan(
    CertificateHealthSnapshot Website,
    string ExpectedCertPath,
    string ExpectedKeyPath,
    CertificateRepairAction Action);

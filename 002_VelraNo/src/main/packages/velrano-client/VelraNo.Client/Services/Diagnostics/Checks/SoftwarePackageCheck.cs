/*
 * Verifies that each installed service's executable exists on disk, with no filtering by enabled
 * state or service type. The path is built from the application base path, the service name and
 * its major version. A missing or empty path marks that service's detail as a warning and shows
 * the expected path. Any missing file makes the level Warning.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Models.Diagnostics;
using VelraNo.Utils;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class SoftwarePackageCheck : IDiagnosticCheck
{
    private readonly IServicesSource servicesSource;

    public string Name
    {
        get
        {
            return daa.eqy.axb();
        }
    }

    public SoftwarePackageCheck(IServicesSource src)
    {
        servicesSource = src;
    }

    public Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        List<DiagnosticDetail> details = new List<DiagnosticDetail>();
        bool hasProblem = false;
        foreach (ServiceItemModel installedService in servicesSource.GetInstalledServices())
        {
            ct.ThrowIfCancellationRequested();
            string binaryPath = GetBinaryPath(installedService.ServiceName, installedService.MajorVersion);
            // An empty path from the builder counts as missing without touching the disk.
            bool exists = !string.IsNullOrEmpty(binaryPath) && File.Exists(binaryPath);
            if (!exists)
            {
                hasProblem = true;
            }
            details.Add(new DiagnosticDetail(installedService.DisplayName, exists ? LanguageManager.GetTranslatedText(daa.eqy.cdl()) : (LanguageManager.GetTranslatedText(daa.eqy.cdL()) + daa.eqy.WK() + binaryPath), !exists));
        }
        return Task.FromResult(new DiagnosticResult(Name, details, hasProblem ? DiagnosticLevel.Warning : DiagnosticLevel.Ok));
    }

    /// <summary>
    /// Layout: base path, a fixed segment, service name, major version, two more fixed segments,
    /// then a file named after the service plus a fixed suffix.
    /// </summary>
    private static string GetBinaryPath(string serviceName, string majorVersion)
    {
        return PathConvertor.GetFullPath(AppSettings.basePath, daa.eqy.aeO(), serviceName, majorVersion, daa.eqy.aeo(), daa.eqy.aeN(), serviceName + daa.eqy.Bbo());
    }
}

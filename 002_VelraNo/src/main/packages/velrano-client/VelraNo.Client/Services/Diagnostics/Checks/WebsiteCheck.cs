/*
 * Checks each site's root directory and instance path on disk. Alias and binding data are ignored.
 * Each site gets one detail joining a root status and an instance status. A missing item makes
 * that detail a warning and the overall level Warning.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class WebsiteCheck : IDiagnosticCheck
{
    private readonly IReadOnlyList<(string Name, string Alias, string BindingInfo, string RootDirectory, string InstanceDirectory)> sites;

    public string Name
    {
        get
        {
            return daa.eqy.axe();
        }
    }

    public WebsiteCheck(IReadOnlyList<(string, string, string, string, string)> sites)
    {
        this.sites = sites;
    }

    public Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        List<DiagnosticDetail> details = new List<DiagnosticDetail>();
        bool hasProblem = false;
        foreach (var (siteName, _, _, rootDirectory, instancePath) in sites)
        {
            ct.ThrowIfCancellationRequested();
            // Directory.Exists and File.Exists return false for null or empty paths, so unset
            // paths show as missing.
            bool rootExists = Directory.Exists(rootDirectory);
            // The instance path is checked as a file, not as a directory.
            bool instanceExists = File.Exists(instancePath);
            if (!rootExists || !instanceExists)
            {
                hasProblem = true;
            }
            details.Add(new DiagnosticDetail(siteName, $"{LanguageManager.GetTranslatedText(daa.eqy.cdP())}{daa.eqy.pO()}{(rootExists ? daa.eqy.aWO() : LanguageManager.GetTranslatedText(daa.eqy.cdp()))}{daa.eqy.aHA()}{LanguageManager.GetTranslatedText(daa.eqy.cdQ())}{daa.eqy.pO()}{(instanceExists ? daa.eqy.aWO() : LanguageManager.GetTranslatedText(daa.eqy.cdp()))}", !rootExists || !instanceExists));
        }
        return Task.FromResult(new DiagnosticResult(Name, details, hasProblem ? DiagnosticLevel.Warning : DiagnosticLevel.Ok));
    }
}

/*
 * Reports the runtime state of installed entries that are services and are enabled, using the
 * injected lookup delegate by service name. The detail shows the raw state string. Any state other
 * than the single healthy value makes both that detail and the overall level a warning.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class ServiceStatusCheck : IDiagnosticCheck
{
    private readonly IServicesSource servicesSource;

    private readonly Func<string, string> stateLookup;

    public string Name
    {
        get
        {
            return daa.eqy.axc();
        }
    }

    public ServiceStatusCheck(IServicesSource src, Func<string, string> stateLookup)
    {
        servicesSource = src;
        this.stateLookup = stateLookup;
    }

    public Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        List<DiagnosticDetail> details = new List<DiagnosticDetail>();
        bool hasProblem = false;
        foreach (ServiceItemModel installedService in servicesSource.GetInstalledServices())
        {
            ct.ThrowIfCancellationRequested();
            // Disabled or non-service entries produce no detail and cannot cause a warning.
            if (!installedService.IsService || !installedService.IsEnabled)
            {
                continue;
            }
            string state = stateLookup(installedService.ServiceName);
            // Uses an exact, case-sensitive string comparison; a null state counts as unhealthy.
            bool isHealthy = state == daa.eqy.aUr();
            if (!isHealthy)
            {
                hasProblem = true;
            }
            details.Add(new DiagnosticDetail(installedService.DisplayName, state, !isHealthy));
        }
        return Task.FromResult(new DiagnosticResult(Name, details, hasProblem ? DiagnosticLevel.Warning : DiagnosticLevel.Ok));
    }
}

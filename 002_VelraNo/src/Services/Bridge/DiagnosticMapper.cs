/*
 * Converts per-check diagnostic results into wire rows by looking up each check's scope in a
 * static, case-insensitive table and emitting one row per detail. ToWireChecks needs no setup and
 * returns a new list on each call.
 */
using System;
using System.Collections.Generic;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Bridge;

/// <summary>
/// Flattens the shared diagnostics' <see cref="DiagnosticResult"/> list (one result per
/// check, with <see cref="DiagnosticDetail"/> rows) into the bridge's flat
/// <see cref="DiagnosticCheck"/> list (one row per check-detail pair).
/// </summary>
public static class DiagnosticMapper
{
    /// <summary>
    /// The lookup ignores case, so a result name with different casing still finds its scope.
    /// Several checks share a scope; the three port checks all map to the ports scope.
    /// </summary>
    private static readonly Dictionary<string, string> ScopeByCheck = new(StringComparer.OrdinalIgnoreCase)
    {
        [DOCTOR.CHECK_VERSION] = DOCTOR.SCOPE_CORE,
        [DOCTOR.CHECK_HOSTS] = DOCTOR.SCOPE_CORE,
        [DOCTOR.CHECK_WEBSERVER] = DOCTOR.SCOPE_WEBSERVER,
        [DOCTOR.CHECK_PHP] = DOCTOR.SCOPE_PHP,
        [DOCTOR.CHECK_PYTHON] = DOCTOR.SCOPE_PYTHON,
        [DOCTOR.CHECK_DATABASE] = DOCTOR.SCOPE_DATABASE,
        [DOCTOR.CHECK_WEBSITES] = DOCTOR.SCOPE_WEBSITES,
        [DOCTOR.CHECK_NODE_MANAGER] = DOCTOR.SCOPE_NODE,
        [DOCTOR.CHECK_PUBLIC_PORTS] = DOCTOR.SCOPE_PORTS,
        [DOCTOR.CHECK_LOCAL_PORT_80] = DOCTOR.SCOPE_PORTS,
        [DOCTOR.CHECK_REMOTE_PORT_80] = DOCTOR.SCOPE_PORTS,
        [DOCTOR.CHECK_MULTI_WEBSERVERS] = DOCTOR.SCOPE_WEBSERVER,
    };

    public static IReadOnlyList<DiagnosticCheck> ToWireChecks(IReadOnlyList<DiagnosticResult> results)
    {
        var checks = new List<DiagnosticCheck>();
        foreach (var result in results)
        {
            // A check name missing from the table is reported under the general scope, not
            // dropped.
            if (!ScopeByCheck.TryGetValue(result.Name, out var scope))
                scope = DOCTOR.SCOPE_GENERAL;
            // A result with an empty Details list produces no rows, so that check is absent from
            // the output.
            foreach (var detail in result.Details)
            {
                // A detail keyed Status under a check named X becomes a row named "X: Status". A
                // warning detail becomes Ok false.
                checks.Add(new DiagnosticCheck
                {
                    Scope = scope,
                    Name = $"{result.Name}: {detail.Key}",
                    Ok = !detail.IsWarning,
                    Detail = detail.Value,
                });
            }
        }
        return checks;
    }
}

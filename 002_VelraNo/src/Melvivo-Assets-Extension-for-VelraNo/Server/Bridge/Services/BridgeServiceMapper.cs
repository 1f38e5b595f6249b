using System;
using System.Collections.Generic;
using System.Linq;
using VelraNo.Models;

namespace VelraNo.Services.Bridge;

// BridgeServiceMapper — pure mapping + resolve helpers for the service
// actions.
//
// The wire format is fixed: status strings are "running" | "stopped" |
// "not_installed" (lowercase snake) — never the display form ("NOT INSTALLED").
//
// Resolve flow:
//   no match for name              → NotFound
//   version given                  → Found or VersionNotFound
//   1 match for name               → Found
//   2+ matches, default version hit → Found
//   otherwise                      → VersionRequired
public static class BridgeServiceMapper
{
    /// Map cached install state to BridgeServiceStatus. The strings stand in
    /// for the service flag and state ("is_running"); not_installed dominates.
    public static BridgeServiceStatus FromCached(bool isInstalled, bool isService, string state)
    {
        if (!isInstalled) return BridgeServiceStatus.NotInstalled;
        // A row counts as running only if it is a service and its state is exactly "is_running".
        // Any other state, or a non-service, maps to Stopped. The not-installed check comes first,
        // so it wins.
        if (isService && state == "is_running") return BridgeServiceStatus.Running;
        return BridgeServiceStatus.Stopped;
    }

    /// <summary>
    /// Adapter: the live <c>ServiceStatus</c> enum → bridge
    /// <c>BridgeServiceStatus</c>.
    /// </summary>
    public static BridgeServiceStatus FromLive(ServiceStatus live, bool isInstalled)
    {
        // Not installed from either source, the cached flag or the live enum, takes priority over
        // the live state.
        if (!isInstalled || live == ServiceStatus.NotInstalled)
            return BridgeServiceStatus.NotInstalled;
        if (live == ServiceStatus.Running)
            return BridgeServiceStatus.Running;
        return BridgeServiceStatus.Stopped;
    }

    /// Wire format mapping — lowercase strings. Keeps the JSON shape
    /// consistent across cached/live paths.
    public static string ToWire(BridgeServiceStatus status) => status switch
    {
        BridgeServiceStatus.Running => "running",
        BridgeServiceStatus.NotInstalled => "not_installed",
        _ => "stopped",
    };

    /// <summary>
    /// Resolve a service for an action: version-agnostic (name only). Picks the
    /// first installed row matching `name`, falling back to the first matching
    /// row. Returns null if no row matches.
    /// </summary>
    public static ServiceRecord? ResolveByName(IReadOnlyList<ServiceRecord> all, string name)
    {
        // Names match case-insensitively.
        var matching = all.Where(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
        if (matching.Count == 0) return null;
        // An installed row is preferred. Otherwise the first matching row in list order is used,
        // even if it is not installed.
        return matching.FirstOrDefault(s => s.IsInstalled) ?? matching[0];
    }

    /// <returns>(outcome, resolvedRow-or-null) where outcome tells the caller
    /// which error to synthesise on the wire (if any).</returns>
    public static (ServiceResolveOutcome, ServiceRecord?) ResolveForAction(
        IReadOnlyList<ServiceRecord> all,
        string name,
        string? version,
        string? defaultMajorVersion)
    {
        var matching = all.Where(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
        // An unknown name reports NotFound even when a version was given.
        if (matching.Count == 0)
            return (ServiceResolveOutcome.NotFound, null);

        // If caller pinned a major version, match on it. The version check
        // runs before the fallback below, so an explicit version never
        // resolves to the default one.
        if (!string.IsNullOrEmpty(version))
        {
            // Returns the first row in list order whose major version matches, ignoring case. An
            // empty version is treated as not given.
            var byV = matching.FirstOrDefault(s => s.MajorVersion.Equals(version, StringComparison.OrdinalIgnoreCase));
            return byV != null
                ? (ServiceResolveOutcome.Found, byV)
                : (ServiceResolveOutcome.VersionNotFound, null);
        }

        // Single match → unambiguous.
        if (matching.Count == 1) return (ServiceResolveOutcome.Found, matching[0]);

        // Multi-version + no explicit version: prefer the version the caller
        // designated (defaultMajorVersion).
        if (!string.IsNullOrEmpty(defaultMajorVersion))
        {
            var byDefault = matching.FirstOrDefault(s => s.MajorVersion.Equals(defaultMajorVersion, StringComparison.OrdinalIgnoreCase));
            if (byDefault != null) return (ServiceResolveOutcome.Found, byDefault);
        }

        // Reached when several rows match and the default is empty or matches none of them, so the
        // caller must supply a version.
        return (ServiceResolveOutcome.VersionRequired, null);
    }

    public enum ServiceResolveOutcome { Found, NotFound, VersionRequired, VersionNotFound }
}

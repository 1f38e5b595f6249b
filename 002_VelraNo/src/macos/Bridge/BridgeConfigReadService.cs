using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using VelraNo.Helpers;

namespace VelraNo.Services.Bridge
{
    /// Read a single embedded-service configuration from <c>Setting.Value</c>
    /// and return it as a JSON-friendly dictionary. Every sensitive value
    /// passes through <see cref="BridgeRedaction.Redact(JsonNode)"/> first.
    public static class BridgeConfigReadService
    {
        /// Supported service names, and whether each needs a version.
        private static readonly Dictionary<string, bool> RequiresVersion
            = new(StringComparer.OrdinalIgnoreCase)
        {
            [daa.eqy.tZ()]              = true,
            [daa.eqy.tY()]              = true,
            [daa.eqy.tz()]                = true,
            [daa.eqy.ty()]              = true,
            [daa.eqy.qw()]               = false,
            [daa.eqy.qX()]           = false,
            [daa.eqy.pF()]               = false,
            [daa.eqy.pf()]       = false,
            [daa.eqy.pG()]               = false,
        };

        public static ServiceConfigResult Read(string service, string version)
        {
            // Lookup is case-insensitive, and unknown service names return NotFound before any
            // database read.
            if (!RequiresVersion.TryGetValue(service, out var needsVersion))
            {
                return ServiceConfigResult.NotFound();
            }

            // Unversioned services route to the literal name; versioned ones
            // are resolved against the installed services list
            // when the caller passes nothing.
            string fullName;
            if (needsVersion)
            {
                var resolved = version;
                if (string.IsNullOrEmpty(resolved))
                {
                    resolved = ResolveLatestInstalledVersion(service);
                }
                // A versioned service with no version given and no installed entry cannot be
                // addressed, so NotFound.
                if (string.IsNullOrEmpty(resolved))
                {
                    return ServiceConfigResult.NotFound();
                }
                // The key uses the lower-cased service name and the version exactly as supplied or
                // resolved.
                fullName = service.ToLowerInvariant() + daa.eqy.pm() + resolved + daa.eqy.aeQ();
                // The resolved version is echoed back so the caller sees which version was read.
                version = resolved;
            }
            else
            {
                fullName = service.ToLowerInvariant() + daa.eqy.aeQ();
                // Unversioned services always report a null version, even if the caller passed
                // one.
                version = null;
            }

            var rawValue = DatabaseHelper.GetSettingValueByName(fullName);
            if (string.IsNullOrEmpty(rawValue))
            {
                return ServiceConfigResult.NotFound();
            }

            JsonNode root;
            try
            {
                root = JsonNode.Parse(rawValue);
            }
            catch (Exception)
            {
                // Corrupted Setting.Value cell — surface NotFound rather than
                // echoing the raw value back.
                return ServiceConfigResult.NotFound();
            }

            // A root that is not an object casts to null here and yields an empty dictionary, not
            // NotFound.
            var redactedRoot = BridgeRedaction.Redact(root) as JsonObject;
            var structuredDict = new Dictionary<string, object?>();
            if (redactedRoot != null)
            {
                foreach (var kvp in redactedRoot)
                {
                    structuredDict[kvp.Key] = kvp.Value;
                }
            }

            return ServiceConfigResult.Of(service.ToLowerInvariant(), version, structuredDict);
        }

        /// Pick the major version of the first installed entry for a versioned
        /// service, or null when none is installed.
        private static string ResolveLatestInstalledVersion(string service)
        {
            // A null service list is treated as empty. The first installed match in list order is
            // taken, with no version comparison.
            var installed = (AppSettings.Instance.AllServices ?? new List<VelraNo.Models.ServiceItemModel>())
                .Where(s => s.ServiceName.Equals(service, StringComparison.OrdinalIgnoreCase) && s.IsInstalled)
                .ToList();
            if (installed.Count == 0) return null;

            var latest = installed[0];
            return latest.MajorVersion;
        }
    }
}

using System;
using System.Collections.Generic;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services;

/// <summary>
/// Maps each ai-service endpoint to the minimum binary release that registers it. Extend this
/// static table whenever a release introduces a new endpoint that is referenced here.
/// </summary>
public static class AiGatewayEndpointRequirements
{
    /// <summary>
    /// Static table mapping a gateway endpoint path to the earliest release that
    /// registered it.
    /// <para>
    /// The key is the path as written in the request URL (relative, leading slash).
    /// Path parameters use the form <c>/v1/api-keys/&lt;id&gt;</c>.
    /// </para>
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Table =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            // Endpoints shipped as part of the admin-write
            // capability.
            [AiGatewayEndpoints.CreateApiKey]            = "0.38.3",
            ["/v1/api-keys/<id>"]                                = "0.38.3",
            [AiGatewayEndpoints.ModelMappings]                   = "0.38.3",
            [AiGatewayEndpoints.Mappings]                       = "0.38.3",

            [AiGatewayEndpoints.ChannelsSync]         = "0.38.3",
            ["/v1/routing-strategies"]                = "0.39.0",
        };

    /// <summary>
    /// All (endpoint, requiredVersion) pairs in the table. Consumers that just
    /// need the version for one path should call <see cref="RequiredVersionFor"/> instead.
    /// </summary>
    public static IEnumerable<KeyValuePair<string, string>> All => Table;

    /// <summary>
    /// Returns the version that introduced <paramref name="path"/>, or null
    /// when the endpoint isn't in the table.
    /// </summary>
    public static string? RequiredVersionFor(string? path)
    {
        // Null or empty paths have no requirement.
        if (string.IsNullOrEmpty(path)) return null;
        // The query string is cut off before lookup. For example, "/v1/routing-strategies?x=1"
        // yields "0.39.0". The rest must match a key exactly and ordinally, so id paths must be
        // passed in the "/v1/api-keys/<id>" form.
        var q = path.IndexOf('?');
        var trimmed = q >= 0 ? path[..q] : path;
        return Table.TryGetValue(trimmed, out var v) ? v : null;
    }
}

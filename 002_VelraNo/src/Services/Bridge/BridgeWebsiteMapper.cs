using System;
using VelraNo.Models;

namespace VelraNo.Services.Bridge;

/// <summary>
/// Maps between the bridge's website wire fields and the app's model enums.
/// </summary>
public static class BridgeWebsiteMapper
{
    /// <summary>
    /// Resolves Unspecified through the default server name first. Any result other than Apache or
    /// Caddy, NGINX included, goes out as the nginx wire value.
    /// </summary>
    public static string ServerToWire(WebServerType type, string defaultWebServer)
    {
        // Unspecified uses the default web server.
        // An unknown server type falls back to nginx.
        var resolved = type == WebServerType.Unspecified ? FromBridgeName(defaultWebServer) : type;
        return resolved switch
        {
            WebServerType.APACHE => BridgeOptionNames.ServerValues.Apache,
            WebServerType.CADDY => BridgeOptionNames.ServerValues.Caddy,
            _ => BridgeOptionNames.ServerValues.Nginx,
        };
    }

    /// <summary>
    /// HttpHttps counts as SSL because it also serves HTTPS. Only plain Http is non-SSL.
    /// </summary>
    public static bool IsSsl(HostProtocolType protocol)
        => protocol == HostProtocolType.Https || protocol == HostProtocolType.HttpHttps;

    /// <summary>
    /// Translates the bridge's scheme wire value (HTTP / HTTPS / HTTP+HTTPS) to
    /// <see cref="HostProtocolType"/>. Returns <c>null</c> for an unknown scheme value.
    /// </summary>
    public static HostProtocolType? SchemeFromWire(string? scheme)
        => scheme?.ToUpperInvariant() switch
        {
            BridgeOptionNames.SchemeValues.HttpHttps => HostProtocolType.HttpHttps,
            BridgeOptionNames.SchemeValues.Https => HostProtocolType.Https,
            BridgeOptionNames.SchemeValues.Http => HostProtocolType.Http,
            _ => null,
        };

    /// <summary>
    /// Every value other than Http and Https, HttpHttps included, becomes the combined wire value.
    /// This matches the default scheme on WebsiteRecord.
    /// </summary>
    public static string SchemeToWire(HostProtocolType protocol) => protocol switch
    {
        HostProtocolType.Http => BridgeOptionNames.SchemeValues.Http,
        HostProtocolType.Https => BridgeOptionNames.SchemeValues.Https,
        _ => BridgeOptionNames.SchemeValues.HttpHttps,
    };

    /// <summary>
    /// Translates the bridge's website-type wire value (PHP / static / reverse proxy /
    /// redirect) to <see cref="WebsiteType"/>. Returns <c>null</c> for an unknown
    /// type value.
    /// </summary>
    public static WebsiteType? WebsiteTypeFromWire(string? type)
        => type?.ToLowerInvariant() switch
        {
            BridgeOptionNames.TypeValues.Php => WebsiteType.Php,
            BridgeOptionNames.TypeValues.Static => WebsiteType.Static,
            BridgeOptionNames.TypeValues.Rproxy => WebsiteType.Rproxy,
            BridgeOptionNames.TypeValues.Redirect => WebsiteType.Redirect,
            _ => null,
        };

    /// <summary>
    /// Unlike WebsiteTypeFromWire, this never yields null: Php and any unmatched member both map to
    /// the PHP wire value.
    /// </summary>
    public static string WebsiteTypeToWire(WebsiteType type) => type switch
    {
        WebsiteType.Static => BridgeOptionNames.TypeValues.Static,
        WebsiteType.Rproxy => BridgeOptionNames.TypeValues.Rproxy,
        WebsiteType.Redirect => BridgeOptionNames.TypeValues.Redirect,
        _ => BridgeOptionNames.TypeValues.Php,
    };

    /// <summary>
    /// Never returns null. A null, empty or unrecognised mode falls back to VelraNo_CA, unlike the
    /// scheme and type readers, which return null.
    /// </summary>
    public static SSLMode SslModeFromWire(string? sslMode) => sslMode?.ToLowerInvariant() switch
    {
        BridgeOptionNames.SslModeValues.Acme => SSLMode.ACME,
        BridgeOptionNames.SslModeValues.Custom => SSLMode.Custom,
        _ => SSLMode.VelraNo_CA,
    };

    public static string SslModeToWire(SSLMode sslMode) => sslMode switch
    {
        SSLMode.Custom => BridgeOptionNames.SslModeValues.Custom,
        SSLMode.ACME => BridgeOptionNames.SslModeValues.Acme,
        _ => BridgeOptionNames.SslModeValues.Velrano,
    };

    /// <summary>
    /// Matching is a case-insensitive substring test, so a name that merely contains the Apache or
    /// Caddy value still matches. Apache is tested first and wins if both appear. Null, empty or
    /// unmatched names give NGINX.
    /// </summary>
    private static WebServerType FromBridgeName(string? bridgeWebServer)
    {
        if (string.IsNullOrEmpty(bridgeWebServer)) return WebServerType.NGINX;
        if (bridgeWebServer.Contains(BridgeOptionNames.ServerValues.Apache, StringComparison.OrdinalIgnoreCase))
            return WebServerType.APACHE;
        if (bridgeWebServer.Contains(BridgeOptionNames.ServerValues.Caddy, StringComparison.OrdinalIgnoreCase))
            return WebServerType.CADDY;
        return WebServerType.NGINX;
    }
}

/*
 * Combines a tunnel tool's saved settings with a partial update from the Web UI, then copies the
 * result onto the editing model for frp, ngrok, cloudflared or pinggy. Merge runs first, and each
 * ApplyTo method reads only its merged output. A field left null in the update keeps its saved
 * value, and a field missing from both falls back to an empty string. ConfigFilesFor maps a tool
 * name to the file paths its config may be stored in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelraNo.Models;

namespace VelraNo.Services.Bridge;

/// <summary>
/// Merges Web UI edits into an existing tunnel client config.
/// </summary>
public static class BridgeTunnelMerge
{
    /// <summary>
    /// IsUnsetTunnelId treats this value like a null or empty tunnel id.
    /// </summary>
    public const string CloudflaredPlaceholderTunnelId = "your tunneleId from Cloudflare";

    public static readonly string[] KnownTools =
    {
        "frp",
        "ngrok",
        "pinggy",
        "cloudflared"
    };

    /// <summary>
    /// A null tool becomes an empty string, which matches no entry, so the result is false;
    /// matching ignores case, so "FRP" counts as known.
    /// </summary>
    public static bool IsKnownTool(string? tool) =>
        KnownTools.Contains(tool ?? "", StringComparer.OrdinalIgnoreCase);

    public static TunnelMergedConfig Merge(
        string tool,
        TunnelExistingConfig existing,
        TunnelUpdateRequest update)
    {
        // A non-null website list in the update replaces the saved list whole, even when it is
        // empty; entries are never merged one by one.
        var websites = update.Websites ?? existing.Websites ?? new List<TunnelWebsiteUpdate>();
        string? primary = existing.PrimaryDomain;
        // The primary domain changes only when the update carries websites; with entries whose
        // primaries are "a", "" and "b", the result is "b", and if none has one the saved value
        // stays.
        if (update.Websites is not null)
        {
            // Last non-empty primary domain wins
            var lastPrimary = update.Websites.LastOrDefault(d => !string.IsNullOrEmpty(d.PrimaryDomain));
            if (lastPrimary is not null)
            {
                primary = lastPrimary.PrimaryDomain;
            }
        }

        // The tunnel id always comes from the saved config, so an update cannot change it.
        return new TunnelMergedConfig
        {
            ServerAddr = update.ServerAddr ?? existing.ServerAddr ?? "",
            ServerPort = update.ServerPort ?? existing.ServerPort ?? "",
            AuthToken = update.AuthToken ?? existing.AuthToken ?? "",
            TunnelId = existing.TunnelId ?? "",
            PrimaryDomain = primary ?? "",
            Websites = websites
        };
    }

    public static IReadOnlyList<string> ConfigFilesFor(string basePath, string tool)
    {
        // The tool name is lowercased, so matching ignores case as IsKnownTool does; cloudflared
        // yields two candidate paths with .yaml first, and an unknown tool yields an empty list.
        return (tool.ToLowerInvariant() switch
        {
            "frp" => new[] { System.IO.Path.Combine(basePath, "frp", "frpc.toml") },
            "ngrok" => new[] { System.IO.Path.Combine(basePath, "ngrok", "ngrok.yml") },
            "pinggy" => new[] { System.IO.Path.Combine(basePath, "pinggy", "config") },
            "cloudflared" => new[]
            {
                System.IO.Path.Combine(basePath, "cloudflared", "cloudflared.yaml"),
                System.IO.Path.Combine(basePath, "cloudflared", "cloudflared.yml")
            },
            _ => Array.Empty<string>()
        }).ToList();
    }

    public static void ApplyToFrpModel(FrpConfigModel model, TunnelMergedConfig merged)
    {
        model.ServerAddress = merged.ServerAddr;
        model.ServerPort = merged.ServerPort;
        model.AuthToken = merged.AuthToken;
        // The model's domain list is replaced by a new collection, so its previous entries are
        // dropped; a null custom domain or certificate name becomes "".
        model.FrpDomainInfoList = new System.Collections.ObjectModel.ObservableCollection<FrpDomainInfo>(
            merged.Websites.Select(d => new FrpDomainInfo
            {
                LocalDomain = d.LocalDomain,
                ExternalDomain = d.CustomDomain ?? "",
                CertFile = d.AcmeCertName ?? ""
            }));
    }

    /// <summary>
    /// Only the auth token and domains reach the ngrok model; the server address and port are not
    /// copied.
    /// </summary>
    public static void ApplyToNgrokModel(NgrokConfigModel model, TunnelMergedConfig merged)
    {
        model.AuthToken = merged.AuthToken;
        model.NgrokDomainInfoList = new System.Collections.ObjectModel.ObservableCollection<NgrokDomainInfo>(
            merged.Websites.Select(d => new NgrokDomainInfo
            {
                LocalDomain = d.LocalDomain,
                ExternalDomain = d.CustomDomain ?? ""
            }));
    }

    public static bool IsUnsetTunnelId(string? tunnelId)
    {
        return string.IsNullOrEmpty(tunnelId)
            || tunnelId == CloudflaredPlaceholderTunnelId;
    }

    /// <summary>
    /// Cloudflared takes the tunnel id and primary domain but no auth token.
    /// </summary>
    public static void ApplyToCloudflaredModel(CloudflaredConfigModel model, TunnelMergedConfig merged)
    {
        model.TunnelId = merged.TunnelId;
        model.PrimaryDomain = merged.PrimaryDomain;
        model.CloudflaredTunnelDomainList = new System.Collections.ObjectModel.ObservableCollection<CloudflaredTunnelDomainInfo>(
            merged.Websites.Select(d => new CloudflaredTunnelDomainInfo
            {
                SubDomain = d.SubDomain ?? "",
                LocalDomain = d.LocalDomain
            }));
    }

    public static void ApplyToPinggyModel(PinggyConfigModel model, TunnelMergedConfig merged)
    {
        model.AuthToken = merged.AuthToken;
        model.PinggyDomainInfoList = new System.Collections.ObjectModel.ObservableCollection<PinggyDomainInfo>(
            merged.Websites.Select(d => new PinggyDomainInfo
            {
                ExternalDomain = d.CustomDomain ?? "",
                LocalDomain = d.LocalDomain
            }));
    }
}

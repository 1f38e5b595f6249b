/*
 * Applies update and delete requests for the frp, cloudflared, ngrok and pinggy tunnel tools to
 * their saved settings and generated config files. An update reads the tool's JSON model from the
 * settings database, projects it into a neutral existing config, merges the request into it with
 * BridgeTunnelMerge, writes the merged result back into the model, upserts the model and then
 * regenerates the tool's config files. Cloudflared also fetches or creates a tunnel when no ID is
 * set and may register DNS records before saving. Failures come back as result objects, not as
 * exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;
using VelraNo.ViewModels;
namespace VelraNo.Services.Bridge;
public static class BridgeTunnelWriteService
{
    /// <summary>
    /// When assigned, this delegate is called in place of
    /// BridgeCloudflaredTunnelService.RegisterDomainsForDNSAsync. It receives the tunnel name and
    /// the merged domain list, and returns a primary domain or an empty value.
    /// </summary>
    internal static Func<string, CloudflaredTunnelDomainInfo[], Task<string>> RegisterDomainsForDnsOverride;
    /// <summary>
    /// Decides from the existing tunnel ID, not the merged one. For example, a request with
    /// Websites set to null is true only if the saved tunnel ID counts as unset. Any non-null
    /// Websites list, even an empty one, is always true.
    /// </summary>
    internal static bool ShouldRegisterDns(string existingTunnelId, TunnelUpdateRequest request)
    {
        return request.Websites != null || BridgeTunnelMerge.IsUnsetTunnelId(existingTunnelId);
    }
    /// <summary>
    /// The tool name is matched case-insensitively. Any exception from a handler becomes a Fail
    /// result carrying its message. A null Tool throws inside the try block, so it also ends up as
    /// Fail.
    /// </summary>
    public static async Task<TunnelUpdateResult> UpdateAsync(TunnelUpdateRequest request)
    {
        try
        {
            switch (request.Tool.ToLowerInvariant())
            {
                case "frp":
                    await UpdateFrpAsync(request);
                    break;
                case "cloudflared":
                    await UpdateCloudflaredAsync(request);
                    break;
                case "ngrok":
                    await UpdateNgrokAsync(request);
                    break;
                case "pinggy":
                    await UpdatePinggyAsync(request);
                    break;
                default:
                    return TunnelUpdateResult.Fail("不支持的 Tool: " + request.Tool);
            }
            return TunnelUpdateResult.Ok;
        }
        catch (Exception ex)
        {
            return TunnelUpdateResult.Fail(ex.Message);
        }
    }
    /// <summary>
    /// Runs on the thread pool. For an unsupported tool, SettingKeyForTool throws ArgumentException
    /// before anything is deleted, and that exception is returned as Fail.
    /// </summary>
    public static Task<TunnelDeleteResult> DeleteAsync(string tool)
    {
        return Task.Run(delegate
        {
            try
            {
                // The setting row is removed first. If a file deletion fails after this, the
                // result is Fail, but the setting is already gone.
                DatabaseHelper.DeleteSettingByKeyName(SettingKeyForTool(tool));
                var array = BridgeTunnelMerge.ConfigFilesFor(AppSettings.basePath, tool);
                // Only files that exist are deleted, so a tool that never generated its config
                // still returns Ok.
                foreach (string path in array)
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                return TunnelDeleteResult.Ok;
            }
            catch (Exception ex)
            {
                return TunnelDeleteResult.Fail(ex.Message);
            }
        });
    }
    private static string SettingKeyForTool(string tool)
    {
        return tool.ToLowerInvariant() switch
        {
            "frp" => FrpConfigViewModel.CONFIG_KEY, 
            "cloudflared" => CloudflareConfigViewModel.CONFIG_KEY, 
            "ngrok" => NgrokConfigViewModel.CONFIG_KEY, 
            "pinggy" => PinggyConfigViewModel.CONFIG_KEY, 
            _ => throw new ArgumentException("不支持的 Tool"), 
        };
    }
    /// <summary>
    /// Returns null when there is no saved value or the JSON cannot be parsed; a parse failure is
    /// also logged. Callers then start from a new default model, so a corrupt setting is
    /// overwritten on the next save.
    /// </summary>
    private static T? ReadSavedConfig<T>(string key) where T : class
    {
        string valueByName = DatabaseHelper.GetSettingValueByName(key);
        if (string.IsNullOrEmpty(valueByName))
        {
            return null;
        }
        try
        {
            return JsonSerializer.Deserialize<T>(valueByName);
        }
        catch (Exception ex)
        {
            DebugLog.Log("BridgeTunnelWriteService: 解析 " + key + " 失败: " + ex.Message, "VelraNo.Services.Bridge");
            return null;
        }
    }
    private static async Task UpdateFrpAsync(TunnelUpdateRequest request)
    {
        // A missing saved server address, port or token flows into the merge unchanged. A saved
        // entry with no local domain falls back to AppSettings.basePath.
        FrpConfigModel frpConfigModel = ReadSavedConfig<FrpConfigModel>(FrpConfigViewModel.CONFIG_KEY) ?? new FrpConfigModel();
        TunnelExistingConfig existing = new TunnelExistingConfig
        {
            ServerAddr = frpConfigModel.ServerAddress,
            ServerPort = frpConfigModel.ServerPort,
            AuthToken = frpConfigModel.AuthToken,
            Websites = frpConfigModel.FrpDomainInfoList.Select((FrpDomainInfo d) => new TunnelWebsiteUpdate
            {
                LocalDomain = (d.LocalDomain ?? AppSettings.basePath),
                CustomDomain = d.ExternalDomain,
                AcmeCertName = d.CertFile
            }).ToList()
        };
        TunnelMergedConfig tunnelMergedConfig = BridgeTunnelMerge.Merge("frp", existing, request);
        BridgeTunnelMerge.ApplyToFrpModel(frpConfigModel, tunnelMergedConfig);
        // The model is persisted before the config is generated. If generation throws, the
        // database already holds the new settings.
        DatabaseHelper.UpsertSettingByKeyName(FrpConfigViewModel.CONFIG_KEY, JsonSerializer.Serialize(frpConfigModel));
        await ConfHelper.FrpConfGenerate("frp", "frp", frpConfigModel);
    }
    private static async Task UpdateCloudflaredAsync(TunnelUpdateRequest request)
    {
        CloudflaredConfigModel cloudflaredConfigModel = ReadSavedConfig<CloudflaredConfigModel>(CloudflareConfigViewModel.CONFIG_KEY) ?? new CloudflaredConfigModel();
        TunnelExistingConfig existing = new TunnelExistingConfig
        {
            TunnelId = cloudflaredConfigModel.TunnelId,
            PrimaryDomain = cloudflaredConfigModel.PrimaryDomain,
            Websites = cloudflaredConfigModel.CloudflaredTunnelDomainList.Select((CloudflaredTunnelDomainInfo d) => new TunnelWebsiteUpdate
            {
                LocalDomain = (d.LocalDomain ?? AppSettings.basePath),
                SubDomain = d.SubDomain
            }).ToList()
        };
        TunnelMergedConfig tunnelMergedConfig = BridgeTunnelMerge.Merge("cloudflared", existing, request);
        string tunnelId = tunnelMergedConfig.TunnelId;
        // When neither the saved config nor the request supplies a usable tunnel ID, the named
        // tunnel is fetched or created. The merged config is then rebuilt with that ID, keeping
        // the merged primary domain and websites.
        if (BridgeTunnelMerge.IsUnsetTunnelId(tunnelId))
        {
            string text = BridgeCloudflaredTunnelService.GetOrCreateTunnel(CloudflareConfigViewModel.CLOUDFLARED_TUNNEL_NAME);
            tunnelMergedConfig = new TunnelMergedConfig
            {
                TunnelId = text,
                PrimaryDomain = tunnelMergedConfig.PrimaryDomain,
                Websites = tunnelMergedConfig.Websites
            };
        }
        // The model is updated before DNS registration so that the registered domains are the
        // merged list, not the previously saved one.
        BridgeTunnelMerge.ApplyToCloudflaredModel(cloudflaredConfigModel, tunnelMergedConfig);
        Func<string, CloudflaredTunnelDomainInfo[], Task<string>> registerDomains = RegisterDomainsForDnsOverride ?? BridgeCloudflaredTunnelService.RegisterDomainsForDNSAsync;
        if (ShouldRegisterDns(existing.TunnelId, request))
        {
            string text2 = await registerDomains(CloudflareConfigViewModel.CLOUDFLARED_TUNNEL_NAME, cloudflaredConfigModel.CloudflaredTunnelDomainList.ToArray());
            // A null or empty return keeps the primary domain from the merge. A non-empty return
            // replaces it and is included in the save below.
            if (!string.IsNullOrEmpty(text2))
            {
                cloudflaredConfigModel.PrimaryDomain = text2;
            }
        }
        // Saving happens after DNS registration so that a changed primary domain is stored and
        // used when the config is generated.
        DatabaseHelper.UpsertSettingByKeyName(CloudflareConfigViewModel.CONFIG_KEY, JsonSerializer.Serialize(cloudflaredConfigModel));
        await ConfHelper.CloudflareConfGenerate("cloudflared", "cloudflared", cloudflaredConfigModel);
    }
    private static async Task UpdateNgrokAsync(TunnelUpdateRequest request)
    {
        // Ngrok and pinggy carry only an auth token and external domains into the merge. No server
        // or certificate fields are set for them.
        NgrokConfigModel ngrokConfigModel = ReadSavedConfig<NgrokConfigModel>(NgrokConfigViewModel.CONFIG_KEY) ?? new NgrokConfigModel();
        TunnelExistingConfig existing = new TunnelExistingConfig
        {
            AuthToken = ngrokConfigModel.AuthToken,
            Websites = ngrokConfigModel.NgrokDomainInfoList.Select((NgrokDomainInfo d) => new TunnelWebsiteUpdate
            {
                LocalDomain = (d.LocalDomain ?? AppSettings.basePath),
                CustomDomain = d.ExternalDomain
            }).ToList()
        };
        TunnelMergedConfig tunnelMergedConfig = BridgeTunnelMerge.Merge("ngrok", existing, request);
        BridgeTunnelMerge.ApplyToNgrokModel(ngrokConfigModel, tunnelMergedConfig);
        DatabaseHelper.UpsertSettingByKeyName(NgrokConfigViewModel.CONFIG_KEY, JsonSerializer.Serialize(ngrokConfigModel));
        await ConfHelper.NgrokConfGenerate("ngrok", "ngrok", ngrokConfigModel);
    }
    private static async Task UpdatePinggyAsync(TunnelUpdateRequest request)
    {
        PinggyConfigModel pinggyConfigModel = ReadSavedConfig<PinggyConfigModel>(PinggyConfigViewModel.CONFIG_KEY) ?? new PinggyConfigModel();
        TunnelExistingConfig existing = new TunnelExistingConfig
        {
            AuthToken = pinggyConfigModel.AuthToken,
            Websites = pinggyConfigModel.PinggyDomainInfoList.Select((PinggyDomainInfo d) => new TunnelWebsiteUpdate
            {
                LocalDomain = (d.LocalDomain ?? AppSettings.basePath),
                CustomDomain = d.ExternalDomain
            }).ToList()
        };
        TunnelMergedConfig tunnelMergedConfig = BridgeTunnelMerge.Merge("pinggy", existing, request);
        BridgeTunnelMerge.ApplyToPinggyModel(pinggyConfigModel, tunnelMergedConfig);
        // As with the other tools, the database upsert comes before file generation.
        DatabaseHelper.UpsertSettingByKeyName(PinggyConfigViewModel.CONFIG_KEY, JsonSerializer.Serialize(pinggyConfigModel));
        await ConfHelper.PinggyConfGenerate("pinggy", "pinggy", pinggyConfigModel);
    }
}

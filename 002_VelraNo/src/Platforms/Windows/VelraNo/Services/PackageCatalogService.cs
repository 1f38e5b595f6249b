/*
 * Fetches the available-package catalog from the API and copies download URL, file name, hash and
 * latest version onto the matching services in AppSettings. RefreshAsync returns -1 when the
 * request fails or throws, 0 when there is no service list, and otherwise the number of services
 * updated. EnsureDownloadInfoAsync finds one service by name and major version and calls
 * RefreshAsync only when its URL or file name is empty, then looks the service up again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using VelraNo.ApiClient;
using VelraNo.ApiClient.Models;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services;

public static class PackageCatalogService
{
    public static async Task<int> RefreshAsync()
    {
        try
        {
            var response = await ApiRequestManager.Shared.RequestWithSystemInfoAsync<RootPackageModel>("package/available");
            if (response == null || !response.IsSuccess || response.Data?.Packages == null)
            {
                DebugLog.Log("package/available 请求失败或返回为空", "PackageCatalogService");
                return -1;
            }

            var services = AppSettings.Instance.AllServices;
            if (services == null) return 0;

            // Packages are keyed by name ignoring case, and duplicates keep the first entry, so
            // "Nginx" and "nginx" collapse into one package.
            var byName = response.Data.Packages
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            var matched = 0;
            foreach (var svc in services)
            {
                // Services with no catalog package of the same name, or a package with no
                // versions, keep their current download fields.
                if (!byName.TryGetValue(svc.ServiceName, out var pkg)) continue;
                if (pkg.Versions == null) continue;

                // 优先精确匹配 displayName + majorVersion；再退而求其次按 majorVersion 找第一个
                var match = pkg.Versions.FirstOrDefault(v => v.DisplayName == svc.DisplayName && v.MajorVersion == svc.MajorVersion)
                         ?? pkg.Versions.FirstOrDefault(v => v.MajorVersion == svc.MajorVersion);

                // No version shares the service's major version, so nothing is overwritten for
                // this service.
                if (match == null) continue;

                svc.DownloadUrl = match.DownloadUrl;
                svc.FileName = match.FileName;
                svc.DownloadHash = match.Hash;
                // An empty catalog LatestVersion leaves the service's existing value in place,
                // while URL, file name and hash are always overwritten on a match.
                if (!string.IsNullOrEmpty(match.LatestVersion))
                {
                    svc.LatestVersion = match.LatestVersion;
                }
                matched++;
            }

            DebugLog.Log($"包目录刷新完成：为 {matched} 个内置服务回填了 DownloadUrl/FileName/Hash", "PackageCatalogService");
            return matched;
        }
        catch (Exception ex)
        {
            DebugLog.Log("刷新包目录异常: " + ex.Message, "PackageCatalogService");
            return -1;
        }
    }

    /// <summary>
    /// 用于"已安装服务缺 DownloadUrl"时的兜底：先刷一次目录，再尝试从 AppSettings 里取回下载信息。
    /// </summary>
    public static async Task<ServiceItemModel?> EnsureDownloadInfoAsync(string name, string majorVersion)
    {
        // Name matching ignores case, but the major version must match exactly.
        var svc = (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
            .FirstOrDefault(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase) && s.MajorVersion == majorVersion);

        if (svc == null) return null;

        if (string.IsNullOrEmpty(svc.DownloadUrl) || string.IsNullOrEmpty(svc.FileName))
        {
            DebugLog.Log($"{name}-{majorVersion} 下载信息缺失，尝试刷新目录");
            // The refresh result is ignored, so a failed refresh returns the service still lacking
            // its download info.
            await RefreshAsync();

            // Repeats the same lookup after the refresh, so the returned item comes from the
            // service list as it stands then.
            svc = (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
                .FirstOrDefault(s => s.ServiceName.Equals(name, StringComparison.OrdinalIgnoreCase) && s.MajorVersion == majorVersion);
        }

        return svc;
    }
}

/*
 * Builds an ordered list of diagnostic checks: administrator rights, whether the configured HTTPS
 * proxy service is installed, and one running-state check per installed, enabled service entry.
 */
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;

namespace VelraNo.Services.Bridge;

public static class BridgeDiagnosticsService
{
    public static IReadOnlyList<DiagnosticCheck> Run()
    {
        var checks = new List<DiagnosticCheck>();

        // 1. Elevation.
        var isAdmin = HostsManager.IsAdministrator();
        checks.Add(new DiagnosticCheck
        {
            Name = "VelraNoDaemon 运行中 (管理员权限)",
            Ok = isAdmin,
            Detail = isAdmin
                ? "Daemon is running with elevated privileges."
                : "Daemon is not running as administrator; hosts/system writes will fail."
        });

        // 2. TLS/CA trust channel: the configured HTTPS proxy service must be installed.
        var httpsService = DatabaseHelper.GetSettingValueByName(SettingNames.AiGatewayHttpsProxyService);
        // A missing or empty setting falls back to the Caddy value, so the name mapping below
        // always works on a non-empty string.
        if (string.IsNullOrEmpty(httpsService)) httpsService = AiChannel.HttpsProxyServiceCaddy;
        // The three known proxy values map to fixed names. Any other value is lowercased, so
        // "Traefik" becomes "traefik", and that string is used for the install lookup.
        var serviceName = httpsService == AiChannel.HttpsProxyServiceCaddy
            ? "Caddy"
            : httpsService == AiChannel.HttpsProxyServiceNginx
                ? "Nginx"
                : httpsService == AiChannel.HttpsProxyServiceApache
                    ? "Apache"
                    : httpsService.ToLowerInvariant();
        // The check passes on install state under the "stable" label, not on whether the proxy is
        // actually running.
        var tlsInstalled = DatabaseHelper.IsServiceInstalled(serviceName, "stable");
        checks.Add(new DiagnosticCheck
        {
            Name = "本地 CA 证书受系统信任 (TLS 通道)",
            Ok = tlsInstalled,
            Detail = tlsInstalled
                ? $"{serviceName} is installed — used for HTTPS interception."
                : $"{serviceName} is not installed; HTTPS interception needs it."
        });

        // 3. Per-proxy-site local backend reachability.
        foreach (var site in (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
            .Where(s => s.IsInstalled && s.IsService && s.IsEnabled))
        {
            // Status is looked up by DisplayName, while the check label shows ServiceName. Any
            // state other than Running fails, and that state's enum name becomes the detail.
            var state = ServiceManager.GetServiceStatus(site.DisplayName);
            var running = state == ServiceStatus.Running;
            checks.Add(new DiagnosticCheck
            {
                Name = "上游站点可达 (本地直连) — " + site.ServiceName,
                Ok = running,
                Detail = running ? "Running" : state.ToString()
            });
        }

        return checks;
    }
}

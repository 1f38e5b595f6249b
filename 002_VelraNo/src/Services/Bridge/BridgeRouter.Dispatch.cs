using System.Text.Json.Nodes;
using VelraNo.Services.Entitlement;

namespace VelraNo.Services.Bridge;

/// <summary>
/// The method switch: a connection must first send <see cref="BridgeMethods.Handshake"/> with the token
/// from the token file; every other call before that is refused, and so are the VIP methods without entitlement.
/// </summary>
public sealed partial class BridgeRouter
{
    public async Task<JsonRpcResponse> DispatchAsync(
        JsonRpcRequest request,
        ConnectionState state,
        Func<JsonRpcNotification, Task>? notify)
    {
        if (request.Method == BridgeMethods.Handshake)
            return HandleHandshake(request, state);
        if (!state.Authenticated)
            return Error(request, -32001, BridgeMethodSchemas.AuthErrorMessage);
        // methods listed by the entitlement gate are refused before any handler runs
        if (BridgeVIPGate.ShouldBlock(request.Method, vipEntitled()))
            return Error(request, -32005, "entitlement.required");

        return request.Method switch
        {
            BridgeMethods.Ping => Ping(request),
            BridgeMethods.ServerList => ListServices(request),
            BridgeMethods.ServerStatus => GetServiceStatus(request),
            BridgeMethods.ServerLog => ReadLog(request),
            BridgeMethods.ServerPortCheck => CheckPort(request),
            BridgeMethods.SiteList => ListWebsites(request),
            BridgeMethods.SiteGet => GetWebsite(request),
            BridgeMethods.SiteCreate => await HandleWebsiteCreate(request),
            BridgeMethods.SiteUpdate => await HandleWebsiteUpdate(request),
            BridgeMethods.SiteDelete => await HandleWebsiteDelete(request),
            BridgeMethods.SiteEnable => await HandleWebsiteEnable(request),
            BridgeMethods.Env => GetEnv(request),
            BridgeMethods.PkgList => ListInstalledPackages(request),
            BridgeMethods.PkgAvailable => ListAvailablePackages(request),
            BridgeMethods.SystemInfo => HandleSystemInfo(request),
            BridgeMethods.TunnelList => HandleTunnelList(request),
            BridgeMethods.TunnelDetail => HandleTunnelDetail(request),
            BridgeMethods.CertList => HandleCertList(request),
            BridgeMethods.CertIssue => await HandleCertificateIssueAsync(request),
            BridgeMethods.CertReissue => await HandleCertificateReissueAsync(request),
            BridgeMethods.CertDelete => await HandleCertificateDeleteAsync(request),
            BridgeMethods.BackupCreate => await HandleBackupCreateAsync(request),
            BridgeMethods.BackupRestore => await HandleBackupRestoreAsync(request),
            BridgeMethods.BackupDelete => await HandleBackupDeleteAsync(request),
            BridgeMethods.BackupSetSchedule => await HandleBackupSetScheduleAsync(request),
            BridgeMethods.HostList => HandleHostList(request),
            BridgeMethods.HostUpsert => HandleHostUpsert(request),
            BridgeMethods.HostDelete => HandleHostDelete(request),
            BridgeMethods.Diagnostics => HandleRuntimeDiagnostics(request),
            BridgeMethods.OllamaModelList => HandleOllamaModelList(request),
            BridgeMethods.BackupList => HandleBackupList(request),
            BridgeMethods.BackupScheduleGet => HandleBackupScheduleGet(request),
            BridgeMethods.ConfigRead => HandleRuntimeConfigRead(request),
            BridgeMethods.SubscriptionGet => HandleSubscriptionGet(request),
            BridgeMethods.ServiceStart => await ServiceControl(request, true),
            BridgeMethods.ServiceStop => await ServiceControl(request, false),
            BridgeMethods.ServerStart => await HandleServiceActionAsync(request, "start"),
            BridgeMethods.ServerStop => await HandleServiceActionAsync(request, "stop"),
            BridgeMethods.ServerRestart => await HandleServiceActionAsync(request, "restart"),
            BridgeMethods.PkgUninstall => await HandleUninstallPackageAsync(request),
            BridgeMethods.SystemMetrics => await HandleSystemMetricsAsync(request),
            BridgeMethods.TunnelUpdate => await HandleUpdateTunnelAsync(request),
            BridgeMethods.TunnelDelete => await HandleDeleteTunnelAsync(request),
            BridgeMethods.VersionSwitch => await HandleSwitchVersionAsync(request),
            BridgeMethods.ConfigWrite => await HandleConfigWriteAsync(request),
            BridgeMethods.DatabaseCreate => await HandleDatabaseCreateAsync(request),
            BridgeMethods.DatabaseList => await HandleDatabaseListAsync(request),
            BridgeMethods.DatabasePasswordReset => await HandleDatabasePasswordResetAsync(request),
            BridgeMethods.DatabasePasswordSet => await HandleDatabasePasswordSetAsync(request),
            BridgeMethods.OllamaModelRemove => await HandleOllamaModelRemoveAsync(request),
            BridgeMethods.PkgEnable => await HandlePackageEnableAsync(request, true),
            BridgeMethods.PkgDisable => await HandlePackageEnableAsync(request, false),
            BridgeMethods.PkgInstall => await HandlePackageInstallAsync(request, notify),
            _ => Error(request, -32601, "method not found: " + request.Method)
        };
    }

    // timestamps on the wire: ISO 8601, UTC
    private static string Iso(DateTime value) => value.ToUniversalTime().ToString("o");

    private static JsonObject StrMap(IReadOnlyDictionary<string, object> values)
    {
        var map = new JsonObject();
        foreach (var (key, value) in values) map[key] = ToJsonNode(value);
        return map;
    }

    // the runtimes whose current version version.switch sets (VersionSwitchService's settings keys)
    private static readonly string[] VersionSwitchServiceKeys =
        [PackageConstants.PHP, PackageConstants.NodeJS, PackageConstants.Python, PackageConstants.Ruby, PackageConstants.Java];

    // the engines DatabaseService reaches (database.*)
    private static readonly string[] AvailableDatabaseEngineNames = ["mariadb", "mysql", "postgresql"];

    // tunnel.delete names its tool as "id" (or "tunnelId")
    private static bool TryReadTunnelId(JsonRpcRequest request, out string id, out string? error)
    {
        id = ReadNullableOptionalString(request, "id") ?? ReadNullableOptionalString(request, "tunnelId") ?? string.Empty;
        error = BridgeTunnelMerge.IsKnownTool(id) ? null : BridgeMethodSchemas.TunnelUnknownToolPrefix + id;
        return error == null;
    }

    // an empty filter matches every category
    private static bool MatchesCategory(string? category, string? filter) =>
        string.IsNullOrEmpty(filter) || string.Equals(category, filter, StringComparison.OrdinalIgnoreCase);
}

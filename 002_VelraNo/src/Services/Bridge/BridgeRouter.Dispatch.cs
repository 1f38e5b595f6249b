using System.Text.Json.Nodes;

namespace VelraNo.Services.Bridge;

/// <summary>
/// The method switch: a connection must first send <see cref="BridgeMethods.Handshake"/> with the token
/// from the token file; every other call before that is refused.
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

        return request.Method switch
        {
            BridgeMethods.Ping => Ping(request),
            BridgeMethods.ServerList => ListServices(request),
            BridgeMethods.ServerStatus => GetServiceStatus(request),
            BridgeMethods.ServerLog => ReadLog(request),
            BridgeMethods.ServerPortCheck => CheckPort(request),
            BridgeMethods.SiteList => ListWebsites(request),
            BridgeMethods.SiteGet => GetWebsite(request),
            BridgeMethods.Env => GetEnv(request),
            BridgeMethods.PkgList => ListInstalledPackages(request),
            BridgeMethods.PkgAvailable => ListAvailablePackages(request),
            BridgeMethods.SystemInfo => HandleSystemInfo(request),
            BridgeMethods.TunnelList => HandleTunnelList(request),
            BridgeMethods.TunnelDetail => HandleTunnelDetail(request),
            BridgeMethods.CertList => HandleCertList(request),
            BridgeMethods.CertIssue => await HandleCertIssue(request),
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

    // an empty filter matches every category
    private static bool MatchesCategory(string? category, string? filter) =>
        string.IsNullOrEmpty(filter) || string.Equals(category, filter, StringComparison.OrdinalIgnoreCase);
}

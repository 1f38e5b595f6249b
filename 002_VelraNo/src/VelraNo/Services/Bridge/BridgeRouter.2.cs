/*
 * Dispatches one JSON-RPC request from a client session to its handler and returns the handler's
 * response or an error response. Checks run in a fixed order: the ping method first, then session
 * authentication, then the entitlement gate, and only then the method-name switch. Every outcome
 * is a JsonRpcResponse built either by a Handle_ method or by ErrorResponse, so callers never get
 * a null result for a recognised path.
 */
using System.Text.Json;
using VelraNo.Services.Bridge.Methods;
using VelraNo.Services.Entitlement;

namespace VelraNo.Services.Bridge;

/// <summary>
/// Routes JSON-RPC requests from the client to the appropriate handler.
/// </summary>
public sealed partial class BridgeRouter
{
    /// <summary>
    /// Takes the request and its session and returns the response to send back. Of all the
    /// handlers, only the component install receives the cancellation token, so cancelling affects
    /// only that call once dispatch has begun.
    /// </summary>
    public async Task<JsonRpcResponse> RouteAsync(
        JsonRpcRequest request,
        ClientSession session,
        CancellationToken cancellationToken)
    {
        // The ping is matched before the authentication check, so it is the one method a session
        // that is not yet authenticated can reach.
        if (request.Method == BridgeMethodNames.AuthPing)
            return Handle_AuthPing(request, session);

        // Because this check comes before both the entitlement gate and the switch, an
        // unauthenticated session always gets this same error for any method name other than the
        // ping. That includes unknown and removed names.
        if (!session.Authenticated)
        {
            // -32001 falls in the range JSON-RPC 2.0 sets aside for server-defined errors. The
            // reason string is what tells the client why the call was refused.
            return ErrorResponse(
                request,
                -32001,
                "bridge.not_authenticated",
                null);
        }

        // Methods listed by the entitlement gate are refused before any handler runs.
        if (BridgeVIPGate.ShouldBlock(request.Method, _isEntitlementLocked()))
        {
            // -32005 is also a server-defined code. The entitlement state is read on each call
            // through _isEntitlementLocked(), not cached here, so a change takes effect on the
            // next request.
            return ErrorResponse(request, -32005, "entitlement.required", null);
        }

        // Handlers that return tasks are awaited inside their switch arm, and the rest return
        // directly. Start, stop and restart share one handler that takes the action as a string,
        // while enable and disable share one that takes a bool. Retired names still get a case, so
        // they return -32601 with "bridge.method_removed", while unmatched names reach the default
        // arm and get the same code with "bridge.unknown_method". That lets a client tell the two
        // apart.
        return request.Method switch
        {
            BridgeMethodNames.WindowBounce => Handle_window_bounce(request),
            BridgeMethodNames.ServiceList => Handle_service_list(request),
            BridgeMethodNames.ServiceStatus => Handle_service_status(request),
            BridgeMethodNames.ServiceStart => await Handle_service_control(request, "start"),
            BridgeMethodNames.ServiceStop => await Handle_service_control(request, "stop"),
            BridgeMethodNames.ServiceRestart => await Handle_service_control(request, "restart"),
            BridgeMethodNames.WindowReposition => Handle_window_reposition(request),
            BridgeMethodNames.WindowSaveMainWindowLayout => Handle_window_saveMainWindowLayout(request),
            BridgeMethodNames.WindowMinimizeToDock => Handle_window_minimizeToDock(request),
            BridgeMethodNames.WindowRestoreFromDock => Handle_window_restoreFromDock(request),
            BridgeMethodNames.SystemGetStartAtLogin => await Handle_system_getStartAtLogin(request),
            BridgeMethodNames.SystemSetStartAtLogin => await Handle_system_setStartAtLogin(request),
            BridgeMethodNames.VersionGetLatest => await Handle_version_getLatest(request),
            BridgeMethodNames.RuntimeSwitch => await Handle_runtime_switch(request),
            BridgeMethodNames.ModuleInstallComponent => await Handle_module_installComponent(request, cancellationToken),
            BridgeMethodNames.StateHasAnyInstances => Handle_state_hasAnyInstances(request),
            BridgeMethodNames.ProfileGetProfileDir => Handle_profile_getProfileDir(request),
            BridgeMethodNames.ClientExit => Handle_client_exit(request),
            BridgeMethodNames.TunnelEnable => await Handle_tunnel_enable(request),
            BridgeMethodNames.ProfileInfo => Handle_profile_info(request),
            BridgeMethodNames.ProfileGetTheme => Handle_profile_getTheme(request),
            BridgeMethodNames.ProfileSetTheme => Handle_profile_setTheme(request),
            BridgeMethodNames.AccountGetInfo => Handle_account_getInfo(request),
            BridgeMethodNames.StateNoApp => Handle_state_noApp(request),
            BridgeMethodNames.ClientGetHostInfo => Handle_client_getHostInfo(request),
            BridgeMethodNames.StateGetMode => Handle_state_getMode(request),
            BridgeMethodNames.StateSetMode => Handle_state_setMode(request),
            BridgeMethodNames.StateHome => Handle_state_home(request),
            BridgeMethodNames.WindowToFront => await Handle_window_toFront(request),
            BridgeMethodNames.ServiceEnable => await Handle_service_setEnabled(request, true),
            BridgeMethodNames.ServiceDisable => await Handle_service_setEnabled(request, false),
            BridgeMethodNames.GetLatestVersionInfo => await Handle_getLatestVersionInfo(request),
            BridgeMethodNames.CheckOrUpdateLatestVersion => await Handle_checkOrUpdateLatestVersion(request),
            BridgeMethodNames.ConfigGetAll => await Handle_config_getAll(request),
            BridgeMethodNames.ConfigOpenPath => await Handle_config_openPath(request),
            BridgeMethodNames.StateFailed => Handle_state_failed(request),
            BridgeMethodNames.ModuleListComponents => await Handle_module_listComponents(request),
            BridgeMethodNames.ModuleUninstallComponent => await Handle_module_uninstallComponent(request),
            BridgeMethodNames.RuntimeDownload => await Handle_runtime_download(request),
            BridgeMethodNames.ViewDomain => await Handle_view_domain(request),
            BridgeMethodNames.UsageExport => Handle_usage_export(request),
            BridgeMethodNames.RuntimeGetPort => await Handle_runtime_getPort(request),
            BridgeMethodNames.DatabaseExport => await Handle_database_export(request),
            BridgeMethodNames.DomainCreateDomain => await Handle_domain_createDomain(request),
            BridgeMethodNames.StateStarting => await Handle_state_starting(request),
            BridgeMethodNames.DomainDeleteDomain => await Handle_domain_deleteDomain(request),
            BridgeMethodNames.SnapshotCreate => await Handle_snapshot_create(request),
            BridgeMethodNames.ViewService => ErrorResponse(
                request,
                -32601,
                "bridge.method_removed",
                null),
            BridgeMethodNames.StatePopoverMask or BridgeMethodNames.StateColimaState => ErrorResponse(
                request,
                -32601,
                "bridge.method_removed",
                null),
            BridgeMethodNames.HostsGetInfo => Handle_hosts_getInfo(request),
            BridgeMethodNames.TunnelGetState => Handle_tunnel_getState(request),
            BridgeMethodNames.StateRunning => await Handle_state_running(request),
            BridgeMethodNames.SnapshotGetAll => await Handle_snapshot_getAll(request),
            _ => ErrorResponse(
                request,
                -32601,
                "bridge.unknown_method",
                null),
        };
    }
}

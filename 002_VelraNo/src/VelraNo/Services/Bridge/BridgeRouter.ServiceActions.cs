/*
 * Handles JSON-RPC requests that uninstall packages, run service actions, read system metrics,
 * delete or update tunnels and switch runtime versions. Each handler validates its params before
 * calling the shared data layer, then turns the result into a success object or an Error with a
 * numeric code: -32004 for missing or bad params, -32002 for an unknown package or service, -32003
 * for failures the data layer reports or throws, and -32006 for a timed-out service action.
 * Uninstall, tunnel delete and tunnel update call TryConfirm only after validation and before any
 * change, returning its denial response when the gate does not proceed.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace VelraNo.Services.Bridge;

public sealed partial class BridgeRouter
{
    private async Task<JsonRpcResponse> HandleUninstallPackageAsync(JsonRpcRequest req)
    {
        var key = ReadNullableOptionalString(req, "key");
        if (string.IsNullOrEmpty(key))
            return Error(req, -32004, BridgeMessages.KeyRequired(), null);
        // The key is matched against the installed list ignoring case before confirmation is
        // requested, so an unknown package fails with -32002 without a confirmation step.
        var catalog = data.ListInstalledPackages();
        if (!catalog.Any(r => string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase)))
            return Error(req, -32002, BridgeMessages.PackageNotInstalled() + key, null);
        var writeCheck = TryConfirm(req, req.Method, out var writeDenied);
        if (writeCheck != Gate.Proceed) return writeDenied!;

        var result = await data.UninstallPackageAsync(key);
        switch (result.Status)
        {
            case PackageUninstallStatus.Ok:
                return JsonRpcResponse.Success(req.Id, new JsonObject
                {
                    ["key"] = key,
                    ["removed"] = result.Removed,
                });
            // The uninstall call can still report NotFound, and it is mapped to the same error as
            // the check above.
            case PackageUninstallStatus.NotFound:
                return Error(req, -32002, BridgeMessages.PackageNotInstalled() + key, null);
            case PackageUninstallStatus.Running:
                return Error(req, -32003, BridgeMessages.PackageRequiresStoppedPrefix() + key, null);
            // Any other status reports a generic failure and passes the data layer's detail as
            // error data.
            default:
                return Error(req, -32003, BridgeMessages.PackageUninstallFailed(), result.Detail);
        }
    }

    private async Task<JsonRpcResponse> HandleServiceActionAsync(JsonRpcRequest req, string action)
    {
        var name = ReadNullableOptionalString(req, "key");
        if (string.IsNullOrEmpty(name))
            return Error(req, -32004, BridgeMessages.KeyRequired(), null);
        var version = ReadNullableOptionalString(req, "version");

        // The requested version may be null; the resolver uses it with the default major version
        // to pick a record, or reports that the name or version is unknown, or that a version must
        // be given.
        var defaultVersion = data.GetDefaultMajorVersion(name);
        BridgeServiceMapper.ServiceResolveOutcome outcome;
        ServiceRecord? match;
        (outcome, match) = BridgeServiceMapper.ResolveForAction(
            data.ListServices(), name, version, defaultVersion);
        switch (outcome)
        {
            case BridgeServiceMapper.ServiceResolveOutcome.NotFound:
                return Error(req, -32002, BridgeMessages.ServiceNotFound() + name, null);
            case BridgeServiceMapper.ServiceResolveOutcome.VersionNotFound:
                return Error(req, -32004, BridgeMessages.VersionNotFound() + name + BridgeMessages.VersionSeparator() + version, null);
            case BridgeServiceMapper.ServiceResolveOutcome.VersionRequired:
                return Error(req, -32004, BridgeMessages.VersionRequiredForServicePrefix() + name + BridgeMessages.VersionRequiredForServiceSuffix(), null);
            // Any other outcome leaves match set, which the call below relies on through the
            // null-forgiving operator.
            default:
                break;
        }

        ServiceActionResult actionResult;
        try
        {
            var start = data.RunServiceActionAsync(match!.DisplayName, action);
            var timeout = operationTimeout;
            // WhenAny races the action against a delay of operationTimeout without cancelling the
            // loser, so on timeout the action may still finish after -32006 is returned; a
            // 30-second timeout shows as "30" in the message.
            var finished = await Task.WhenAny(start, Task.Delay(timeout));
            if (!ReferenceEquals(finished, start))
            {
                return Error(req, -32006, BridgeMessages.ServiceActionTimedOutPrefix()
                    + timeout.TotalSeconds.ToString(JsonInvariant.NumberFormat)
                    + BridgeMessages.ServiceActionTimedOutSuffix(), null);
            }
            // The task has already completed here, so awaiting it returns its result at once or
            // rethrows its exception into the catch below.
            actionResult = await start;
        }
        catch (Exception ex)
        {
            return Error(req, -32003, BridgeMessages.ServiceActionFailed(), ex.Message);
        }

        if (!actionResult.Ok)
        {
            return Error(req, -32003, BridgeMessages.ServiceActionFailed(), actionResult.Detail);
        }
        // The status in the response is read again after the action succeeds, rather than taken
        // from the action result.
        var live = data.GetServiceLiveStatus(match);
        var okResponse = new JsonObject
        {
            ["ok"] = true,
            ["status"] = BridgeServiceMapper.ToWire(live.Status),
        };
        // The detail field is added only when the action returned one.
        if (actionResult.Detail != null)
            okResponse["detail"] = actionResult.Detail;
        return JsonRpcResponse.Success(req.Id, okResponse);
    }

    private async Task<JsonRpcResponse> HandleSystemMetricsAsync(JsonRpcRequest req)
    {
        int? samples = null;
        int? intervalMs = null;
        // A parameter is parsed only when present and non-null; a value that is present but not an
        // integer is rejected with -32004.
        if (req.Params?["samples"] is not null)
        {
            samples = ReadNullableOptionalInt(req, "samples");
            if (!samples.HasValue)
                return Error(req, -32004, BridgeMessages.MetricsSamplesMustBeInt(), null);
        }
        if (req.Params?["intervalMs"] is not null)
        {
            intervalMs = ReadNullableOptionalInt(req, "intervalMs");
            if (!intervalMs.HasValue)
                return Error(req, -32004, BridgeMessages.MetricsIntervalMustBeInt(), null);
        }

        try
        {
            // Only whether each value is positive is passed on: samples=5 with intervalMs absent
            // requests history but no network data, and zero or negative values turn both off.
            var payload = await data.GetSystemMetricsAsync(
                includeHistory: (samples ?? 0) > 0,
                includeNetwork: (intervalMs ?? 0) > 0);
            return JsonRpcResponse.Success(req.Id, payload);
        }
        catch (Exception ex)
        {
            return Error(req, -32003, BridgeMessages.MetricsFetchFailed(), ex.Message);
        }
    }

    private async Task<JsonRpcResponse> HandleDeleteTunnelAsync(JsonRpcRequest req)
    {
        if (!TryReadTunnelId(req, out var routeTunnelId, out var invalidReason))
            return Error(req, -32004, invalidReason!, null);
        // A null params object counts as empty. Any key other than id, tunnelId and the confirm
        // token is rejected, naming the first one found; id errors from the check above come
        // first.
        foreach (var kv in req.Params ?? new JsonObject())
        {
            if (kv.Key == "id" || kv.Key == "tunnelId" || kv.Key == BridgeMethods.ConfirmTokenKey) continue;
            return Error(req, -32004, BridgeMessages.TunnelUnknownParamPrefix() + kv.Key, null);
        }
        var writeCheck = TryConfirm(req, req.Method, out var writeDenied);
        if (writeCheck != Gate.Proceed) return writeDenied!;
        var deleteResult = await data.DeleteTunnelAsync(routeTunnelId);
        return deleteResult.Success
            ? JsonRpcResponse.Success(req.Id, new JsonObject { ["id"] = routeTunnelId, ["deleted"] = true })
            : Error(req, -32003, BridgeMessages.TunnelDeleteFailed(), deleteResult.Detail);
    }

    /// <summary>
    /// Parse errors are returned before confirmation is requested, and a successful update always
    /// reports restarting as true.
    /// </summary>
    private async Task<JsonRpcResponse> HandleUpdateTunnelAsync(JsonRpcRequest req)
    {
        if (!TryParseTunnelUpdate(req, out var updateRequest, out var invalidReason))
            return Error(req, -32004, invalidReason!, null);
        var updateCheck = TryConfirm(req, req.Method, out var updateDenied);
        if (updateCheck != Gate.Proceed) return updateDenied!;
        var updateResult = await data.UpdateTunnelAsync(updateRequest);
        return updateResult.Success
            ? JsonRpcResponse.Success(req.Id, new JsonObject { ["ok"] = true, ["restarting"] = true })
            : Error(req, -32003, BridgeMessages.TunnelUpdateFailed(), updateResult.Detail);
    }

    private async Task<JsonRpcResponse> HandleSwitchVersionAsync(JsonRpcRequest req)
    {
        var serviceKey = ReadNullableOptionalString(req, "service");
        var version = ReadNullableOptionalString(req, "version");
        // The service key must be one of VersionSwitchServiceKeys ignoring case, and it is checked
        // before the version, so a request missing both gets the service key error.
        if (string.IsNullOrEmpty(serviceKey) || !VersionSwitchServiceKeys.Contains(serviceKey, StringComparer.OrdinalIgnoreCase))
            return Error(req, -32004, BridgeMessages.ServiceKeyInvalid(), null);
        if (string.IsNullOrEmpty(version))
            return Error(req, -32004, BridgeMessages.VersionRequired(), null);
        // The key is passed in lower case, while the NotInstalled message below uses it as sent.
        var result = await data.SwitchVersionAsync(serviceKey.ToLowerInvariant(), version);
        switch (result.Status)
        {
            case VersionSwitchStatus.Ok:
                return JsonRpcResponse.Success(req.Id, new JsonObject { ["ok"] = true });
            case VersionSwitchStatus.NotInstalled:
                return Error(req, -32003, BridgeMessages.VersionSwitchInvalidKeyPrefix() + serviceKey + BridgeMessages.VersionSwitchInvalidKeySuffix() + version, null);
            default:
                return Error(req, -32003, BridgeMessages.VersionSwitchFailed(), result.Detail);
        }
    }
}

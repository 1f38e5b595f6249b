using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using VelraNo.Services;
using VelraNo.Services.Pkg;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using VelraNo.Services.Onnx;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Avalonia.Platform.Storage;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform;
using Avalonia;
using Avalonia.Threading;
using AvaloniaEdit;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using Svg.Skia;

namespace VelraNo.Services.Bridge;

/// <summary>
/// JSON-RPC router dispatching UI requests to C# services.
/// </summary>
public sealed partial class BridgeRouter
{
    private async Task<JsonRpcResponse> HandleConfigWriteAsync(JsonRpcRequest req)
    {
        var service = GetString(req, "service");
        if (string.IsNullOrEmpty(service))
        {
            return Error(req, -32004, "invalid_payload");
        }

        if (req.Params?["fields"] is not JsonObject fieldsObj)
        {
            return Error(req, -32004, "invalid_payload");
        }

        var reason = GetString(req, "reason");
        if (EnsureStarted(req, "modules", out var routeError) != RouteCheck.Passed)
        {
            return routeError;
        }

        var fields = new Dictionary<string, JsonNode?>();
        foreach (var kvp in fieldsObj)
        {
            fields[kvp.Key] = kvp.Value;
        }

        var result = await _host.WriteServiceConfigAsync(service, reason, fields)
            .ConfigureAwait(false);

        if (!result.Success)
        {
            var kind = result.IsRejected ? -32004 : -32003;
            return Error(req, kind, result.Detail ?? "config_write_failed");
        }

        return JsonRpcResponse.Success(req.Id, new JsonObject
        {
            ["ok"] = true,
            ["needsRestart"] = result.NeedsRestart,
        });
    }

    private async Task<JsonRpcResponse> HandleDatabaseCreateAsync(JsonRpcRequest req)
    {
        var engine = GetString(req, "engine");
        var database = GetString(req, "database");
        var owner = GetString(req, "owner");
        var password = GetString(req, "password");

        if (string.IsNullOrEmpty(engine) || !AvailableDatabaseEngineNames.Contains(engine, StringComparer.OrdinalIgnoreCase))
        {
            return Error(req, -32004, "invalid_payload");
        }

        if (!DatabaseIdentifierValidator.IsValidIdentifier(database))
        {
            return Error(req, -32004, "invalid_database_name");
        }

        if (owner != null && !DatabaseIdentifierValidator.IsValidIdentifier(owner))
        {
            return Error(req, -32004, "invalid_owner_name");
        }

        if (!DatabaseIdentifierValidator.IsSafePassword(password))
        {
            return Error(req, -32004, "invalid_password");
        }

        var result = await _host.CreateDatabaseAsync(engine.ToLowerInvariant(), database!, owner, password!)
            .ConfigureAwait(false);

        return result.Success
            ? JsonRpcResponse.Success(req.Id, new JsonObject { ["ok"] = true })
            : Error(req, -32003, "database_create_failed", result.Detail);
    }

    private async Task<JsonRpcResponse> HandleDatabaseListAsync(JsonRpcRequest req)
    {
        var engine = GetString(req, "engine");
        if (string.IsNullOrEmpty(engine) || !AvailableDatabaseEngineNames.Contains(engine, StringComparer.OrdinalIgnoreCase))
        {
            return Error(req, -32004, "invalid_payload");
        }

        var result = await _host.ListDatabasesAsync(engine.ToLowerInvariant()).ConfigureAwait(false);
        if (!result.Success)
        {
            return Error(req, -32003, "database_list_failed", result.Detail);
        }

        var names = new JsonArray();
        foreach (var n in result.Names)
        {
            names.Add(new JsonObject { ["name"] = n });
        }
        return JsonRpcResponse.Success(req.Id, new JsonObject { ["databases"] = names });
    }

    private async Task<JsonRpcResponse> HandleDatabasePasswordResetAsync(JsonRpcRequest req)
    {
        var engine = GetString(req, "engine");
        if (string.IsNullOrEmpty(engine) || !AvailableDatabaseEngineNames.Contains(engine, StringComparer.OrdinalIgnoreCase))
        {
            return Error(req, -32004, "invalid_payload");
        }

        if (EnsureStarted(req, "services", out var routeError) != RouteCheck.Passed)
        {
            return routeError;
        }

        var result = await _host.ResetDatabasePasswordAsync(engine!.ToLowerInvariant()).ConfigureAwait(false);
        return result.Success
            ? JsonRpcResponse.Success(req.Id, new JsonObject
            {
                ["engine"] = engine!.ToLowerInvariant(),
                ["ok"] = true,
                ["password"] = "password",
            })
            : Error(req, -32003, "database_password_reset_failed", result.Detail);
    }

    private async Task<JsonRpcResponse> HandleDatabasePasswordSetAsync(JsonRpcRequest req)
    {
        var engine = GetString(req, "engine");
        var password = GetString(req, "password");
        if (string.IsNullOrEmpty(engine) || !AvailableDatabaseEngineNames.Contains(engine, StringComparer.OrdinalIgnoreCase))
        {
            return Error(req, -32004, "invalid_payload");
        }

        if (string.IsNullOrEmpty(password) || !DatabaseIdentifierValidator.IsSafePassword(password))
        {
            return Error(req, -32004, "invalid_password");
        }

        if (EnsureStarted(req, "set", out var routeError) != RouteCheck.Passed)
        {
            return routeError;
        }

        var result = await _host.SetDatabasePasswordAsync(engine!.ToLowerInvariant(), password!).ConfigureAwait(false);
        return result.Success
            ? JsonRpcResponse.Success(req.Id, new JsonObject
            {
                ["engine"] = engine!.ToLowerInvariant(),
                ["user"] = "root",
                ["ok"] = true,
            })
            : Error(req, -32003, "database_password_set_failed", result.Detail);
    }

    private async Task<JsonRpcResponse> HandleOllamaModelRemoveAsync(JsonRpcRequest req)
    {
        var service = GetString(req, "service");
        var modelName = GetString(req, "name");
        if (string.IsNullOrEmpty(service) || string.IsNullOrEmpty(modelName))
        {
            return Error(req, -32004, "invalid_payload");
        }

        var registered = _host.ListOllamaModels() ?? new List<OllamaModelRecord>();
        if (!registered.Any(r =>
                string.Equals(r.Service, service, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(r.Name, modelName, StringComparison.Ordinal)))
        {
            return Error(req, -32002, "unknown_ollama_model: " + service + "/" + modelName);
        }

        if (EnsureStarted(req, "module", out var routeError) != RouteCheck.Passed)
        {
            return routeError;
        }

        var result = await _host.RemoveOllamaModelAsync(service, modelName).ConfigureAwait(false);
        return result.Success
            ? JsonRpcResponse.Success(req.Id, new JsonObject
            {
                ["service"] = service,
                ["name"] = modelName,
                ["removed"] = true,
            })
            : Error(req, -32003, "ollama_model_remove_failed", result.Detail);
    }

    private async Task<JsonRpcResponse> HandlePackageEnableAsync(JsonRpcRequest req, bool targetEnabled)
    {
        var name = GetString(req, "name");
        if (string.IsNullOrEmpty(name))
        {
            return Error(req, -32004, "invalid_payload");
        }

        var result = targetEnabled
            ? await _host.EnablePackageAsync(name).ConfigureAwait(false)
            : await _host.DisablePackageAsync(name).ConfigureAwait(false);

        switch (result.Status)
        {
            case PackageEnableStatus.Ok:
                return JsonRpcResponse.Success(req.Id, new JsonObject
                {
                    ["name"] = name,
                    ["enabled"] = result.Enabled,
                    ["pathInjected"] = result.PathInjected,
                });

            case PackageEnableStatus.NotFound:
                return Error(req, -32002, "unknown_package: " + name);

            case PackageEnableStatus.Conflict:
                return Error(req, -32003, "package_conflict", result.Detail);

            default:
                return Error(req, -32003,
                    targetEnabled ? "package_enable_failed" : "package_disable_failed",
                    result.Detail);
        }
    }

    private async Task<JsonRpcResponse> HandlePackageInstallAsync(JsonRpcRequest req, Func<JsonRpcNotification, Task>? write)
    {
        var section = GetString(req, "section");
        var name = GetString(req, "name");
        if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(name))
        {
            return Error(req, -32004, "invalid_payload");
        }

        var progress = new SynchronousProgress<PackageProgress>(p =>
        {
            if (write == null)
            {
                return;
            }

            var notification = new JsonRpcNotification
            {
                Method = NotificationMethods.PackageProgress,
                Params = new JsonObject
                {
                    ["id"] = p.CorrelationId,
                    ["phase"] = ((int)p.Phase).ToString(),
                    ["percent"] = p.Percent.HasValue ? (JsonNode)p.Percent.Value : null,
                    ["message"] = p.Message,
                },
            };

            _ = write(notification);
        });

        var result = await _host.InstallPackageAsync(section, name, progress)
            .ConfigureAwait(false);
        switch (result.Status)
        {
            case PackageInstallStatus.Ok:
                return JsonRpcResponse.Success(req.Id, new JsonObject { ["ok"] = true });
            case PackageInstallStatus.NotFound:
                return Error(req, -32004, "unknown_package: " + section + "/" + name);
            default:
                return Error(req, -32003, "package_install_failed", result.Detail);
        }
    }

    private async Task<JsonRpcResponse> HandlePackageUninstallAsync(JsonRpcRequest req)
    {
        var name = GetString(req, "name");
        if (string.IsNullOrEmpty(name))
        {
            return Error(req, -32004, "invalid_payload");
        }

        var routeError = EnsurePackageUninstallAllowed(req, name, out var preStatus);
        if (routeError != null)
        {
            return routeError;
        }

        PackageUninstallResult result;
        try
        {
            result = await _host.UninstallPackageAsync(name).ConfigureAwait(false);
        }
        finally
        {
            RestorePackageAfterUninstallRoute(name, preStatus);
        }

        return result.Status switch
        {
            PackageUninstallStatus.Ok => JsonRpcResponse.Success(req.Id, new JsonObject { ["ok"] = true }),
            PackageUninstallStatus.NotFound => Error(req, -32002, "unknown_package: " + name),
            PackageUninstallStatus.Conflict => Error(req, -32003, "package_conflict", result.Detail),
            _ => Error(req, -32003, "package_uninstall_failed", result.Detail),
        };
    }
}

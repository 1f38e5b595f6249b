/*
 * Handles bridge requests that write a service's configuration, create, list and set passwords on
 * databases, remove registered Ollama models, and enable, disable or install packages. Each
 * handler reads string parameters, rejects a bad payload with code -32004, then hands the work to
 * the data service and turns its result into a success object or a -32003 error carrying the
 * detail. The config write, password reset, password set and model removal handlers also pass
 * through the TryConfirm gate, and always after their own validation. Only the install handler
 * sends progress, as notifications through an optional write callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using VelraNo.Services;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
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
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.Services.Bridge;

/// <summary>
/// JSON-RPC router dispatching UI requests to C# services.
/// </summary>
public sealed partial class BridgeRouter
{
    /// <summary>
    /// Needs a non-empty "service" and a "fields" object, while "version" may be null. A malformed
    /// request returns before TryConfirm, so it never reaches the confirmation step.
    /// </summary>
    private async Task<JsonRpcResponse> HandleConfigWriteAsync(JsonRpcRequest req)
    {
        var service = ReadNullableOptionalString(req, "service");
        if (string.IsNullOrEmpty(service))
        {
            return Error(req, -32004, "invalid_payload");
        }

        if (req.Params?["fields"] is not JsonObject fieldsObj)
        {
            return Error(req, -32004, "invalid_payload");
        }

        var version = ReadNullableOptionalString(req, "version");
        // Any gate result other than Proceed ends the request with routeError as the response; the
        // null-forgiving operator relies on TryConfirm setting it in that case.
        if (TryConfirm(req, req.Method, out var routeError) != Gate.Proceed)
        {
            return routeError!;
        }

        // Flattens the JSON object into a name-to-node map for the data layer; field values may be
        // JSON null.
        var fields = new Dictionary<string, JsonNode?>();
        foreach (var kvp in fieldsObj)
        {
            fields[kvp.Key] = kvp.Value;
        }

        var result = await data.WriteServiceConfigAsync(service, version, fields)
            .ConfigureAwait(false);

        if (!result.Success)
        {
            // A rejected write is reported with the same code as a bad payload (-32004), and any
            // other failure with -32003; a missing detail falls back to "config_write_failed".
            var kind = result.IsRejected ? -32004 : -32003;
            return Error(req, kind, result.Detail ?? "config_write_failed");
        }

        return JsonRpcResponse.Success(req.Id, new JsonObject
        {
            ["ok"] = true,
            ["needsRestart"] = result.NeedsRestart,
        });
    }

    /// <summary>
    /// The engine is matched case-insensitively against AvailableDatabaseEngineNames and passed on
    /// lowercased, so "MySQL" is sent as "mysql". This handler has no confirmation gate.
    /// </summary>
    private async Task<JsonRpcResponse> HandleDatabaseCreateAsync(JsonRpcRequest req)
    {
        var engine = ReadNullableOptionalString(req, "engine");
        var database = ReadNullableOptionalString(req, "database");
        var owner = ReadNullableOptionalString(req, "owner");
        var password = ReadNullableOptionalString(req, "password");

        if (string.IsNullOrEmpty(engine) || !AvailableDatabaseEngineNames.Contains(engine, StringComparer.OrdinalIgnoreCase))
        {
            return Error(req, -32004, "invalid_payload");
        }

        if (!DatabaseIdentifierValidator.IsValidIdentifier(database))
        {
            return Error(req, -32004, "invalid_database_name");
        }

        // The owner is optional: null skips the check, but an empty string is still given to the
        // identifier validator.
        if (owner != null && !DatabaseIdentifierValidator.IsValidIdentifier(owner))
        {
            return Error(req, -32004, "invalid_owner_name");
        }

        if (!DatabaseIdentifierValidator.IsSafePassword(password))
        {
            return Error(req, -32004, "invalid_password");
        }

        // Database and password are passed with null-forgiving operators once they have gone
        // through the validator checks above.
        var result = await data.CreateDatabaseAsync(engine.ToLowerInvariant(), database!, owner, password!)
            .ConfigureAwait(false);

        return result.Success
            ? JsonRpcResponse.Success(req.Id, new JsonObject { ["ok"] = true })
            : Error(req, -32003, "database_create_failed", result.Detail);
    }

    /// <summary>
    /// Uses the same engine check as creation, and each returned name is wrapped as {"name": n}
    /// inside a "databases" array.
    /// </summary>
    private async Task<JsonRpcResponse> HandleDatabaseListAsync(JsonRpcRequest req)
    {
        var engine = ReadNullableOptionalString(req, "engine");
        if (string.IsNullOrEmpty(engine) || !AvailableDatabaseEngineNames.Contains(engine, StringComparer.OrdinalIgnoreCase))
        {
            return Error(req, -32004, "invalid_payload");
        }

        var result = await data.ListDatabasesAsync(engine.ToLowerInvariant()).ConfigureAwait(false);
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
        var engine = ReadNullableOptionalString(req, "engine");
        if (string.IsNullOrEmpty(engine) || !AvailableDatabaseEngineNames.Contains(engine, StringComparer.OrdinalIgnoreCase))
        {
            return Error(req, -32004, "invalid_payload");
        }

        // The engine is validated before confirmation, so an unknown engine fails without any
        // confirmation step.
        if (TryConfirm(req, req.Method, out var routeError) != Gate.Proceed)
        {
            return routeError!;
        }

        var result = await data.ResetDatabasePasswordAsync(engine!.ToLowerInvariant()).ConfigureAwait(false);
        // The engine is echoed back in its lowercased form rather than as the client sent it.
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
        var engine = ReadNullableOptionalString(req, "engine");
        var password = ReadNullableOptionalString(req, "password");
        if (string.IsNullOrEmpty(engine) || !AvailableDatabaseEngineNames.Contains(engine, StringComparer.OrdinalIgnoreCase))
        {
            return Error(req, -32004, "invalid_payload");
        }

        // An empty password is rejected here, before it reaches IsSafePassword, and both checks
        // run before the confirmation gate.
        if (string.IsNullOrEmpty(password) || !DatabaseIdentifierValidator.IsSafePassword(password))
        {
            return Error(req, -32004, "invalid_password");
        }

        if (TryConfirm(req, req.Method, out var routeError) != Gate.Proceed)
        {
            return routeError!;
        }

        var result = await data.SetDatabasePasswordAsync(engine!.ToLowerInvariant(), password!).ConfigureAwait(false);
        // On success the response always reports "root" as the user, whatever the request held.
        return result.Success
            ? JsonRpcResponse.Success(req.Id, new JsonObject
            {
                ["engine"] = engine!.ToLowerInvariant(),
                ["user"] = "root",
                ["ok"] = true,
            })
            : Error(req, -32003, "database_password_set_failed", result.Detail);
    }

    /// <summary>
    /// Needs both a model name and a parameter, which together identify one registered model.
    /// </summary>
    private async Task<JsonRpcResponse> HandleOllamaModelRemoveAsync(JsonRpcRequest req)
    {
        var modelName = ReadNullableOptionalString(req, "name");
        var parameter = ReadNullableOptionalString(req, "parameter");
        if (string.IsNullOrEmpty(modelName) || string.IsNullOrEmpty(parameter))
        {
            return Error(req, -32004, "invalid_payload");
        }

        // A null registry counts as empty, and both fields are compared case-insensitively; an
        // unmatched pair such as name "m" with parameter "p" returns -32002 "unknown_ollama_model:
        // m:p" before any confirmation.
        var registered = data.ListOllamaModels() ?? new List<OllamaModelRecord>();
        if (!registered.Any(r =>
                string.Equals(r.Name, modelName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(r.Parameter, parameter, StringComparison.OrdinalIgnoreCase)))
        {
            return Error(req, -32002, "unknown_ollama_model: " + modelName + ":" + parameter);
        }

        if (TryConfirm(req, req.Method, out var routeError) != Gate.Proceed)
        {
            return routeError!;
        }

        var result = await data.RemoveOllamaModelAsync(modelName, parameter).ConfigureAwait(false);
        return result.Success
            ? JsonRpcResponse.Success(req.Id, new JsonObject
            {
                ["name"] = modelName,
                ["parameter"] = parameter,
                ["removed"] = true,
            })
            : Error(req, -32003, "ollama_model_remove_failed", result.Detail);
    }

    /// <summary>
    /// One handler covers both directions: targetEnabled chooses the data call and the failure
    /// text. Any status other than Ok or NotFound becomes a -32003 error.
    /// </summary>
    private async Task<JsonRpcResponse> HandlePackageEnableAsync(JsonRpcRequest req, bool targetEnabled)
    {
        var name = ReadNullableOptionalString(req, "name");
        if (string.IsNullOrEmpty(name))
        {
            return Error(req, -32004, "invalid_payload");
        }

        var result = targetEnabled
            ? await data.EnablePackageAsync(name).ConfigureAwait(false)
            : await data.DisablePackageAsync(name).ConfigureAwait(false);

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

            default:
                return Error(req, -32003,
                    targetEnabled ? "package_enable_failed" : "package_disable_failed",
                    result.Detail);
        }
    }

    /// <summary>
    /// Needs non-empty name and version. Progress goes out only while a write callback is present;
    /// with null every report is dropped.
    /// </summary>
    private async Task<JsonRpcResponse> HandlePackageInstallAsync(JsonRpcRequest req, Func<JsonRpcNotification, Task>? write)
    {
        var name = ReadNullableOptionalString(req, "name");
        var version = ReadNullableOptionalString(req, "version");
        if (string.IsNullOrEmpty(version) || string.IsNullOrEmpty(name))
        {
            return Error(req, -32004, "invalid_payload");
        }

        // A synchronous reporter builds one PackageProgress notification per report and sends it
        // through write.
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
                    ["id"] = req.Id?.DeepClone(),
                    ["phase"] = ((int)p.Phase).ToString(),
                    ["percent"] = p.Percent.HasValue ? (JsonNode)p.Percent.Value : null,
                    ["message"] = p.Message,
                },
            };

            // The send task is discarded, not awaited, so the reporter returns without waiting for
            // the notification to go out.
            _ = write(notification);
        });

        var result = await data.InstallPackageAsync(name, version, progress)
            .ConfigureAwait(false);
        switch (result.Status)
        {
            case PackageInstallStatus.Ok:
                return JsonRpcResponse.Success(req.Id, new JsonObject { ["ok"] = true });
            case PackageInstallStatus.NotFound:
                // An unknown package here gives -32004 with name and version, for example
                // "unknown_package: x 1.0", whereas the enable handler reports a missing package
                // with -32002.
                return Error(req, -32004, "unknown_package: " + name + " " + version);
            default:
                return Error(req, -32003, "package_install_failed", result.Detail);
        }
    }
}

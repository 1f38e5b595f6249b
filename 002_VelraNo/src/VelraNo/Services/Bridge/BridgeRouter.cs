/*
 * Routes JSON-RPC requests arriving over a connection: action calls go to the service manager,
 * "bridge.hello" returns a description of the bridge, and every other method falls through to
 * command execution. The batch overload starts all requests at once and, if cancelled, returns
 * whatever responses had already finished.
 */
using System.Text.Json;
using VelraNo.Models.Config;
using VelraNo.Services.Control;

namespace VelraNo.Services.Bridge;

public sealed partial class BridgeRouter
{
    public async Task<JsonRpcResponse?> HandleAsync(
        JsonRpcRequest request,
        ConnectionState state,
        Func<JsonRpcNotification, Task> notify)
    {
        // Action calls always run, but a request without an Id is a JSON-RPC notification, so its
        // response is discarded and null is returned.
        if (request.Method == "services.callAction")
        {
            var invocationResponse = await _manager.CallActionAsync(request, state, notify);
            if (request.Id is not null)
            {
                return invocationResponse;
            }

            return null;
        }

        // The hello result describes the bridge, its commands and services, and the column layout
        // for a service table.
        return request.Method switch
        {
            "bridge.hello" => ToResultResponse(request.Id, new
            {
                name = $"{productName} 4K Bridge",
                product = productName,
                version = "7.6.4",
                connections = _manager.GetConnectionCount(),
                languages = new[] { "en", "zh-Hans" },
                commands = _commands.Select(item => new { name = item.Name, description = item.Description }).ToList(),
                backend = "avalonia-desktop",
                services = _manager.GetLifecycleCatalogMetadata(),
                columns = new[]
                {
                    new { key = "name", label = "Service", width = 190 },
                    new { key = "pid", label = "Proc ID", width = 100 },
                    new { key = "version", label = "Version", width = 132 },
                    new { key = "status", label = "Status", width = 132 },
                    new { key = "action", label = "Actions", width = 128 }
                },
                keyValues = _manager.GetKeyValueMetadata()
            }),
            _ => ExecuteCommand(request)
        };
    }

    public async Task<IReadOnlyList<JsonRpcResponse?>> HandleAsync(
        JsonRpcRequest[] requests,
        ConnectionState state,
        Func<JsonRpcNotification, Task> notify,
        CancellationToken cancellationToken)
    {
        // Every request starts immediately and shares the same state and notify callback, so
        // handlers may run concurrently; results keep the input order.
        var tasks = requests.Select(request => HandleAsync(request, state, notify)).ToArray();

        try
        {
            // Cancellation ends only this wait; handlers already running are not stopped.
            return await Task.WhenAll(tasks).WaitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            var responses = new JsonRpcResponse?[tasks.Length];
            for (var index = 0; index < tasks.Length; index++)
            {
                // Unfinished or faulted tasks leave null slots, so with three requests and the
                // second still pending the result is [r0, null, r2].
                if (!tasks[index].IsCompletedSuccessfully)
                {
                    continue;
                }

                responses[index] = await tasks[index];
            }

            return responses;
        }
    }
}

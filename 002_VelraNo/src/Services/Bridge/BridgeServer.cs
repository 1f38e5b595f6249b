/*
 * Runs a local JSON-RPC endpoint over a named pipe. Start writes a random hex token to a file only
 * the current user (and SYSTEM on Windows) can access, then launches four concurrent accept loops.
 * Each loop creates a pipe instance, waits for a client and hands the connection to a handler it
 * does not await. The handler splits incoming bytes into lines, parses each line as a request and
 * dispatches it to a router built with the same token, passing that connection's own
 * ConnectionState. Dispose cancels every loop through one shared token source and deletes the
 * token file.
 */
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using VelraNo.Utils;

namespace VelraNo.Services.Bridge;

/// <summary>
/// 本地 Pipe 服务器：
///   - Windows：<c>\\.\pipe\&lt;name&gt;</c>；owner-only ACL（拥有者 + SYSTEM）。
///   - macOS/Linux：UNIX domain socket。
///
/// 每条连接独立状态（<see cref="ConnectionState"/>），语义 = 一条连接 = 一条 bridge 会话。
/// </summary>
public sealed class BridgeServer : IDisposable
{
    private const string DefaultPipeBaseName = "velrano.bridge";

    /// <summary>The pipe the velrano-mcp binary connects to (McpBinaryStatusService probes it).</summary>
    public const string McpPipeName = "velrano-mcp-bridge";

    /// <summary>Where the app's start writes the token (readable by the user's MCP clients, deleted at exit).</summary>
    public static string DefaultTokenFilePath => Path.Combine(AppSettings.basePath, "bridge.token");

    private readonly string _pipeName;
    private readonly string _tokenFilePath;
    private readonly BridgeRouter _router;

    private CancellationTokenSource? _cts;
    private Task? _serverLoop;
    private bool _disposed;

    /// <summary>
    /// 32 random bytes rendered as 64 hex characters, fixed for the instance's lifetime and
    /// assigned before the constructor body runs, so the router at construction receives the final
    /// value.
    /// </summary>
    public string Token { get; } = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    public string PipeName => _pipeName;

    public BridgeServer(string pipeName, string tokenFilePath, IBridgeData data)
        : this(pipeName, tokenFilePath, data, vipEntitled: null) { }

    internal BridgeServer(string pipeName, string tokenFilePath, IBridgeData? data, Func<bool>? vipEntitled)
    {
        // A null or empty name falls back to the default base name.
        _pipeName = string.IsNullOrEmpty(pipeName) ? DefaultPipeBaseName : pipeName;
        _tokenFilePath = tokenFilePath;
        _router = new BridgeRouter(Token, data, null, null, vipEntitled);
    }

    public void Start()
    {
        try
        {
            // The token file is written before any listener exists; if this throws, the catch only
            // logs, no loop starts and the caller gets no exception.
            WriteTokenFile();
            _cts = new CancellationTokenSource();
            _serverLoop = Task.Run(() => RunAsync(_cts.Token));
            DebugLog.Log($"BridgeServer up · pipe=\\\\.\\pipe\\{_pipeName}", "Bridge", "Info");
        }
        catch (Exception ex)
        {
            DebugLog.Log($"BridgeServer start failed: {ex.Message}", "Bridge", "Info");
        }
    }

    private void WriteTokenFile()
    {
        var dir = Path.GetDirectoryName(_tokenFilePath);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        // On Unix the file is created empty and narrowed to owner read/write before the token goes
        // in, so the secret never sits under default permissions; Windows applies its ACL after
        // writing instead.
        if (!OperatingSystem.IsWindows())
        {
            using (File.Create(_tokenFilePath)) { }
            File.SetUnixFileMode(_tokenFilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        File.WriteAllText(_tokenFilePath, Token, new UTF8Encoding(false));
        if (OperatingSystem.IsWindows()) ApplyOwnerOnlyAcl(_tokenFilePath);
    }

    private async Task RunAsync(CancellationToken ct)
    {
        // 4 个 worker 并发监听。
        var workers = Enumerable.Range(0, 4).Select(_ => AcceptLoopAsync(ct)).ToArray();
        // Completes only once every worker has left its loop, which normally happens on
        // cancellation.
        await Task.WhenAll(workers);
    }

    private async Task AcceptLoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            NamedPipeServerStream stream;
            // Creation can fail, for example when instances run out; the worker waits 500 ms and
            // retries, and cancellation during that wait ends the worker.
            try { stream = CreatePipeStream(); }
            catch (Exception ex)
            {
                DebugLog.Log($"CreatePipeStream failed: {ex.Message}", "Bridge", "Info");
                try { await Task.Delay(500, ct); } catch (OperationCanceledException) { break; }
                continue;
            }

            try
            {
                // Cancellation disposes the unconnected instance and ends this worker; any other
                // failure discards it and loops to build a fresh one.
                await stream.WaitForConnectionAsync(ct);
            }
            catch (OperationCanceledException)
            {
                stream.Dispose();
                break;
            }
            catch
            {
                stream.Dispose();
                continue;
            }

            // Not awaited: the handler now owns and disposes the stream, and this worker
            // immediately creates the next instance for another client.
            _ = HandleConnectionAsync(stream, ct);
        }
    }

    private async Task HandleConnectionAsync(NamedPipeServerStream stream, CancellationToken ct)
    {
        var state = new ConnectionState();
        // One gate per connection, because responses and router notifications both write to the
        // same stream and must not interleave.
        var writeLock = new SemaphoreSlim(1, 1);
        var reader = new NdjsonLineBuffer();
        var buffer = new byte[4096];
        try
        {
            while (!ct.IsCancellationRequested && stream.IsConnected)
            {
                int n = await stream.ReadAsync(buffer.AsMemory(0, buffer.Length), ct);
                // A read of zero bytes means the client closed its end.
                if (n <= 0) break;

                // Only the n bytes actually read are appended. Complete lines are handled in
                // order, and each response is written before the next line is dispatched.
                foreach (var line in reader.Append(buffer[..n]))
                {
                    var resp = await DispatchLineAsync(line, state, async note =>
                        await WriteAsync(stream, writeLock, note.ToNdjsonBytes(), ct));
                    await WriteAsync(stream, writeLock, resp.ToNdjsonBytes(), ct);
                }
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            DebugLog.Log($"pipe connection error: {ex.Message}", "Bridge", "Info");
        }
        finally
        {
            // The gate and stream are released however the loop ends; stream disposal errors are
            // ignored.
            writeLock.Dispose();
            try { stream.Dispose(); } catch { }
        }
    }

    private async Task<JsonRpcResponse> DispatchLineAsync(
        string line, ConnectionState state,
        Func<JsonRpcNotification, Task> notify)
    {
        // A line that fails to parse gets an error response with a null id, because no request id
        // could be read from it.
        if (!JsonRpcRequest.TryParse(line, out var req, out var parseErr))
            return JsonRpcResponse.Failure(null, parseErr!);

        try
        {
            // A router exception becomes a -32003 error carrying the request id, so one failing
            // method does not end the connection.
            return await _router.DispatchAsync(req, state, notify);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"router method={req.Method} threw: {ex.Message}", "Bridge", "Info");
            return JsonRpcResponse.Failure(req.Id, new JsonRpcError(
                -32003,
                JsonRpcErrorKinds.VelraNoException,
                ex.Message));
        }
    }

    private NamedPipeServerStream CreatePipeStream()
    {
        if (OperatingSystem.IsWindows()) return CreateWindowsPipe();
        // Without an ACL; on Unix .NET backs this with a domain socket. The maximum instance count
        // lets each worker and each live connection hold its own instance.
        return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private NamedPipeServerStream CreateWindowsPipe()
    {
        var sec = BuildOwnerOnlyPipeSecurity();
        return NamedPipeServerStreamAcl.Create(
            _pipeName,
            PipeDirection.InOut,
            NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous,
            inBufferSize: 0,
            outBufferSize: 0,
            pipeSecurity: sec,
            inheritability: HandleInheritability.None);
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    internal static PipeSecurity BuildOwnerOnlyPipeSecurity()
    {
        var sec = new PipeSecurity();
        // Inherited rules are dropped, so the two allow rules below are the only access granted.
        sec.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);

        var currentUser = WindowsIdentity.GetCurrent().User;
        var systemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);

        sec.AddAccessRule(new PipeAccessRule(currentUser!,
            PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
        sec.AddAccessRule(new PipeAccessRule(systemSid,
            PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
        return sec;
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static void ApplyOwnerOnlyAcl(string path)
    {
        var fi = new FileInfo(path);
        var sec = new System.Security.AccessControl.FileSecurity();
        sec.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);
        var currentUser = WindowsIdentity.GetCurrent().User;
        var systemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        // Ownership is set explicitly, so the owner-only rules match whoever ran the process.
        sec.SetOwner(currentUser!);
        sec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
            currentUser!,
            System.Security.AccessControl.FileSystemRights.FullControl,
            System.Security.AccessControl.AccessControlType.Allow));
        sec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
            systemSid,
            System.Security.AccessControl.FileSystemRights.FullControl,
            System.Security.AccessControl.AccessControlType.Allow));
        fi.SetAccessControl(sec);
    }

    private static async Task WriteAsync(NamedPipeServerStream stream, SemaphoreSlim gate,
        byte[] bytes, CancellationToken ct)
    {
        // Waiting sits outside the try: if cancellation throws here, the gate was never taken and
        // Release is not called.
        await gate.WaitAsync(ct);
        try
        {
            await stream.WriteAsync(bytes, ct);
            await stream.FlushAsync(ct);
        }
        finally { gate.Release(); }
    }

    public void Dispose()
    {
        // A repeated call does nothing.
        if (_disposed) return;
        _disposed = true;
        // Cancelling stops all accept loops and active connections, since they share this token;
        // the token file is then removed so the secret does not outlive the server.
        try { _cts?.Cancel(); } catch { }
        try { if (File.Exists(_tokenFilePath)) File.Delete(_tokenFilePath); } catch { }
        try { _cts?.Dispose(); } catch { }
        DebugLog.Log("BridgeServer stopped", "Bridge", "Info");
    }
}

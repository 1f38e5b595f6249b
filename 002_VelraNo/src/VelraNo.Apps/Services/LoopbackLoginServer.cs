/*
 * Runs a one-shot HTTP listener on the loopback address to receive a single login redirect. Start
 * binds an OS-chosen port and launches ServeAsync in the background. ServeAsync accepts exactly
 * one TCP client, hands it to HandleClientAsync, and then disposes the server whatever the
 * outcome. HandleClientAsync reads the request head and accepts only a GET on /callback with a
 * query. It checks the returnedState value against State in fixed time, passes code and state to
 * the supplied callback, and answers with a 303 redirect. The cancellation source created in Start
 * bounds the whole wait by the timeout, and Port is only meaningful after Start.
 */
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNo.Services;

/// <summary>
/// 一次性 loopback HTTP 回调服务（RFC 8252 §7.3）。
///
/// 用于帐号登录：临时在 127.0.0.1:&lt;随机端口&gt; 上监听一次授权码回调。
/// 单次有效：处理完一次回调后立即关闭监听器。
/// </summary>
public sealed class LoopbackLoginServer : IDisposable
{
    /// <summary>
    /// Port is 0 until Start binds, and stays 0 if binding fails, so callers should check it before
    /// building a redirect URI.
    /// </summary>
    public int Port { get; private set; }
    public string State { get; }

    private readonly string _successLocation;
    private readonly string _errorLocation;
    private readonly Func<string, string, Task<bool>> _onCallback;
    private readonly TimeSpan _timeout;

    private TcpListener? _listener;
    private CancellationTokenSource? _cts;
    private Task? _serveTask;
    private bool _disposed;

    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(5);

    /// <param name="successLocation">登录成功后浏览器跳转的 URL。</param>
    /// <param name="errorLocation">登录失败后浏览器跳转的 URL。</param>
    /// <param name="onCallback">收到授权码回调时调用；返回 true 表示登录成功。</param>
    /// <param name="state">CSRF 校验 token；为空时自动生成。</param>
    /// <param name="timeout">超时时间，默认 5 分钟。</param>
    public LoopbackLoginServer(
        string? successLocation,
        string? errorLocation,
        Func<string, string, Task<bool>> onCallback,
        string? state = null,
        TimeSpan? timeout = null)
    {
        _successLocation = successLocation!;
        _errorLocation = errorLocation!;
        _onCallback = onCallback;
        // With no state given, 32 random bytes become a 64-character lowercase hex token.
        State = state ?? Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        _timeout = timeout ?? DefaultTimeout;
    }

    /// <summary>
    /// 绑定随机端口并在后台监听一次回调。绑定失败时 <see cref="Port"/> 为 0。
    /// </summary>
    public void Start()
    {
        try
        {
            // Port 0 lets the OS pick a free port, and IPAddress.Loopback keeps the listener off
            // external interfaces.
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // The source cancels itself after _timeout, which ends a pending accept or read in
            // ServeAsync; by default that is 5 minutes.
            _cts = new CancellationTokenSource(_timeout);
            _serveTask = Task.Run(() => ServeAsync(_cts.Token));
            VelraNo.Utils.DebugLog.Log($"Loopback OAuth server listening on 127.0.0.1:{Port}.", "OAuth", "INFO");
        }
        catch (Exception ex)
        {
            VelraNo.Utils.DebugLog.Log($"Failed to bind loopback server: {ex.Message}", "OAuth", "INFO");
            Port = 0;
        }
    }

    private async Task ServeAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Only one client is ever accepted; once it is handled, the finally block stops the
            // listener.
            var client = await _listener!.AcceptTcpClientAsync(cancellationToken);
            await HandleClientAsync(client, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // 超时或 Dispose 触发，正常退出
        }
        catch (Exception ex)
        {
            VelraNo.Utils.DebugLog.Log($"Loopback server error: {ex.Message}", "OAuth", "INFO");
        }
        finally
        {
            // Disposing here makes the server single-use on every path: redirect sent, error
            // response, timeout or exception.
            Dispose();
        }
    }

    private async Task HandleClientAsync(TcpClient client, CancellationToken cancellationToken)
    {
        using (client)
        {
            await using var stream = client.GetStream();

            // 读取请求直到空行（\r\n\r\n）
            using var bufferStream = new MemoryStream();
            var buffer = new byte[4096];
            while (true)
            {
                // Reading stops at end of stream, once the header terminator appears, or after
                // 16384 bytes; any body is never read.
                var n = await stream.ReadAsync(buffer, cancellationToken);
                if (n <= 0) break;
                bufferStream.Write(buffer, 0, n);
                // The whole buffer is searched on each pass, so a terminator split across two
                // reads is still found.
                if (bufferStream.ToArray().AsSpan().IndexOf("\r\n\r\n"u8) >= 0) break;
                if (bufferStream.Length >= 16384) break;
            }

            // Only the request line is used: "GET /callback?code=a&returnedState=b HTTP/1.1"
            // splits into method, target and version.
            var requestLine = Encoding.UTF8.GetString(bufferStream.ToArray()).Split("\r\n")[0].Split(' ');
            if (requestLine.Length < 2 || requestLine[0] != "GET")
            {
                await SendResponseAsync(stream, "400 Bad Request", null, cancellationToken);
                return;
            }

            var target = requestLine[1];
            var qIdx = target.IndexOf('?');
            // The path must be exactly /callback and carry a query, so "/callback" alone or
            // "/other?x" gets 404.
            if (qIdx < 0 || target[..qIdx] != "/callback")
            {
                await SendResponseAsync(stream, "404 Not Found", null, cancellationToken);
                return;
            }

            string? code = null;
            string? state = null;
            string? returnedState = null;

            var queryString = target[(qIdx + 1)..];
            // Pairs without '=' are skipped, and a repeated key keeps its last value; values are
            // taken as written, without percent-decoding.
            foreach (var pair in queryString.Split('&'))
            {
                var eqIdx = pair.IndexOf('=');
                if (eqIdx >= 0)
                {
                    var key = pair[..eqIdx];
                    var value = pair[(eqIdx + 1)..];
                    if (key == "code") code = value;
                    else if (key == "state") state = value;
                    else if (key == "returnedState") returnedState = value;
                }
            }

            // CSRF 校验
            if (returnedState == null || !SecureEquals(returnedState, State))
            {
                // The returnedState query value, not state, is what gets compared with State; if
                // it is absent, the redirect happens before the callback runs.
                await SendResponseAsync(stream, "303 See Other", $"{_errorLocation}?reason=state_mismatch", cancellationToken);
                return;
            }

            // 授权码回调必须同时带回 code 与 state（RFC 8252 / RFC 6749 §4.1.2）
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(state))
            {
                await SendResponseAsync(stream, "303 See Other", $"{_errorLocation}?reason=missing_code", cancellationToken);
                return;
            }

            // The callback gets code and state exactly as parsed, and its boolean alone picks the
            // redirect target.
            var isSuccess = await _onCallback(code, state);

            string location;
            if (isSuccess)
                location = _successLocation;
            else
                location = $"{_errorLocation}?reason=missing_code";

            await SendResponseAsync(stream, "303 See Other", location, cancellationToken);
        }
    }

    /// <summary>
    /// Sends only a status line, an optional Location header and Connection: close, with no body.
    /// </summary>
    private static async Task SendResponseAsync(NetworkStream stream, string status, string? location, CancellationToken cancellationToken)
    {
        var sb = new StringBuilder($"HTTP/1.1 {status}\r\n");
        if (location != null)
            sb.Append($"Location: {location}\r\n");
        sb.Append("Connection: close\r\n\r\n");
        var responseBytes = Encoding.ASCII.GetBytes(sb.ToString());
        await stream.WriteAsync(responseBytes, cancellationToken);
    }

    private static bool SecureEquals(string a, string b)
    {
        var ba = Encoding.UTF8.GetBytes(a);
        var bb = Encoding.UTF8.GetBytes(b);
        // Lengths are checked first, and FixedTimeEquals then compares equal-length bytes without
        // early exit.
        return ba.Length == bb.Length && CryptographicOperations.FixedTimeEquals(ba, bb);
    }

    public void Dispose()
    {
        // Repeated calls, such as one from ServeAsync's finally plus one from the owner, do
        // nothing after the first.
        if (_disposed) return;
        _disposed = true;
        // Cancelling before Stop makes a pending accept or read end as cancellation, which
        // ServeAsync treats as a normal exit. Each step swallows its own exception so the later
        // steps still run.
        try { _cts?.Cancel(); } catch { }
        try { _listener?.Stop(); } catch { }
        try { _cts?.Dispose(); } catch { }
    }
}

/*
 * Keeps one running instance per machine through a named mutex and forwards the first command-line
 * argument of later launches to that instance. Initialize creates the mutex. The instance that
 * created it starts a listener: a named pipe on Windows, or a Unix domain socket under /tmp
 * elsewhere. The listener re-arms itself after each connection and passes the received UTF-8 text
 * to the callback. Any later instance connects as a client, sends args[1] and gets false from
 * Initialize. Dispose releases the mutex and tears down the listener and the socket file.
 */
using System.IO.Pipes;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using VelraNo.Utils;

namespace VelraNo;

public class SingleInstanceManager
{
    /// <summary>
    /// The pipe name, the mutex name and the Unix socket path are all built from this value, so
    /// sender and listener must agree on it.
    /// </summary>
    private const string PipeName = "VelraNoPipe";
    private readonly Action<string> _callback;
    private Mutex _mutex;
    private NamedPipeServerStream? _pipeServer;  // 改为可空类型
    private bool _isFirstInstance;
    private Socket? _unixServer;  // 用于 Unix
    
    public SingleInstanceManager(Action<string> callback)
    {
        _callback = callback;
    }

    public bool Initialize()
    {
        // With initiallyOwned true, only the process that actually creates the mutex takes
        // ownership. _isFirstInstance reports that, and a second process gets false.
        _mutex = new Mutex(true, $"{PipeName}_Mutex", out _isFirstInstance);
        if (_isFirstInstance)
        {
            StartServer();
            return true;
        }
        else
        {
            SendArgsToFirstInstance();
            return false;
        }
    }

    private void StartServer()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Windows 命名管道实现
            _pipeServer = new NamedPipeServerStream(
                PipeName,
                PipeDirection.In,
                1,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous);

            // The wait is asynchronous. The callback reads one message and then reopens the server
            // for the next client.
            _pipeServer.BeginWaitForConnection(WaitForConnectionCallback, null);
        }
        else
        {
            // Unix 域套接字实现
            var socketPath = $"/tmp/{PipeName}.sock";
            
            // A socket file left by an earlier run would make Bind fail, so it is removed first.
            if (File.Exists(socketPath))
            {
                File.Delete(socketPath);
            }
            
            _unixServer = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
            _unixServer.Bind(new UnixDomainSocketEndPoint(socketPath));
            // The backlog holds one pending connection. Each accepted client is served and then
            // BeginAccept is called again.
            _unixServer.Listen(1);
            _unixServer.BeginAccept(UnixServerAccept, null);
        }
    }

    [SupportedOSPlatform("windows")]
    private void WaitForConnectionCallback(IAsyncResult result)
    {
        try
        {
            _pipeServer.EndWaitForConnection(result);
            
            // Only one Read of at most 1024 bytes is made, so the callback receives at most that
            // much of a message.
            byte[] buffer = new byte[1024];
            int bytesRead = _pipeServer.Read(buffer, 0, buffer.Length);
            string args = Encoding.UTF8.GetString(buffer, 0, bytesRead);
            
            // This runs on the thread that completes the asynchronous wait, not the UI thread, so
            // UI work in the callback must be marshalled.
            _callback?.Invoke(args);
            
            // The server allows a single instance, so the used stream is closed before a new one
            // is created for the next client.
            _pipeServer.Close();
            _pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte);
            _pipeServer.BeginWaitForConnection(WaitForConnectionCallback, null);
        }
        catch (Exception ex)
        {
            // An exception here skips the re-arming above, so no further connections are awaited
            // after it.
            DebugLog.Log($"Pipe connection error: {ex.Message}");
        }
    }

    private void UnixServerAccept(IAsyncResult result)
    {
        Socket? clientSocket = null;
        try
        {
            clientSocket = _unixServer!.EndAccept(result);
            byte[] buffer = new byte[1024];
            int bytesRead = clientSocket.Receive(buffer);
            string args = Encoding.UTF8.GetString(buffer, 0, bytesRead);
            _callback?.Invoke(args);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Socket connection error: {ex.Message}");
        }
        finally
        {
            // Accept is re-armed in finally, so a failing client does not stop the listener.
            clientSocket?.Close();
            try
            {
                _unixServer!.BeginAccept(UnixServerAccept, null);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Socket accept error: {ex.Message}");
            }
        }
    }

    private void SendArgsToFirstInstance()
    {
        string[] args = Environment.GetCommandLineArgs();
        // Element 0 is the executable path. Nothing is sent when there is no further argument, and
        // only args[1] is forwarded.
        if (args.Length < 2) return;

        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    // Waits up to 1000 ms for the first instance's pipe. A timeout lands in the
                    // catch and is only logged.
                    client.Connect(1000);
                    var message = args[1];
                    var messageBytes = Encoding.UTF8.GetBytes(message);
                    client.Write(messageBytes, 0, messageBytes.Length);
                }
            }
            else
            {
                var socketPath = $"/tmp/{PipeName}.sock";
                using (var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP))
                {
                    socket.Connect(new UnixDomainSocketEndPoint(socketPath));
                    socket.Send(Encoding.UTF8.GetBytes(args[1]));
                }
            }
        }
        catch (Exception ex)
        {
            DebugLog.Log($"發送參數到主實例失敗: {ex.Message}");
        }
    }
    
    public void Dispose()
    {
        _mutex?.ReleaseMutex();
        _pipeServer?.Dispose();
        if (_unixServer != null)
        {
            try
            {
                // Removing the socket file lets a later run bind the same path. A failed delete is
                // ignored.
                File.Delete($"/tmp/{PipeName}.sock");
            }
            catch { }
            _unixServer.Dispose();
        }
    }
} 

using System.Diagnostics;
using System.IO.Pipes;
using System.Text.Json;

namespace VelraNo.Services;

// The probes McpBinaryStatusService runs against the velrano-mcp binary and the bridge.
public interface IMcpVersionProbe
{
    CliResult RunVersion(string binaryPath, int timeoutMs);
}

public interface IBridgeProbe
{
    bool CanConnectPipe(string pipeName, int timeoutMs);

    bool IsTokenReadable(string tokenPath, int timeoutMs);
}

public interface IMcpSelfStatusProbe
{
    McpSelfStatusReport? Probe(string binaryPath, int timeoutMs);
}

// `<binary> --version`
public sealed class ProcessVersionProbe : IMcpVersionProbe
{
    public CliResult RunVersion(string binaryPath, int timeoutMs) => Run(binaryPath, "--version", timeoutMs);

    internal static CliResult Run(string binaryPath, string arguments, int timeoutMs)
    {
        try
        {
            using var p = Process.Start(new ProcessStartInfo(binaryPath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            })!;
            var stdout = p.StandardOutput.ReadToEndAsync();
            var stderr = p.StandardError.ReadToEndAsync();
            if (!p.WaitForExit(timeoutMs))
            {
                try { p.Kill(true); } catch { }
                return new CliResult(-1, string.Empty, "timeout");
            }
            return new CliResult(p.ExitCode, stdout.Result, stderr.Result);
        }
        catch (Exception e)
        {
            return new CliResult(-1, string.Empty, e.Message);
        }
    }
}

// The bridge's named pipe (a Unix socket outside Windows) and its token file.
public sealed class NamedPipeBridgeProbe : IBridgeProbe
{
    public bool CanConnectPipe(string pipeName, int timeoutMs)
    {
        try
        {
            using var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            pipe.Connect(timeoutMs);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public bool IsTokenReadable(string tokenPath, int timeoutMs)
    {
        try
        {
            return File.Exists(tokenPath) && File.ReadAllText(tokenPath).Trim().Length > 0;
        }
        catch
        {
            return false;
        }
    }
}

// `<binary> status --json`; null when the binary gives no report.
public sealed class ProcessSelfStatusProbe : IMcpSelfStatusProbe
{
    public McpSelfStatusReport? Probe(string binaryPath, int timeoutMs)
    {
        var result = ProcessVersionProbe.Run(binaryPath, "status --json", timeoutMs);
        if (!result.Success) return null;
        try
        {
            return JsonSerializer.Deserialize<McpSelfStatusReport>(result.StdOut);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

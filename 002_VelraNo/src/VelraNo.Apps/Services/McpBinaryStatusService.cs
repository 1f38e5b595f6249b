/*
 * Reports the health of the bundled MCP executable as one McpInstallStatus by running checks in a
 * fixed order and returning at the first failure. The checks are file existence, a `--version`
 * run, version parsing, a minimum-version comparison, then bridge and token reachability. Probes
 * come in through interfaces: the parameterless constructor wires the process and named-pipe
 * probes, while other callers can pass their own. Detect wraps DetectCore so any exception becomes
 * an UnknownError status instead of escaping. Every status is built with the binary path, required
 * version and a UTC check time.
 */
using System;
using System.IO;
using VelraNo.Models;

namespace VelraNo.Services;

/// <summary>
/// 检测内置 MCP 的健康状态。
///
/// 按顺序诊断；任何一步失败立即返回对应 State。
/// </summary>
public sealed class McpBinaryStatusService
{
    /// <summary>
    /// Limit for the `--version` run; the bridge/token probes and the `status --json` probe use
    /// their own limits below.
    /// </summary>
    private const int TimeoutMs = 2000;
    private const int BridgeTimeoutMs = 2000;
    private const int SelfStatusTimeoutMs = 3000;

    private readonly string _binaryPath;         // 二进制文件路径
    private readonly string _tokenPath;          // 凭据文件路径
    private readonly string _pipeName;           // 命名管道名称
    private readonly string _requiredVersion;    // 最低版本要求
    private readonly IMcpVersionProbe _versionProbe;        // 版本探测器
    private readonly IBridgeProbe _bridgeProbe;             // 原生 Bridge 探测器
    private readonly IMcpSelfStatusProbe? _selfStatusProbe; // `status --json` 探测器（可选）

    /// <summary>
    /// Defaults to a file named "mcp" in the app base directory, the "velrano-mcp-bridge" pipe and
    /// a minimum version of 1.34.4.
    /// </summary>
    public McpBinaryStatusService() : this(
        System.IO.Path.Combine(AppContext.BaseDirectory, "mcp"),
        ResolveDefaultTokenPath(),
        "velrano-mcp-bridge",
        "1.34.4",
        new ProcessVersionProbe(),
        new NamedPipeBridgeProbe(),
        new ProcessSelfStatusProbe())
    { }

    public McpBinaryStatusService(
        string binaryPath,
        string tokenPath,
        string pipeName,
        string requiredVersion,
        IMcpVersionProbe versionProbe,
        IBridgeProbe bridgeProbe,
        IMcpSelfStatusProbe? selfStatusProbe = null)
    {
        _binaryPath = binaryPath;
        _tokenPath = tokenPath;
        _pipeName = pipeName;
        _requiredVersion = requiredVersion;
        _versionProbe = versionProbe;
        _bridgeProbe = bridgeProbe;
        _selfStatusProbe = selfStatusProbe;
    }

    /// <summary>
    /// 默认凭据文件路径。
    /// </summary>
    private static string ResolveDefaultTokenPath()
    {
        // Either platform branch yields BridgeServer.DefaultTokenFilePath.
        if (!OperatingSystem.IsMacOS()) return VelraNo.Services.Bridge.BridgeServer.DefaultTokenFilePath;
        return VelraNo.Services.Bridge.BridgeServer.DefaultTokenFilePath;
    }

    public McpInstallStatus Detect()
    {
        try
        {
            // Any exception from a probe or from parsing is turned into an UnknownError status
            // carrying the exception message.
            return DetectCore();
        }
        catch (Exception ex)
        {
            return new McpInstallStatus
            {
                State = McpInstallState.UnknownError,
                BinaryPath = _binaryPath,
                RequiredVersion = _requiredVersion,
                Message = ex.Message,
                LastCheckedAt = DateTime.UtcNow
            };
        }
    }

    private McpInstallStatus DetectCore()
    {
        // 1. 安装探测：所选路径存在即视为已安装。
        if (!File.Exists(_binaryPath))
        {
            return MakeStatus(McpInstallState.NotInstalled, null, false, false, "MCP 未安装");
        }

        // 2. 启动探测：执行 `--version`，超时 2s。
        var versionResult = _versionProbe.RunVersion(_binaryPath, TimeoutMs);
        if (!versionResult.Success)
        {
            // Both streams are joined so the permission keywords are found in either; for other
            // failures the trimmed text becomes the message.
            var combined = versionResult.StdErr + versionResult.StdOut;
            if (LooksLikePermissionError(combined))
            {
                return MakeStatus(McpInstallState.PermissionError, null, false, false, "无法执行 MCP，请检查文件是否已被安装并是否有执行权限。");
            }
            return MakeStatus(McpInstallState.UnknownError, null, false, false,
                string.IsNullOrWhiteSpace(combined) ? "MCP 启动检查失败" : combined.Trim());
        }

        // 3. 协议探测：stdout 行形如 "velrano-mcp 1.34.3"。
        var currentVersion = ExtractAppVersion(versionResult.StdOut);
        // Null means stdout held no run of digits and dots with at least three parts, so the file
        // is treated as the wrong program.
        if (currentVersion == null)
        {
            return MakeStatus(McpInstallState.InvalidBinary, null, false, false,
                "该文件不是可用的 VelraNo MCP，请重新安装。");
        }

        // 4. 版本棘轮：当前 < 最低要求 → 必须升级。
        if (CompareVersions(currentVersion, _requiredVersion) < 0)
        {
            // Example: found "1.34.3" against required "1.34.4" ties on 1 and 34, then 3 < 4 gives
            // a negative result, so an upgrade is required.
            return MakeStatus(McpInstallState.UpgradeAvailable, currentVersion, false, false,
                "需要更新 MCP 才能使用当前版本的 VelraNo。");
        }

        // 5. 管道 / Token 探测：
        //    优先取 binary 的 `status --json` 权威快照；
        //    只有 binary 结果缺失时才做本地兜底探测。
        var selfReport = _selfStatusProbe?.Probe(_binaryPath, SelfStatusTimeoutMs);
        bool pipeConnected;
        bool tokenReadable;
        if (selfReport is not null)
        {
            pipeConnected = selfReport.BridgeOk;
            tokenReadable = selfReport.TokenOk;
        }
        else
        {
            pipeConnected = _bridgeProbe.CanConnectPipe(_pipeName, BridgeTimeoutMs);
            tokenReadable = _bridgeProbe.IsTokenReadable(_tokenPath, BridgeTimeoutMs);
        }

        // Either check failing gives VelranoNotRunning, with both flags kept so the status shows
        // which one passed.
        if (!pipeConnected || !tokenReadable)
        {
            return MakeStatus(McpInstallState.VelranoNotRunning, currentVersion, pipeConnected, tokenReadable,
                "无法从该 AI 应用连接到 VelraNo。请打开 VelraNo，并确保已登录。");
        }

        return MakeStatus(McpInstallState.Installed, currentVersion, true, true, "MCP 已安装并通过启动自检。");
    }

    private McpInstallStatus MakeStatus(McpInstallState state, string? currentVersion = null,
        bool bridgeReachable = false, bool tokenReadable = false, string? message = null)
    {
        return new McpInstallStatus
        {
            State = state,
            BinaryPath = _binaryPath,
            CurrentVersion = currentVersion,
            RequiredVersion = _requiredVersion,
            BridgeReachable = bridgeReachable,
            TokenReadable = tokenReadable,
            Message = message,
            LastCheckedAt = DateTime.UtcNow
        };
    }

    private static bool LooksLikePermissionError(string combinedOutput)
    {
        if (string.IsNullOrWhiteSpace(combinedOutput)) return false;
        // Matching is case-insensitive, and "command not found" is also counted as a permission
        // problem.
        var lower = combinedOutput.ToLowerInvariant();
        return lower.Contains("command not found") ||
               lower.Contains("permission denied") ||
               lower.Contains("operation not permitted");
    }

    /// <summary>从 `--version` stdout 里取出合法 app 版本号（x.y.z）。</summary>
    internal static string? ExtractAppVersion(string stdout)
    {
        if (string.IsNullOrWhiteSpace(stdout)) return null;
        var text = stdout;
        // Example: in "velrano-mcp 1.34.3" the first digit starts the run "1.34.3", which has two
        // dots and returns "1.34.3"; a run like "2.0" is skipped and scanning resumes after it.
        for (var i = 0; i < text.Length; i++)
        {
            if (!char.IsDigit(text[i])) continue;
            var start = i;
            var dots = 0;
            var j = i;
            while (j < text.Length && (char.IsDigit(text[j]) || text[j] == '.'))
            {
                if (text[j] == '.') dots++;
                j++;
            }
            var candidate = text[start..j].TrimEnd('.');
            if (dots >= 2 && candidate.Split('.').Length >= 3)
            {
                var parts = candidate.Split('.');
                return $"{parts[0]}.{parts[1]}.{parts[2]}";
            }
            // The loop increment then steps past the character that ended the run.
            i = j; // 跳过已检查段
        }
        return null;
    }

    /// <summary>三段数字比较，缺省段按 0；当前 < 要求返回负。</summary>
    internal static int CompareVersions(string v1, string v2)
    {
        var p1 = v1.Split('.');
        var p2 = v2.Split('.');
        for (var i = 0; i < 3; i++)
        {
            // Missing or non-numeric segments count as 0, so "1.34" equals "1.34.0"; segments past
            // the third are ignored.
            int n1 = i < p1.Length && int.TryParse(p1[i], out var x1) ? x1 : 0;
            int n2 = i < p2.Length && int.TryParse(p2[i], out var x2) ? x2 : 0;
            if (n1 != n2) return n1.CompareTo(n2);
        }
        return 0;
    }
}

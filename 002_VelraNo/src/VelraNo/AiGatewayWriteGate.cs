/*
 * Decides whether a gateway write may go ahead by checking login, VIP entitlement, provider quota
 * and gateway version, in that order. The gateway version is cached once for the whole process,
 * guarded by SyncRoot, and counts only for 60 seconds. EnsureRuntimeFactAsync fills that cache
 * through a probe that runs for one caller at a time. RuntimeMeetsMinimum reads the cache, and
 * ForgetRuntimeVersion clears it. A caller takes a Lease when it starts an operation, then calls
 * EvaluateLease inside its transaction; EvaluateLease confirms the session is unchanged and then
 * applies the expansion rules.
 */
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services;

/// <summary>
/// 网关修改入口的门闩：把登录态、VIP 权益、配额与网关版本的校验串成一处。
/// EvaluateLease 供带会话锁的事务使用；EvaluateExpansion/EvaluateContraction 仅供
/// 页面预判，绝不能拿来决定能否执行。
/// </summary>
public static class AiGatewayWriteGate
{
    /// <summary>写入所需的最低网关版本（RuntimeMeetsMinimum、GatewayTooOld 文案）。</summary>
    public const string MinimumSupportedGatewayVersion = "1.5.0";

    /// <summary>诊断得到的版本快照的有效期。</summary>
    private static readonly TimeSpan FirstUseLifetime = TimeSpan.FromSeconds(60);

    /// <summary>非 DELETE 请求中按路由后缀归为收缩的路径。</summary>
    private static readonly string[] ShrinkPathSuffixes = new[] { "test", "standard", "pro", "vip" };

    /// <summary>诊断请求单飞；并发调用方等待同一次诊断的结论。</summary>
    private static readonly SemaphoreSlim RuntimeProbeGate = new(1, 1);
    /// <summary>
    /// Guards the three fields below, which are always written together, so a reader never pairs a
    /// new version with an old timestamp.
    /// </summary>
    private static readonly object SyncRoot = new();
    private static string? _runtimeVersion;
    /// <summary>
    /// Kept apart from the version itself because a failed probe stores a null version yet still
    /// counts as observed.
    /// </summary>
    private static bool _runtimeVersionObserved;
    private static DateTimeOffset _runtimeVersionObservedAt;

    /// <summary>可选测试替身：未设置时使用进程真实时钟。</summary>
    internal static Func<DateTimeOffset>? ClockProvider { get; set; }

    /// <summary>可选测试替身：未设置时复用真实 AiGatewayAdminClient 诊断封套。</summary>
    internal static Func<Task<string?>>? RuntimeVersionProbe { get; set; }

    private static DateTimeOffset Now()
    {
        // The test clock replaces the system clock only when one is set; both yield UTC-style
        // offsets used for the 60-second window.
        return ClockProvider?.Invoke() ?? DateTimeOffset.UtcNow;
    }

    private static bool HasObservedRuntimeVersionLocked()
    {
        if (!_runtimeVersionObserved)
        {
            return false;
        }

        DateTimeOffset now = Now();
        // A timestamp in the future counts as not observed. Example: observed at 12:00:00, still
        // valid at 12:00:59, expired at 12:01:00 because 60 is not less than 60.
        return _runtimeVersionObservedAt <= now && now - _runtimeVersionObservedAt < FirstUseLifetime;
    }

    /// <summary>
    /// 请求属于增加还是移除后端状态。GET/HEAD 为读，DELETE 为收缩；
    /// 其余方法按路由后缀区分收缩与增加。
    /// </summary>
    public static AiGatewayRequestDirection DirectionFor(HttpMethod method, string path)
    {
        // Upper-casing lets a lower-case "get" still count as a read.
        string normalizedMethod = method.Method.ToUpperInvariant();
        if (normalizedMethod is "GET" or "HEAD")
        {
            return AiGatewayRequestDirection.Read;
        }

        if (normalizedMethod == "DELETE")
        {
            return AiGatewayRequestDirection.Shrink;
        }

        // The query string is cut off first, so "/keys/pro?x=1" checks "/keys/pro" and is a
        // Shrink. The match is on characters, not path segments, so a route ending in "repro" also
        // matches.
        string routePath = path.Split('?', StringSplitOptions.None)[0];
        return ShrinkPathSuffixes.Any(suffix => routePath.EndsWith(suffix, StringComparison.Ordinal))
            ? AiGatewayRequestDirection.Shrink
            : AiGatewayRequestDirection.Expand;
    }

    /// <summary>
    /// 记录一次诊断封套版本；空白版本记为未知。该函数只改进程内事实。
    /// </summary>
    public static void ObserveRuntimeVersion(string? version)
    {
        lock (SyncRoot)
        {
            // Blank or whitespace input becomes null, so RuntimeMeetsMinimum treats it as unknown.
            _runtimeVersion = string.IsNullOrWhiteSpace(version) ? null : version.Trim();
            _runtimeVersionObserved = true;
            _runtimeVersionObservedAt = Now();
        }
    }

    /// <summary>
    /// 只为第一次有副作用的操作补一次诊断读取。它不监听轮询或 RefreshAsync，
    /// 因而不会把界面定时器和扩容请求合并；诊断快照最多 60 秒。
    /// </summary>
    public static async Task EnsureRuntimeFactAsync()
    {
        // Cheap check without waiting; most calls within the 60-second window return here.
        if (HasObservedRuntimeVersion)
        {
            return;
        }

        await RuntimeProbeGate.WaitAsync();
        try
        {
            // Checked again after the wait, so callers that queued behind a finished probe reuse
            // its result instead of probing again.
            if (HasObservedRuntimeVersion)
            {
                return;
            }

            Func<Task<string?>> probe = RuntimeVersionProbe ?? ProbeRuntimeVersionAsync;
            try
            {
                ObserveRuntimeVersion(await probe());
            }
            catch (Exception ex)
            {
                // A failure is still recorded as observed, so for the next 60 seconds writes that
                // need the current gateway get GatewayTooOld and no new probe is made.
                ObserveRuntimeVersion(null);
                DebugLog.Log("AI gateway runtime version probe failed (" + ex.GetType().Name + ")", "AiGatewayWriteGate", "EnsureRuntimeFactAsync");
            }
        }
        finally
        {
            // Released on every path, including the early return above, so later callers are not
            // blocked forever.
            RuntimeProbeGate.Release();
        }
    }

    private static async Task<string?> ProbeRuntimeVersionAsync()
    {
        AiGatewayDiagnostics? diagnostics = await AiGatewayAdminClient.GetDiagnosticsAsync();
        // A null diagnostics object gives a null version, which is recorded as unknown.
        return diagnostics?.Version;
    }

    /// <summary>
    /// 丢弃进程中的当前版本快照。登录与注销都调用它，保证每个账号的第一笔
    /// 扩容请求都会重新获取网关版本事实。
    /// </summary>
    public static void ForgetRuntimeVersion()
    {
        lock (SyncRoot)
        {
            _runtimeVersion = null;
            _runtimeVersionObserved = false;
            _runtimeVersionObservedAt = default;
        }

        // Clears the license negotiator's state along with the cached version.
        AiGatewayLicenseVersionNegotiator.Forget();
    }

    /// <summary>最近一次成功读到的版本。</summary>
    public static string? RuntimeVersion
    {
        get
        {
            lock (SyncRoot)
            {
                // Returns the stored value even after the 60-second window ends; only a new
                // observation or ForgetRuntimeVersion changes it.
                return _runtimeVersion;
            }
        }
    }

    /// <summary>有效期内是否已有诊断结论（含失败的诊断）。</summary>
    public static bool HasObservedRuntimeVersion
    {
        get
        {
            lock (SyncRoot)
            {
                return HasObservedRuntimeVersionLocked();
            }
        }
    }

    /// <summary>当前观测到的版本是否 >= 1.5.0。</summary>
    public static bool RuntimeMeetsMinimum()
    {
        string? observed;
        lock (SyncRoot)
        {
            // An expired snapshot is read as no version, so the check fails once the window has
            // passed.
            observed = HasObservedRuntimeVersionLocked() ? _runtimeVersion : null;
        }

        if (string.IsNullOrWhiteSpace(observed))
        {
            return false;
        }

        if (!SemanticVersion.TryParse(observed, out SemanticVersion? parsed)
            || parsed is null)
        {
            return false;
        }

        if (!SemanticVersion.TryParse(MinimumSupportedGatewayVersion, out SemanticVersion? minimum)
            || minimum is null)
        {
            return false;
        }

        // Example: an observed "1.4.9" is below "1.5.0", so this returns false and
        // EvaluateExpansion reports GatewayTooOld.
        return parsed >= minimum;
    }

    /// <summary>
    /// 捕获当前登录会话，事务里用它判断会话是否仍是发起时的那次。
    /// </summary>
    public static Lease CaptureLease()
    {
        return new Lease(AuthSession.Capture());
    }

    /// <summary>
    /// 会话锁中的最终判定：会话已不是发起时的那次则要求登录，否则按增加类请求的规则判定。
    /// </summary>
    public static AiGatewayWriteBlockReason EvaluateLease(
        Lease lease, bool requiresVip = false,
        bool requiresCurrentGateway = false, bool quotaReached = false,
        bool vipKnown = false, bool accountDeletionPending = false, bool hasCompletedPendingAccountDeletion = false)
    {
        // A session replaced since CaptureLease blocks the write before any entitlement check
        // runs.
        if (!AuthSession.IsCurrent(lease.Credential))
        {
            return AiGatewayWriteBlockReason.LoginRequired;
        }

        // vipKnown: the caller's feature is VIP and the plan is known, so the plan decides
        return EvaluateExpansion(requiresVip || vipKnown, requiresCurrentGateway, quotaReached);
    }

    /// <summary>启动预飞：登录优先于权益选择，且永远不要求当前网关。</summary>
    public static AiGatewayWriteBlockReason StartGateReason(bool requiresVip)
    {
        // Quota and gateway version are not checked here.
        if (AiGatewayUiSafety.IsLoginRequired)
        {
            return AiGatewayWriteBlockReason.LoginRequired;
        }

        return requiresVip && !AiGatewayUiSafety.IsVipGateAllowed
            ? AiGatewayWriteBlockReason.VipRequired
            : AiGatewayWriteBlockReason.None;
    }

    /// <summary>
    /// 会增加后端条目的请求的预飞；依次检查登录、VIP、提供方配额，最后是网关版本。
    /// </summary>
    public static AiGatewayWriteBlockReason EvaluateExpansion(
        bool requiresVip = false, bool requiresCurrentGateway = true, bool quotaReached = false)
    {
        // The first failing check wins: a signed-out user who is also over quota gets
        // LoginRequired.
        if (AiGatewayUiSafety.IsLoginRequired)
        {
            return AiGatewayWriteBlockReason.LoginRequired;
        }

        if (requiresVip && !AiGatewayUiSafety.IsVipGateAllowed)
        {
            return AiGatewayWriteBlockReason.VipRequired;
        }

        if (quotaReached)
        {
            return AiGatewayWriteBlockReason.QuotaReached;
        }

        // Reads only the cached snapshot; unless EnsureRuntimeFactAsync ran within the last 60
        // seconds, this yields GatewayTooOld. EvaluateLease passes false here by default.
        if (requiresCurrentGateway && !RuntimeMeetsMinimum())
        {
            return AiGatewayWriteBlockReason.GatewayTooOld;
        }

        return AiGatewayWriteBlockReason.None;
    }

    /// <summary>收缩类请求的预飞：不受限制。</summary>
    public static AiGatewayWriteBlockReason EvaluateContraction()
    {
        // Returns None for every call.
        return AiGatewayWriteBlockReason.None;
    }

    /// <summary>阻断原因对应的界面文案键；None 是程序内部取值且永不落到界面。</summary>
    public static string MessageKey(AiGatewayWriteBlockReason reason)
    {
        // None, and any value not listed, maps to an empty key.
        return reason switch
        {
            AiGatewayWriteBlockReason.LoginRequired => "AiTransaction.LoginRequired",
            AiGatewayWriteBlockReason.VipRequired => "AiTransaction.VipRequired",
            AiGatewayWriteBlockReason.GatewayTooOld => "AiTransaction.GatewayTooOld",
            AiGatewayWriteBlockReason.QuotaReached => "AiTransaction.QuotaReached",
            _ => string.Empty,
        };
    }

    /// <summary>发起操作时捕获的登录会话凭据。</summary>
    public readonly record struct Lease(AuthCredential Credential);
}

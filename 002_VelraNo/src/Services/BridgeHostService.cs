/*
 * Adds or removes hosts-file entries through HostsManager and reports each outcome as a
 * HostOpResult instead of throwing. Both operations first require administrator rights and return
 * NotElevated without one. The async HostsManager calls are blocked on, so each method returns
 * only after the hosts change has finished.
 */
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.Services
{
    public enum HostOpStatus { Ok, InvalidArgs, NotElevated, NotFound, Failed }

    /// <summary>
    /// host 写操作结果。Status: Ok | InvalidArgs | NotElevated | NotFound | Failed。
    /// ip/domain/enabled 仅 Ok 有意义；Detail 用于失败说明。
    /// </summary>
    public sealed class HostOpResult
    {
        public HostOpStatus Status { get; init; }
        public string? Ip { get; init; }
        public string? Domain { get; init; }
        public bool Enabled { get; init; }
        public string? Detail { get; init; }

        public static HostOpResult Ok(string ip, string domain, bool enabled) =>
            new HostOpResult { Status = HostOpStatus.Ok, Ip = ip, Domain = domain, Enabled = enabled };

        public static HostOpResult Invalid(string detail) =>
            new HostOpResult { Status = HostOpStatus.InvalidArgs, Detail = detail };

        /// <summary>
        /// NotElevated and NotFound are single shared instances. Their properties are init-only, so
        /// they cannot be changed after construction.
        /// </summary>
        public static readonly HostOpResult NotElevated = new HostOpResult { Status = HostOpStatus.NotElevated };
        public static readonly HostOpResult NotFound = new HostOpResult { Status = HostOpStatus.NotFound };

        public static HostOpResult Fail(string detail) =>
            new HostOpResult { Status = HostOpStatus.Failed, Detail = detail };
    }

    /// <summary>
    /// host 写门面：直接复用 HostsManager 静态方法（AddOrUpdateHost / RemoveHost /
    /// IsAdministrator），不另写 hosts 解析。
    /// </summary>
    public static class BridgeHostService
    {
        public static HostOpResult Upsert(string ip, string domain, string? comment = null)
        {
            if (!HostsManager.IsAdministrator())
            {
                return HostOpResult.NotElevated;
            }

            try
            {
                // GetAwaiter().GetResult() rethrows the task's own exception rather than an
                // AggregateException, so ex.Message below carries the underlying error.
                HostsManager.AddOrUpdateHost(ip, domain, comment).GetAwaiter().GetResult();
                // 写入即生效：enabled 一律为 true
                return HostOpResult.Ok(ip, domain, true);
            }
            catch (Exception ex)
            {
                return HostOpResult.Fail(ex.Message);
            }
        }

        public static HostOpResult DeleteByDomain(string domain)
        {
            if (!HostsManager.IsAdministrator())
            {
                return HostOpResult.NotElevated;
            }

            // 忽略大小写探测是否存在，避免对不存在域名报 Ok
            var exists = HostsManager.GetHost()
                .Any(d => d.Domain.Equals(domain, StringComparison.OrdinalIgnoreCase));
            // Checking existence first means that removing an absent domain returns NotFound
            // rather than Ok.
            if (!exists)
            {
                return HostOpResult.NotFound;
            }

            try
            {
                HostsManager.RemoveHost(domain).GetAwaiter().GetResult();
                // Ip is empty and Enabled is false because the entry no longer exists.
                return HostOpResult.Ok(string.Empty, domain, false);
            }
            catch (Exception ex)
            {
                return HostOpResult.Fail(ex.Message);
            }
        }
    }
}

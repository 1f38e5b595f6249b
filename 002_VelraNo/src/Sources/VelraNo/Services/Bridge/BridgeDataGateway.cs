/*
 * Serves the bridge contract by reading and writing the host application's existing data, so every
 * caller sees the same data. Reads come from the cached service list in
 * AppSettings.Instance.AllServices and from settings, website and certificate rows in
 * DatabaseHelper, reshaped into wire records. Most writes are handed to static services such as
 * ServiceManager, HostManager, DatabaseService and the Bridge*Service classes. Log reads run
 * ReadLog, then ResolveSelectedMajorVersion or ResolveExplicitMajorVersion, then ResolveLogPath,
 * then ReadTailLines. Beyond the version string computed at construction and two static lookup
 * tables, the gateway holds no state of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using VelraNo;
using VelraNo.Data;
using VelraNo.Helpers;
using VelraNo.Helpers.Wizard;
using VelraNo.Models;
using VelraNo.Services.Bridge;
using VelraNo.Services.Diagnostics;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;

namespace VelraNo.Services.Bridge;

/// <summary>
/// 真实 IBridgeData 实现。每个方法在调用线程内读取已有缓存
/// （AppSettings.AllServices / DatabaseHelper）——不在此处新增数据层，保证
/// 托盘进程与主进程返回相同数据。
/// </summary>
public sealed class BridgeDataGateway : IBridgeData
{
    /// <summary>
    /// Evaluated again on every read, unlike AppVersion, which is cached in a field.
    /// </summary>
    public string ApiVersion => daa.eqy.bcg();

    /// <summary>host 平台线标识。</summary>
    public string Platform => daa.eqy.axg();

    /// <summary>
    /// App 版本 = 绑定程序集的 InformationalVersion，取第一个 '+' 之前的段
    /// （剥掉构建 SHA，如 "1.33.3.5060+42b8f21c…" → "1.33.3.5060"）。构造时计算一次。
    /// </summary>
    private readonly string _appVersion = ComputeAppVersion();
    /// <summary>
    /// The field initializer runs once per gateway instance, so each new BridgeDataGateway reads
    /// the assembly attribute again but repeated reads on one instance do not.
    /// </summary>
    public string AppVersion => _appVersion;

    /// <summary>VelraNo 根目录，直取 AppSettings.basePath。</summary>
    public string VelranoRoot => AppSettings.basePath;

    /// <summary>契约 ① 服务矩阵。单次读 AppSettings 单例后遍历一份副本，无每项跨线程访问。</summary>
    public IReadOnlyList<ServiceRecord> ListServices()
    {
        // The list reference is taken once. A null list counts as empty, so the result is an empty
        // list rather than an exception.
        List<ServiceItemModel> all = AppSettings.Instance.AllServices ?? new List<ServiceItemModel>();
        // Order follows AllServices, and items with IsShowOnList false are dropped. Port comes
        // from GetDefaultPort keyed by DisplayName rather than ServiceName, so it is the
        // configured default, not a port probed from the running process.
        return all
            // 仅在列表显示的项
            .Where(s => s.IsShowOnList)
            // Port 取系统默认端口快照。
            .Select(s => new ServiceRecord
            {
                Name = s.ServiceName,
                DisplayName = s.DisplayName,
                Category = s.Category,
                Version = s.Version,
                MajorVersion = s.MajorVersion,
                IsInstalled = s.IsInstalled,
                IsService = s.IsService,
                State = s.State,
                IsVip = s.IsVip,
                Port = ServiceManager.GetDefaultPort(s.DisplayName)
            })
            .ToList();
    }

    /// <summary>契约 ①(a) 实时状态：实时服务状态 + 已安装守卫 + 进程号。</summary>
    public ServiceLiveStatus GetServiceLiveStatus(ServiceRecord record)
    {
        // FromLive combines the live status with the record's cached IsInstalled flag, so the
        // record passed in should come from ListServices or carry the same DisplayName and
        // IsInstalled values.
        BridgeServiceStatus status = BridgeServiceMapper.FromLive(
            ServiceManager.GetServiceStatus(record.DisplayName), record.IsInstalled);

        int? pid = ServiceManager.GetProcessIdForService(record.DisplayName);
        // Zero and negative ids are treated as no process, so a lookup that yields -1 becomes null
        // on the wire and Port stays the main indicator.
        if (pid is null or <= 0) pid = null; // null → wire 的 pid 为 null（以 Port 为主指示器）

        // Port is copied from the record, which means it is the default port that ListServices
        // filled in.
        return new ServiceLiveStatus { Status = status, Pid = pid, Port = record.Port };
    }

    // ---- 版本选择 ----

    // 按服务名查持久化"默认主版本"键。仅当该服务真有该设置行时由调用方使用。
    private static readonly Dictionary<string, string> DefaultMajorKeys =
        new(StringComparer.OrdinalIgnoreCase)
        {
            [daa.eqy.nB()] = daa.eqy.aTN(),
            [daa.eqy.tu()] = daa.eqy.aTn(),
            [daa.eqy.tw()] = daa.eqy.aTO(),
            [daa.eqy.tX()] = daa.eqy.aTo(),
            [daa.eqy.tv()] = daa.eqy.aTP(),
        };

    /// <summary>持久化的默认主版本键读值：未设返回 null（不影响无该设置服务的回退链）。</summary>
    public string? GetDefaultMajorVersion(string serviceName)
    {
        // Only service names present in DefaultMajorKeys have a default, matched
        // case-insensitively. Any other name returns null without touching the database.
        if (!DefaultMajorKeys.TryGetValue(serviceName, out string? key)) return null;
        string? v = DatabaseHelper.GetSettingValueByName(key);
        // A stored empty string is reported the same as a missing row, so callers only ever see
        // null or a real value.
        return string.IsNullOrEmpty(v) ? null : v;
    }

    // -------------------- ③ 写：经 ServiceManager --------------------

    /// <summary>
    /// 契约 ③ 写。经 ServiceManager.ManageServiceAsync；网关不广播状态事件。
    /// </summary>
    public async Task<ServiceActionResult> RunServiceActionAsync(string displayName, string action)
    {
        // The third argument is passed through unchanged. Failures come back in the result object
        // and are mapped into Ok and Detail.
        ServiceOperationResult r = await ServiceManager.ManageServiceAsync(displayName, action, true);
        // Detail prefers ErrorMessage and falls back to ServiceStandardError. When both are null,
        // Detail is null.
        return new ServiceActionResult
        {
            Ok = r.Success,
            Detail = r.ErrorMessage ?? r.ServiceStandardError
        };
    }

    // -------------------- ② logs --------------------

    // 各服务支持的 kind。
    private static readonly Dictionary<string, List<string>> LogKindsByService =
        new(StringComparer.OrdinalIgnoreCase)
        {
            [daa.eqy.pF()] = new() { daa.eqy.axk() },
            [daa.eqy.pf()] = new() { daa.eqy.axk(), daa.eqy.cEE() },
            [daa.eqy.pG()] = new() { daa.eqy.axk() },
            [daa.eqy.nB()] = new() { daa.eqy.axk() },
            [daa.eqy.tZ()] = new() { daa.eqy.axk(), daa.eqy.cEF() },
            [daa.eqy.tY()] = new() { daa.eqy.axk() },
            [daa.eqy.qw()] = new() { daa.eqy.cEJ() },
            [daa.eqy.ty()] = new() { daa.eqy.cEJ() },
            [daa.eqy.pH()] = new() { daa.eqy.cEJ() },
            [daa.eqy.pI()] = new() { daa.eqy.cEJ() },
            [daa.eqy.pl()] = new() { daa.eqy.cEJ() },
        };

    /// <summary>
    /// For a known service this returns the same List stored in the static table, not a copy. An
    /// unknown service gets a fresh empty list.
    /// </summary>
    public IReadOnlyList<string> GetAvailableLogKinds(string service) =>
        LogKindsByService.TryGetValue(service, out var k) ? k : new List<string>();

    /// <summary>契约 ② 读日志尾部：按解析出的版本定位日志文件，取末尾 maxLines 行；文件不存在时返回空行列表。</summary>
    public LogReadResult ReadLog(string service, string kind, int maxLines, string? version = null)
    {
        // A null or empty version means the caller wants the currently selected version. Anything
        // else is matched against installed items first.
        string resolved = string.IsNullOrEmpty(version)
            ? ResolveSelectedMajorVersion(service)
            : ResolveExplicitMajorVersion(service, version);
        string? path = ResolveLogPath(service, kind, resolved);
        // The resolved path is still returned when the file is missing, so the caller can show
        // where the log was expected. A null path becomes an empty string.
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return new LogReadResult { Path = path ?? string.Empty, Lines = new List<string>() };
        return new LogReadResult { Path = path, Lines = ReadTailLines(path, maxLines) };
    }

    // 多版本服务的实际版本号求解：
    // 单个已安装 → 取它；多个 → 设置库默认 major 匹配项（回退首个）；
    // 无已安装 → 设置库默认 major，再无则空串。
    private string ResolveSelectedMajorVersion(string service)
    {
        // Candidates are installed items whose ServiceName matches case-insensitively. Several
        // major versions of one service can be installed side by side, which is why this can hold
        // more than one item.
        List<ServiceItemModel> candidates = (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
            .Where(s => s.ServiceName.Equals(service, StringComparison.OrdinalIgnoreCase) && s.IsInstalled)
            .ToList();

        // With exactly one installed copy, its MajorVersion wins even if the stored default names
        // another version. For example, only "8.2" installed with default "8.3" gives "8.2".
        if (candidates.Count == 1)
            return candidates[0].MajorVersion;

        if (candidates.Count > 1)
        {
            string? defaultMajor = GetDefaultMajorVersion(service);
            // The comparison is ordinal and case-sensitive. For example, with "8.1" and "8.3"
            // installed and default "8.3", the result is "8.3". With the default null or "7.4",
            // the first candidate in AllServices order, "8.1", is used.
            return (candidates.FirstOrDefault(s => s.MajorVersion == defaultMajor) ?? candidates[0]).MajorVersion;
        }

        // With nothing installed, the stored default is returned even though that version is
        // absent. Without one, the empty string reaches ResolveLogPath as the version.
        return GetDefaultMajorVersion(service) ?? string.Empty;
    }

    // 显式传 version 时与已安装列表匹配（MajorVersion 或 Version-前缀），取其 MajorVersion；无匹配则沿用传入值。
    private string ResolveExplicitMajorVersion(string service, string version)
    {
        // This takes the first installed item in AllServices order that matches. The Version test
        // is a plain string prefix, so passing "8" matches an item whose Version is "8.2.10" and
        // yields that item's MajorVersion.
        ServiceItemModel? hit = (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
            .FirstOrDefault(s =>
                s.ServiceName.Equals(service, StringComparison.OrdinalIgnoreCase) &&
                s.IsInstalled &&
                (s.MajorVersion.Equals(version, StringComparison.OrdinalIgnoreCase) ||
                 s.Version.StartsWith(version, StringComparison.OrdinalIgnoreCase)));
        // When no installed item matches, the caller's string is used verbatim as the version for
        // path building.
        return hit?.MajorVersion ?? version;
    }

    // 按解析版本把 (service, kind) 钉到具体磁盘文件；两个特例之外回退默认日志路径。
    private static string? ResolveLogPath(string service, string kind, string version)
    {
        // Lowercasing happens once here. The branches below compare with ordinal ==, so they only
        // fire when the service name, lowercased, equals the listed value exactly.
        string key = service.ToLowerInvariant();
        string? path = null;

        if (key == daa.eqy.pf())
        {
            // In the first special case, a matching kind yields a fixed path under basePath that
            // ignores the version. Other kinds for the same service fall through to
            // GetDefaultLogPath.
            if (kind.Equals(daa.eqy.cEE(), StringComparison.OrdinalIgnoreCase))
                path = Path.Combine(AppSettings.basePath, daa.eqy.ajM(), daa.eqy.pf(), daa.eqy.cEe());
        }
        else if (key == daa.eqy.tZ())
        {
            // In the second special case, the file name is the version followed by a fixed suffix.
            // An empty resolved version therefore produces a file named by the suffix alone.
            if (kind.Equals(daa.eqy.cEF(), StringComparison.OrdinalIgnoreCase))
                path = Path.Combine(AppSettings.basePath, daa.eqy.ajM(), daa.eqy.tZ(), version + daa.eqy.bra());
        }

        // 其余服务 / kind 回退现有矩阵
        return path ?? ServiceItemModel.GetDefaultLogPath(service, version);
    }

    /// <summary>共享读方式打开日志文件，返回末尾 maxLines 行；读取失败记日志并返回空列表。</summary>
    private static IReadOnlyList<string> ReadTailLines(string path, int maxLines)
    {
        // Any exception inside, including I/O errors, access denial or a bad maxLines, is caught
        // below. The caller then sees an empty list, the same as for an empty file.
        try
        {
            var lines = new List<string>();
            // FileShare.ReadWrite lets the file be opened while a running service still holds it
            // open for writing.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = new StreamReader(stream);
            string? line;
            // The whole file is read into memory before trimming, so memory use grows with file
            // size, not with maxLines.
            while ((line = reader.ReadLine()) != null)
                lines.Add(line);
            return lines.Count <= maxLines ? lines : lines.GetRange(lines.Count - maxLines, maxLines);
        }
        catch (Exception ex)
        {
            // The log entry records the path and exception message, then the method degrades to no
            // lines.
            DebugLog.Log(daa.eqy.cEI() + path + daa.eqy.WK() + ex.Message, daa.eqy.cEi(), daa.eqy.cEh());
            return new List<string>();
        }
    }

    // -------------------- 端口占用 --------------------

    /// <summary>契约 ④ 端口占用探测（跨平台 ProcessManager.GetProcessIdByPort）。</summary>
    public PortCheckResult CheckPort(int port)
    {
        int? pid = ProcessManager.GetProcessIdByPort(port);
        // With no owning process found, the method returns at once, leaving Pid and ProcessName
        // unset and skipping the path lookup.
        if (pid == null)
            return new PortCheckResult { InUse = false };

        // 无法解析路径时 ProcessName 为 null。
        string? processName = null;
        // ProcessName is only the file-name part of the resolved path. For example,
        // "/opt/app/bin/server" gives "server". An unresolvable path leaves it null while InUse
        // stays true.
        string? processPath = ProcessManager.GetProcessPathByPid(pid.Value);
        if (!string.IsNullOrEmpty(processPath))
            processName = Path.GetFileName(processPath);

        return new PortCheckResult { InUse = true, Pid = pid, ProcessName = processName };
    }

    // -------------------- ④ websites --------------------

    /// <summary>契约 ④ 读：网站列表。</summary>
    public IReadOnlyList<WebsiteRecord> ListWebsites()
    {
        // 全局 Web 服务器类型，查询前读一次。
        string? webServerType = DatabaseHelper.GetSettingValueByName(daa.eqy.aSZ());
        // The global web server setting is read once before mapping, so every row is resolved
        // against the same value. The result follows the order GetAllWebsites returns.
        return DatabaseHelper.GetAllWebsites()
            .Select(w =>
            {
                // These two flags gate the type-specific fields below. A reverse-proxy site never
                // exposes redirect fields, and a redirect site never exposes proxy fields.
                bool isRproxy = w.WebsiteType == WebsiteType.Rproxy;
                bool isRedirect = w.WebsiteType == WebsiteType.Redirect;
                // Unparsable HTTP and HTTPS port text falls back to 80 and 443. Only the localized
                // permanent-redirect label maps to 301, and any other RedirectCode, including
                // null, maps to 302. Starred is true only when the stored value equals the
                // localized Common_Yes string.
                return new WebsiteRecord
                {
                    Name = w.Name,
                    Domains = SplitDomainList(w.Domains),
                    Scheme = BridgeWebsiteMapper.SchemeToWire(w.WebProtocol),
                    Type = BridgeWebsiteMapper.WebsiteTypeToWire(w.WebsiteType),
                    RootPath = w.PublicRootPath,
                    PhpVersion = string.IsNullOrEmpty(w.PhpVersion) ? null : w.PhpVersion,
                    // Rewrite 读展示值，"default" 时省略。
                    Rewrite = string.Equals(w.PhpRewriteRuleName, "default", StringComparison.OrdinalIgnoreCase)
                        ? null
                        : w.PhpRewriteRuleName,
                    Server = BridgeWebsiteMapper.ServerToWire(w.WebServerType, webServerType),
                    Ssl = BridgeWebsiteMapper.IsSsl(w.WebProtocol),
                    SslMode = BridgeWebsiteMapper.SslModeToWire(w.SslMode),
                    Enabled = w.IsEnabled,
                    Starred = w.Starred == Lang.Common_Yes,
                    HttpPort = ParsePortText(w.HttpPort, 80),
                    HttpsPort = ParsePortText(w.HttpsPort, 443),
                    CorsEnabled = w.IsCorsEnabled,
                    FullyCustomMode = w.IsFullyCustomMode,
                    // 类型特定字段跟其 WebsiteType 走（Rproxy→Proxy*、Redirect→Redirect*）。
                    ProxyHost = isRproxy && !string.IsNullOrEmpty(w.ProxyHost) ? w.ProxyHost : null,
                    ProxyPort = isRproxy ? ParsePortNullable(w.ProxyPort) : null,
                    RedirectUrl = isRedirect && !string.IsNullOrEmpty(w.RedirectURL) ? w.RedirectURL : null,
                    RedirectCode = isRedirect ? (w.RedirectCode == Lang.WebsiteDetail_RedirectCodePermanent ? 301 : 302) : null
                };
            })
            .ToList();
    }

    /// <summary>环境概览：已安装包按名分组 + 各语言/数据库的默认版本设置。</summary>
    public EnvInfo GetEnvInfo()
    {
        // Packages are grouped by name case-insensitively, one group per name. Current is non-null
        // only for names that have an entry in DefaultMajorKeys and a stored value.
        List<PackageGroup> groups = PackageHelper.ScanInstalledPackages()
            .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
            .Select(ToPackageGroup)
            .ToList();
        // Each default is a separate settings lookup, and empty values become null. Five of these
        // keys are the same ones DefaultMajorKeys maps to, so they agree with the Current values
        // in the groups.
        return new EnvInfo
        {
            InstalledPackages = groups,
            DefaultPhp = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.aTN())),
            DefaultNode = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.aTn())),
            DefaultPython = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.aTO())),
            DefaultGo = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.aTo())),
            DefaultOpenjdk = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.BPT())),
            DefaultRuby = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.aTP())),
            DefaultRust = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.BPV())),
            DefaultMariadb = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.BPW())),
            DefaultMysql = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.BPv())),
            DefaultPostgresql = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.BPw())),
            DefaultMongodb = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.BPX())),
            DefaultDotnetsdk = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.BPU())),
            DefaultMono = NullIfEmpty(DatabaseHelper.GetSettingValueByName(daa.eqy.cEf()))
        };
    }

    /// <summary>契约 ④ 网站新建。</summary>
    public Task<WebsiteSaveResult> CreateWebsiteAsync(CreateWebsiteRequest request) =>
        HostManager.CreateWebsiteAsync(request);

    /// <summary>契约 ④ 网站删除（可保留站点文件）。</summary>
    public Task<bool> DeleteWebsiteByNameAsync(string name, bool keepFiles) =>
        HostManager.DeleteWebsiteByNameAsync(name, keepFiles);

    /// <summary>契约 ④ 新建数据库及用户。</summary>
    public Task<DatabaseCreateResult> CreateDatabaseAsync(string engine, string name, string user, string password) =>
        DatabaseService.CreateDatabaseAsync(engine, name, user, password);

    /// <summary>网站详情（含证书路径、端口与自定义配置）。</summary>
    public WebsiteDetail? GetWebsite(string name)
    {
        string? webServerType = DatabaseHelper.GetSettingValueByName(Constants.kSettingWebServer);
        // The name match is exact and case-sensitive, and the first match wins. Every website row
        // is loaded to find one. An unknown name returns null rather than throwing.
        WebsiteNavItemModel? w = DatabaseHelper.GetAllWebsites().FirstOrDefault(x => x.Name == name);
        if (w == null) return null;

        // As in ListWebsites, these flags decide whether proxy or redirect fields are filled.
        bool isRproxy = w.WebsiteType == WebsiteType.Rproxy;
        bool isRedirect = w.WebsiteType == WebsiteType.Redirect;
        // SslCertId is trimmed, and whitespace-only becomes null. Cors is passed through as
        // stored, while empty path and custom-code strings become null.
        return new WebsiteDetail
        {
            Name = w.Name,
            Domains = SplitDomainList(w.Domains),
            Scheme = BridgeWebsiteMapper.SchemeToWire(w.WebProtocol),
            Type = BridgeWebsiteMapper.WebsiteTypeToWire(w.WebsiteType),
            RootPath = w.PublicRootPath,
            PhpVersion = string.IsNullOrEmpty(w.PhpVersion) ? null : w.PhpVersion,
            // 同 ListWebsites：Rewrite 给展示值，"default" 略。
            Rewrite = string.Equals(w.PhpRewriteRuleName, "default", StringComparison.OrdinalIgnoreCase)
                ? null
                : w.PhpRewriteRuleName,
            Server = BridgeWebsiteMapper.ServerToWire(w.WebServerType, webServerType),
            Ssl = BridgeWebsiteMapper.IsSsl(w.WebProtocol),
            SslMode = BridgeWebsiteMapper.SslModeToWire(w.SslMode),
            SslCertId = string.IsNullOrWhiteSpace(w.SslId) ? null : w.SslId!.Trim(),
            SslCertPath = string.IsNullOrEmpty(w.SslCertPath) ? null : w.SslCertPath,
            SslKeyPath = string.IsNullOrEmpty(w.SslKeyPath) ? null : w.SslKeyPath,
            HttpPort = ParsePortText(w.HttpPort, 80),
            HttpsPort = ParsePortText(w.HttpsPort, 443),
            ProxyHost = isRproxy && !string.IsNullOrEmpty(w.ProxyHost) ? w.ProxyHost : null,
            ProxyPort = isRproxy ? ParsePortNullable(w.ProxyPort) : null,
            RedirectUrl = isRedirect && !string.IsNullOrEmpty(w.RedirectURL) ? w.RedirectURL : null,
            RedirectCode = isRedirect ? (w.RedirectCode == Lang.WebsiteDetail_RedirectCodePermanent ? 301 : 302) : null,
            CorsEnabled = w.IsCorsEnabled,
            Cors = w.CorsFactor,
            FullyCustomMode = w.IsFullyCustomMode,
            FullyCustomCode = string.IsNullOrEmpty(w.FullyCustomCode) ? null : w.FullyCustomCode,
            Starred = w.Starred == Lang.Common_Yes,
            Enabled = w.IsEnabled
        };
    }

    // -------------------- ④ SSL 颁发/吊销 --------------------

    /// <summary>契约 ④ SSL 颁发。</summary>
    public Task<CertIssueResult> IssueCertificateAsync(
        string commonName, IReadOnlyList<string> domains, string algorithm, string keyLength,
        string method, string? usagePurpose, int? validDays, string? ca) =>
        BridgeCertService.IssueAsync(commonName, domains, algorithm, keyLength,
            method, usagePurpose, validDays, ca);

    /// <summary>契约 ④ SSL 重签。</summary>
    public async Task<CertReissueResult> ReissueCertificatesAsync(string scope, string? serial, bool force)
    {
        // 仅在 (a) Reissued 非空 且 (b) 当前 Web 服务器已安装时，经 ManageWebServer 应用；
        // 否则不调用。
        CertReissueResult result =
            await BridgeCertService.ReissueAsync(scope, serial, force);

        // Reissue results are applied only when the reissue succeeded, at least one certificate
        // was reissued, and the web server named by ActiveWebServerName is installed. Otherwise no
        // web server action is taken.
        if (result.Success && result.Reissued.Count > 0 &&
            DatabaseHelper.IsServiceInstalled(ActiveWebServerName(), daa.eqy.Px()))
        {
            // This awaits the web server action but ignores its outcome. The reissue result is
            // returned unchanged whether or not the action succeeded.
            await ServiceManager.ManageWebServer(daa.eqy.Qp());
        }

        return result;
    }

    // -------------------- ④ hosts 写 --------------------

    /// <summary>契约 ④ hosts upsert。</summary>
    public HostOpResult UpsertHost(string ip, string domain, string? comment = null) =>
        BridgeHostService.Upsert(ip, domain, comment);

    // -------------------- ③ 写：包安装/卸载 --------------------

    /// <summary>契约 ③ 安装包 + 进度。</summary>
    public Task<PackageInstallResult> InstallPackageAsync(
        string name, string majorVersion, IProgress<PackageProgress>? progress) =>
        PackageInstallService.InstallAsync(name, majorVersion, progress);

    /// <summary>已安装且在列表显示的包。</summary>
    public IReadOnlyList<InstalledPackageRecord> ListInstalledPackages() =>
        (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
            .Where(s => s.IsInstalled && s.IsShowOnList)
            .Select(ToInstalledPackageRecord)
            .ToList();

    /// <summary>可用包：按服务名分组，列出非空主版本并标记是否含 VIP 版本。</summary>
    public IReadOnlyList<AvailablePackageRecord> ListAvailablePackages() =>
        (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
            .Where(s => s.IsShowOnList)
            .GroupBy(s => s.ServiceName, StringComparer.OrdinalIgnoreCase)
            .Select(g => new AvailablePackageRecord
            {
                Name = g.Key,
                Versions = g.Select(s => s.MajorVersion).Where(v => !string.IsNullOrEmpty(v)).Distinct().ToList(),
                Vip = g.Any(s => s.IsVip)
            })
            .ToList();

    // -------------------- ③ 写：版本切换 --------------------

    /// <summary>契约 ③ 切换版本。</summary>
    public Task<VersionSwitchResult> SwitchVersionAsync(string package, string majorVersion) =>
        VersionSwitchService.SwitchVersionAsync(package, majorVersion);

    // -------------------- ④ database 只读 --------------------

    /// <summary>契约 ④ 读：数据库列表。</summary>
    public Task<DatabaseListResult> ListDatabasesAsync(string engine) =>
        DatabaseService.ListDatabasesAsync(engine);

    // -------------------- ④ certificates/hosts/system --------------------

    /// <summary>契约 ④ 读：证书列表。</summary>
    public IReadOnlyList<CertificateRecord> ListCertificates() =>
        DatabaseHelper.GetAllCertificates().Select(c => new CertificateRecord
        {
            Serial = c.SerialNumber,
            CommonName = c.CommonName,
            Domains = SplitDomainList(c.San),
            Type = c.UsagePurpose,
            ManagedBy = c.ManagedBy,
            NotAfter = c.ExpiresAt,
            Id = c.Id.ToString(),
            RequestMethod = c.RequestMethod,
            CertStatus = c.CertStatus,
            KeyLength = c.KeyLength,
            UsagePurpose = c.UsagePurpose,
            HostIds = SplitDomainList(c.HostIDs),
            IssuedAt = c.IssuedAt
        }).ToList();

    /// <summary>契约 ④ 读：hosts 列表。</summary>
    public IReadOnlyList<HostRecord> ListHosts() =>
        HostsManager.GetHost().Select(h => new HostRecord
        {
            Ip = h.IpAddress,
            Domain = h.Domain,
            Enabled = true, // 仅 VelraNo 托管块的有效行；无启用开关视图
            Comment = string.IsNullOrEmpty(h.Comment) ? null : h.Comment
        }).ToList();

    /// <summary>
    /// 契约 ④-diagnostics 读。同步阻塞至诊断完成再返回，90 秒超时。
    /// </summary>
    public IReadOnlyList<DiagnosticCheck> RunDiagnostics()
    {
        // A new orchestrator is built for every call, so no diagnostic state carries over between
        // runs.
        DiagnosticsOrchestrator orchestrator = DiagnosticsBootstrap.Build();
        // The token source cancels 90 seconds after creation. It is disposed when the method
        // returns, after the results have been mapped.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(90));
        // This blocks the calling thread until the run finishes. GetAwaiter().GetResult() rethrows
        // the task's original exception rather than wrapping it in AggregateException.
        IReadOnlyList<VelraNo.Models.Diagnostics.DiagnosticResult> results = orchestrator.RunAsync(cts.Token).GetAwaiter().GetResult();
        return DiagnosticMapper.ToWireChecks(results);
    }

    /// <summary>本地 Ollama 模型列表（读 ollama_models 表），未安装服务返回 null。</summary>
    public IReadOnlyList<OllamaModelRecord>? ListOllamaModels()
    {
        // Returning null rather than an empty list lets callers tell "service not installed" apart
        // from "installed but no models". Any installed item with the matching ServiceName counts.
        if (!(AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
                .Any(s => s.ServiceName.Equals(daa.eqy.aVh(), StringComparison.OrdinalIgnoreCase) &&
                          s.IsInstalled))
            return null;
        // Rows are mapped one to one from the model table, and only an empty size becomes null.
        return DatabaseHelper.GetAllAiModelEntities().Select(m => new OllamaModelRecord
        {
            Name = m.ModelName,
            Parameter = m.ModelParameter,
            Installed = m.Installed,
            Size = string.IsNullOrEmpty(m.ModelSize) ? null : m.ModelSize
        }).ToList();
    }

    /// <summary>契约 ⑦ 备份列表。</summary>
    public IReadOnlyList<BackupRecord> ListBackups() => BridgeBackupReadService.ListBackups();

    /// <summary>契约 ⑦ GetSchedule.</summary>
    public BackupSchedule GetBackupSchedule() => BridgeBackupReadService.GetSchedule();

    /// <summary>契约 ⑤ 读：服务配置快照。</summary>
    public ServiceConfigResult ReadServiceConfig(string service, string version) =>
        BridgeConfigReadService.Read(service, version);

    /// <summary>契约 ⑤ 写服务配置字段。</summary>
    public Task<ConfigWriteResult> WriteServiceConfigAsync(string service, string version,
        IReadOnlyDictionary<string, System.Text.Json.Nodes.JsonNode> fields) =>
        BridgeConfigWriteService.WriteAsync(service, version, fields);

    /// <summary>契约 ⑦ Create：按分类创建备份。</summary>
    public Task<BackupCreateResult> CreateBackupAsync(string category, IReadOnlyList<string> ids) =>
        BridgeBackupWriteService.CreateAsync(category, ids);

    /// <summary>契约 ⑦-2 Restore。</summary>
    public Task<BackupRestoreResult> RestoreBackupAsync(string backupId) =>
        BridgeBackupWriteService.RestoreAsync(backupId);

    /// <summary>契约 ⑦-3 Delete。</summary>
    public Task<BackupDeleteResult> DeleteBackupAsync(string backupId) =>
        BridgeBackupWriteService.DeleteAsync(backupId);

    // -------------------- 一次性数据/快照 --------------------

    /// <summary>契约 ⑥ GetSystemInfo（一次性）：平台、系统版本、App 版本、CPU 架构/核数、内存总量。</summary>
    public SystemInfoResult GetSystemInfo()
    {
        // OsVersion and CpuArchitecture come from a fresh SystemInfo per call, and Platform uses
        // the same source as the Platform property.
        var si = new SystemInfo();
        // CpuCores is the logical processor count visible to this process. MemoryTotalBytes is the
        // memory the GC considers available, which can be lower than physical RAM when a memory
        // limit applies.
        return new SystemInfoResult
        {
            Platform = daa.eqy.axg(),
            OsVersion = si.OsVersion,
            AppVersion = AppVersion,
            CpuArchitecture = si.CpuArchitecture,
            CpuCores = Environment.ProcessorCount,
            MemoryTotalBytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes
        };
    }

    /// <summary>系统监控指标：可选附带历史与网络数据。</summary>
    public Task<JsonObject> GetSystemMetricsAsync(bool includeHistory, bool includeNetwork) =>
        PublicStatsCollector.BuildPublicStatsBodyAsync(includeHistory, includeNetwork);

    // -------------------- FRP/Cloudflared/Ngrok/Pinggy --------------------

    /// <summary>
    /// FRP/Cloudflared/Ngrok/Pinggy 四段分别读自 4 个 *ConfigModel JSON 设置键，恰 4 行。
    /// ServiceStatus 由缓存的服务项推导。
    /// </summary>
    public IReadOnlyList<TunnelRecord> ListTunnels()
    {
        // A missing or undecodable setting falls back to a new default model. That way each tool
        // still gets its record, with default settings and whatever rows the default list holds.
        FrpConfigModel frp = ReadModel<FrpConfigModel>(daa.eqy.CSX()) ?? new FrpConfigModel();
        CloudflaredConfigModel cf = ReadModel<CloudflaredConfigModel>(daa.eqy.CSP()) ?? new CloudflaredConfigModel();
        NgrokConfigModel ngrok = ReadModel<NgrokConfigModel>(daa.eqy.CSZ()) ?? new NgrokConfigModel();
        PinggyConfigModel pinggy = ReadModel<PinggyConfigModel>(daa.eqy.CsG()) ?? new PinggyConfigModel();

        // Settings values are copied straight from the model, so an unset model field appears as a
        // null value under its key.
        var frpRecord = new TunnelRecord
        {
            Tool = daa.eqy.pI(),
            Settings = new Dictionary<string, string>
            {
                [daa.eqy.awy()] = frp.ServerAddress,
                [daa.eqy.awZ()] = frp.ServerPort,
                [daa.eqy.awz()] = frp.AuthToken
            },
            Websites = frp.FrpDomainInfoList.Select(d => new TunnelWebsiteRow
            {
                LocalDomain = d.LocalDomain,
                CustomDomain = d.ExternalDomain,
                AcmeCertName = d.CertFile
            }).ToList(),
            ServiceStatus = ServiceStatus(daa.eqy.pI())
        };

        // Each Cloudflared row repeats the tunnel-wide PrimaryDomain. HasCertFile is set only on
        // this record, and the other three leave it at its default.
        var cfRecord = new TunnelRecord
        {
            Tool = daa.eqy.pJ(),
            Settings = new Dictionary<string, string>
            {
                [daa.eqy.cEG()] = cf.TunnelId,
                [daa.eqy.aXG()] = cf.PrimaryDomain
            },
            Websites = cf.CloudflaredTunnelDomainList.Select(d => new TunnelWebsiteRow
            {
                LocalDomain = d.LocalDomain,
                SubDomain = d.SubDomain,
                PrimaryDomain = cf.PrimaryDomain
            }).ToList(),
            ServiceStatus = ServiceStatus(daa.eqy.pJ()),
            HasCertFile = CloudflaredCertExists()
        };

        // Only the auth token is exposed as a setting for this tool. Its rows carry local and
        // external domains.
        var ngrokRecord = new TunnelRecord
        {
            Tool = daa.eqy.pi(),
            Settings = new Dictionary<string, string>
            {
                [daa.eqy.awz()] = ngrok.AuthToken
            },
            Websites = ngrok.NgrokDomainInfoList.Select(d => new TunnelWebsiteRow
            {
                LocalDomain = d.LocalDomain,
                CustomDomain = d.ExternalDomain
            }).ToList(),
            ServiceStatus = ServiceStatus(daa.eqy.pi())
        };

        // This tool has the same shape as the previous one: one auth-token setting and
        // local/external domain rows.
        var pinggyRecord = new TunnelRecord
        {
            Tool = daa.eqy.pj(),
            Settings = new Dictionary<string, string>
            {
                [daa.eqy.awz()] = pinggy.AuthToken
            },
            Websites = pinggy.PinggyDomainInfoList.Select(d => new TunnelWebsiteRow
            {
                LocalDomain = d.LocalDomain,
                CustomDomain = d.ExternalDomain
            }).ToList(),
            ServiceStatus = ServiceStatus(daa.eqy.pj())
        };

        // The list always holds these four records in this fixed order, whether or not each tool
        // is configured or installed.
        return new List<TunnelRecord> { frpRecord, cfRecord, ngrokRecord, pinggyRecord };
    }

    private static BridgeServiceStatus ServiceStatus(string toolName)
    {
        // This takes the first cached item with the matching ServiceName. When several versions
        // exist, only that first item decides the status, and no live process query is made,
        // unlike GetServiceLiveStatus.
        ServiceItemModel? item = (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
            .FirstOrDefault(i => i.ServiceName.Equals(toolName, StringComparison.OrdinalIgnoreCase));
        // A tool absent from the cached list is reported as NotInstalled rather than causing an
        // error.
        return item != null ? BridgeServiceMapper.FromCached(item.IsInstalled, item.IsService, item.State) : BridgeServiceStatus.NotInstalled;
    }

    /// <summary>
    /// This only checks that a fixed file exists under the user profile folder, without reading or
    /// validating it.
    /// </summary>
    private static bool CloudflaredCertExists() =>
        File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), daa.eqy.CSN(), daa.eqy.CSn()));

    /// <summary>
    /// 从 SQLite 设置键（存的是 JSON）反序列化读回隧道模型；缺失/损坏返回 null（调用方降级空段）。
    /// </summary>
    internal static T? ReadModel<T>(string settingKey)
    {
        string? json = DatabaseHelper.GetSettingValueByName(settingKey);
        // Missing and empty settings return default without attempting to parse.
        if (string.IsNullOrEmpty(json)) return default;
        try
        {
            // With default serializer options, property names must match case-sensitively. A
            // stored JSON null also yields default.
            return JsonSerializer.Deserialize<T>(json);
        }
        catch (Exception ex)
        {
            // A parse failure is logged with the setting key and treated like a missing setting,
            // so the caller falls back to an empty model.
            DebugLog.Log(daa.eqy.cEg() + settingKey + daa.eqy.auM() + ex.Message, daa.eqy.cEH(), daa.eqy.cEh());
            return default;
        }
    }

    /// <summary>契约 ⑥ UpdateTunnel。</summary>
    public Task<TunnelUpdateResult> UpdateTunnelAsync(TunnelUpdateRequest request) =>
        BridgeTunnelWriteService.UpdateAsync(request);

    /// <summary>契约 ⑥ DeleteTunnel。</summary>
    public Task<TunnelDeleteResult> DeleteTunnelAsync(string tool) =>
        BridgeTunnelWriteService.DeleteAsync(tool);

    /// <summary>契约 ⑦ SetSchedule.</summary>
    public Task<BackupScheduleUpdateResult> SetBackupScheduleAsync(BackupScheduleUpdateRequest request) =>
        BridgeBackupScheduleService.SetScheduleAsync(request);

    /// <summary>订阅信息：未登录返回 NotLoggedIn，否则读 SubscriptionModel 缓存。</summary>
    public SubscriptionInfo GetSubscription()
    {
        // 未登录 → NotLoggedIn。
        if (!VelraNo.Models.UserDetailsModel.Instance.IsUserLogin)
            return SubscriptionInfo.NotLoggedIn;
        // BillingCycle and PlanStatus turn empty strings into null, and every other field is
        // copied from the cached model as-is.
        SubscriptionModel m = SubscriptionModel.Instance;
        return new SubscriptionInfo
        {
            LoggedIn = true,
            Plan = m.Plan,
            IsTrial = m.IsTrial,
            BillingCycle = string.IsNullOrEmpty(m.BillingCycle) ? null : m.BillingCycle,
            StartsAt = m.PlanStartsAt,
            EndsAt = m.EndsAt,
            Vip = m.IsUserVIP,
            PlanStatus = string.IsNullOrEmpty(m.PlanStatus) ? null : m.PlanStatus,
            Recurring = m.Recurring,
            Quantity = m.Quantity,
            TrialEndsAt = m.TrialEndsAt,
            LastCheckedAt = m.LastCheckedAt,
            NextCheckAt = m.NextCheckAt
        };
    }

    /// <summary>契约 ③ 启用包。</summary>
    public Task<PackageEnableResult> EnablePackageAsync(string name) =>
        PackageEnableService.EnableAsync(name);

    /// <summary>契约 ③ 禁用包。</summary>
    public Task<PackageEnableResult> DisablePackageAsync(string name) =>
        PackageEnableService.DisableAsync(name);

    /// <summary>契约 ④ 网站开关。</summary>
    public Task<bool> SetWebsiteEnabledByNameAsync(string name, bool enabled) =>
        HostManager.SetWebsiteEnabledByNameAsync(name, enabled);

    /// <summary>契约 ④ 网站编辑。</summary>
    public Task<WebsiteSaveResult> UpdateWebsiteAsync(UpdateWebsiteRequest request) =>
        HostManager.UpdateWebsiteByNameAsync(request);

    // -------------------- 删除路径 --------------------

    /// <summary>契约 ② 按序列号删 SSL 证书。</summary>
    public Task<CertDeleteResult> DeleteCertificateAsync(string serial) =>
        BridgeCertService.DeleteBySerialAsync(serial);

    /// <summary>契约 ② 按主机名 hostId 批量吊销并删除该主机名名下全部 SSL 证书。</summary>
    public Task<CertDeleteResult> DeleteCertificateByHostIdAsync(string hostId) =>
        BridgeCertService.DeleteByHostIdAsync(hostId);

    /// <summary>契约 ④ 按域名删 hosts 记录。</summary>
    public HostOpResult DeleteHost(string domain) => BridgeHostService.DeleteByDomain(domain);

    /// <summary>契约 ③ 卸包。</summary>
    public Task<PackageUninstallResult> UninstallPackageAsync(string name) =>
        PackageUninstallService.UninstallAsync(name);

    /// <summary>契约 ④ 数据库设新 root 密码。</summary>
    public Task<DatabasePasswordResult> SetDatabasePasswordAsync(string engine, string newPassword) =>
        DatabaseService.SetRootPasswordAsync(engine, newPassword);

    /// <summary>契约 ④-重置 数据库重置 root 密码。</summary>
    public Task<DatabasePasswordResult> ResetDatabasePasswordAsync(string engine) =>
        DatabaseService.ResetRootPasswordAsync(engine);

    /// <summary>契约 ⑧ 删除本地 Ollama 模型。</summary>
    public Task<OllamaRemoveModelResult> RemoveOllamaModelAsync(string modelName, string modelParameter) =>
        BridgeOllamaService.RemoveModelAsync(modelName, modelParameter);

    // -------------------- 共享辅助 --------------------

    /// <summary>
    /// 读 InformationalVersion 并去掉 '+' 之后的构建元数据段；缺失时返回回退值。
    /// </summary>
    private static string ComputeAppVersion()
    {
        // GetExecutingAssembly is the assembly that contains this gateway, so the version follows
        // that binary.
        string? informational = Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;
        // Without the attribute, or with an empty value, a fixed fallback string is used.
        if (string.IsNullOrEmpty(informational)) return daa.eqy.afl();
        int plus = informational.IndexOf('+');
        // For example, "2.0.1+build7" gives "2.0.1", and a string with no '+' is returned
        // unchanged. A leading '+' has index 0, fails the > 0 test, and the whole string is kept.
        return plus > 0 ? informational.Substring(0, plus) : informational;
    }

    /// <summary>当前 Web 服务器标识（按设置值映射，未设时取默认值）。</summary>
    private static string ActiveWebServerName()
    {
        string? webServerType = DatabaseHelper.GetSettingValueByName(daa.eqy.aSZ());
        // An unset setting is replaced by the first known value, so the first branch below then
        // applies.
        if (string.IsNullOrEmpty(webServerType))
            webServerType = daa.eqy.py();
        if (webServerType == daa.eqy.py())
            return daa.eqy.pF();
        if (webServerType == daa.eqy.aSz())
            return daa.eqy.pf();
        if (webServerType == daa.eqy.pZ())
            return daa.eqy.pG();
        // Setting values other than the three recognised ones are lowercased and used directly as
        // the service name to check for installation.
        return webServerType.ToLowerInvariant();
    }

    /// <summary>
    /// This is an instance method only because it calls GetDefaultMajorVersion. Versions are
    /// de-duplicated with ordinal string equality.
    /// </summary>
    private PackageGroup ToPackageGroup(IGrouping<string, PackageInfo> group) => new PackageGroup
    {
        Name = group.Key,
        Versions = group.Select(p => p.Version).Distinct().ToList(),
        Current = GetDefaultMajorVersion(group.Key)
    };

    /// <summary>
    /// IsDefault needs a non-empty MajorVersion that exactly equals the stored default. Services
    /// without a DefaultMajorKeys entry are never marked default.
    /// </summary>
    private InstalledPackageRecord ToInstalledPackageRecord(ServiceItemModel s) => new InstalledPackageRecord
    {
        Name = s.ServiceName,
        DisplayName = s.DisplayName,
        MajorVersion = s.MajorVersion,
        Version = s.Version,
        State = BridgeServiceMapper.FromCached(s.IsInstalled, s.IsService, s.State),
        IsEnabled = s.IsEnabled,
        Category = s.Category,
        IsDefault = !string.IsNullOrEmpty(s.MajorVersion) && s.MajorVersion == GetDefaultMajorVersion(s.ServiceName)
    };

    /// <summary>把逗号分隔的域名串拆出列表（网站/SSL 两处复用）。</summary>
    private static IReadOnlyList<string> SplitDomainList(string? domains)
    {
        // Null or empty input gives an empty list rather than a list holding one empty string.
        if (string.IsNullOrEmpty(domains)) return new List<string>();
        // Entries are trimmed and blanks dropped. For example, " a.test, ,b.test" gives ["a.test",
        // "b.test"].
        return domains.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
    }

    /// <summary>空串 → null。</summary>
    private static string? NullIfEmpty(string? v) => string.IsNullOrEmpty(v) ? null : v;

    /// <summary>端口文本→整数，解析失败取 def。</summary>
    private static int ParsePortText(string? text, int def) => int.TryParse(text, out int p) ? p : def;

    /// <summary>端口文本→可空（null/损坏视为 null，不代 0）。</summary>
    private static int? ParsePortNullable(string? text) => int.TryParse(text, out int p) ? p : (int?)null;

}

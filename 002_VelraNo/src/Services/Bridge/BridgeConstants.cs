using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelraNo.Services.Bridge;

// Method names, parameter keys and messages of the bridge's JSON-RPC wire (missing from every router piece;
// the method names follow the few that survive in comments: server.list, server.portcheck, pkg.list, backup.*, host.*).

/// <summary>Method names the dispatcher routes (<see cref="BridgeRouter.DispatchAsync"/>).</summary>
public static class BridgeMethods
{
    public const string Handshake = "bridge.handshake";
    public const string Ping = "bridge.ping";
    public const string ServerList = "server.list";
    public const string ServerStatus = "server.status";
    public const string ServerLog = "server.log";
    public const string ServerPortCheck = "server.portcheck";
    public const string SiteList = "site.list";
    public const string SiteGet = "site.get";
    public const string SiteCreate = "site.create";
    public const string SiteUpdate = "site.update";
    public const string SiteDelete = "site.delete";
    public const string SiteEnable = "site.enable";
    public const string Env = "env.get";
    public const string PkgList = "pkg.list";
    public const string PkgAvailable = "pkg.available";
    public const string SystemInfo = "system.info";
    public const string TunnelList = "tunnel.list";
    public const string TunnelDetail = "tunnel.get";
    public const string CertList = "certificate.list";
    public const string CertIssue = "certificate.issue";
    public const string CertReissue = "certificate.reissue";
    public const string CertDelete = "certificate.delete";
    public const string BackupCreate = "backup.create";
    public const string BackupRestore = "backup.restore";
    public const string BackupDelete = "backup.delete";
    public const string BackupSetSchedule = "backup.set_schedule";
    public const string HostList = "host.list";
    public const string HostUpsert = "host.upsert";
    public const string HostDelete = "host.delete";
    public const string Diagnostics = "runtime.diagnostics";
    public const string OllamaModelList = "ollama.list";
    public const string BackupList = "backup.list";
    public const string BackupScheduleGet = "backup.get_schedule";
    public const string ConfigRead = "runtime.config_read";
    public const string SubscriptionGet = "subscription.get";
    public const string ServiceStart = "service.start";
    public const string ServiceStop = "service.stop";
    public const string ServerStart = "server.start";
    public const string ServerStop = "server.stop";
    public const string ServerRestart = "server.restart";
    public const string PkgUninstall = "pkg.uninstall";
    public const string SystemMetrics = "system.metrics";
    public const string TunnelUpdate = "tunnel.update";
    public const string TunnelDelete = "tunnel.delete";
    public const string VersionSwitch = "version.switch";
    public const string ConfigWrite = "runtime.config_write";
    public const string DatabaseCreate = "database.create";
    public const string DatabaseList = "database.list";
    public const string DatabasePasswordReset = "database.password_reset";
    public const string DatabasePasswordSet = "database.password_set";
    public const string OllamaModelRemove = "ollama.remove";
    public const string PkgEnable = "pkg.enable";
    public const string PkgDisable = "pkg.disable";
    public const string PkgInstall = "pkg.install";
    // the parameter carrying a destructive call's confirmation, and the error codes of bad parameters / failed actions
    public const string ConfirmTokenKey = "confirmToken";
    public const int ErrBadParams = -32004;
    public const int ErrCertFailed = -32003;
    // log viewer methods (the router's known log names)
    public const string LogTerminal = "log.terminal";
    public const string LogDataRead = "log.data_read";
    public const string LogDataPoll = "log.data_poll";
    public const string LogStop = "log.stop";
    public const string LogStatus = "log.status";
    public const string LogClean = "log.clean";
    public const string LogDownload = "log.download";
    public const string LogClose = "log.close";
    public const string LogList = "log.list";
    public const string DomainLogData = "domain_log.data";
    public const string DomainLogOpen = "domain_log.open";
    public const string DomainLogStatus = "domain_log.status";
    public const string LogTunnelPoll = "log.tunnel_poll";
    public const string LogViewData = "log.view_data";
    public const string LogContent = "log.content";
}

/// <summary>Notifications the bridge sends while a call runs.</summary>
public static class NotificationMethods
{
    public const string PackageProgress = "pkg.progress";
}

/// <summary>Reports each value at once on the reporting thread (Progress&lt;T&gt; would post it later).</summary>
public sealed class SynchronousProgress<T>(Action<T> handler) : IProgress<T>
{
    public void Report(T value) => handler(value);
}

/// <summary>Parameter keys, tunnel tools and validation messages.</summary>
public static class BridgeMethodSchemas
{
    public const string AtLeastOneParamError = "at least one parameter is invalid";
    public const string AuthErrorMessage = "unauthorized: bad or missing token";
    public const string BackupFolderParamError = "backup folder parameter is invalid";
    public const string BackupScheduleUnknownParamPrefix = "unknown parameter: ";
    public const string EnabledParamError = "enabled parameter is invalid";
    public const string ErrorListSeparator = ", ";
    public const string EveryPeriodParamError = "every period parameter is invalid";
    public const string EveryPeriodParamUnknownError = "every period parameter unknown is invalid";
    public const string ModulesParamItemError = "modules parameter item is invalid";
    public const string ModulesParamShapeError = "modules parameter shape is invalid";
    public const string ModulesParamUnknownModulePrefix = "modules: unknown module ";
    public const string ModulesParamUnknownModuleSuffix = " (known: ";
    public const string MonthDayParamError = "month day parameter is invalid";
    public const string NotificationsEnableSuccessKey = "ok";
    public const string ParamKeyAcmeCertName = "acmeCertName";
    public const string ParamKeyAllowCredentials = "allowCredentials";
    public const string ParamKeyAllowHeaders = "allowHeaders";
    public const string ParamKeyAllowMethods = "allowMethods";
    public const string ParamKeyAllowOrigin = "allowOrigin";
    public const string ParamKeyAuthToken = "authToken";
    public const string ParamKeyBackupFolder = "backupFolder";
    // the confirmation token a write comes back with (BridgeRouter.TryConfirm), the one extra key the write parsers accept
    public const string ParamKeyClientRequestId = BridgeMethods.ConfirmTokenKey;
    public const string ParamKeyCors = "cors";
    public const string ParamKeyCustomDomain = "customDomain";
    public const string ParamKeyEnabled = "enabled";
    public const string ParamKeyEveryPeriod = "everyPeriod";
    public const string ParamKeyExposedHeaders = "exposedHeaders";
    public const string ParamKeyHandshakeToken = "token";
    public const string ParamKeyHasCertFile = "hasCertFile";
    public const string ParamKeyLocalDomain = "localDomain";
    public const string ParamKeyMaxAge = "maxAge";
    public const string ParamKeyModules = "modules";
    public const string ParamKeyMonthDay = "monthDay";
    public const string ParamKeyPrimaryDomain = "primaryDomain";
    public const string ParamKeyRequestHeaders = "requestHeaders";
    public const string ParamKeyRequestMethods = "requestMethods";
    public const string ParamKeyRetentionDays = "retentionDays";
    public const string ParamKeyServerAddr = "serverAddr";
    public const string ParamKeyServerPort = "serverPort";
    public const string ParamKeySettings = "settings";
    public const string ParamKeySubDomain = "subDomain";
    public const string ParamKeyTime = "time";
    public const string ParamKeyTool = "tool";
    public const string ParamKeyWebsites = "websites";
    public const string ParamKeyWeekDay = "weekDay";
    public const string RetentionParamError = "retention parameter is invalid";
    public const string ServicesCategoryCloudflared = "cloudflared";
    public const string ServicesCategoryFrp = "frp";
    public const string ServicesCategoryNgrok = "ngrok";
    public const string ServicesCategorySsh = "pinggy";
    public const string SystemIntegrationCallFailedMessage = "system call failed";
    public const string TimeParamError = "time parameter is invalid";
    public const string TimeParamFormatError = "time parameter format is invalid";
    public const string TunnelParamPrefix = "parameter ";
    public const string TunnelParamStringTypeSuffix = " must be a string";
    public const string TunnelServerPortRangeMessage = "tunnel server port range";
    public const string TunnelToolRequired = "tunnel tool required";
    public const string TunnelUnknownParamForToolPrefix = "unknown parameter ";
    public const string TunnelUnknownParamForToolSuffix = "";
    public const string TunnelUnknownToolPrefix = "unknown tunnel tool: ";
    public const string TunnelWebsiteUnknownKeyForToolPrefix = " for tool ";
    public const string TunnelWebsiteUnknownKeyPrefix = "websites: unknown key ";
    public const string TunnelWebsiteUpdateLocalDomainRequired = "tunnel website update local domain required";
    public const string TunnelWebsiteUpdateParseFailureMessage = "tunnel website update parse failure";
    public const string TunnelWebsitesParamItemShapeError = "tunnel websites parameter item shape is invalid";
    public const string TunnelWebsitesParamShapeError = "tunnel websites parameter shape is invalid";
    public const string WeekDayParamError = "week day parameter is invalid";
    public const string WeekDayParamUnknownError = "week day parameter unknown is invalid";
}

/// <summary>Wire values of the website options.</summary>
public static class BridgeOptionNames
{
    public static class ServerValues { public const string Nginx = "nginx"; public const string Apache = "apache"; public const string Caddy = "caddy"; }
    public static class SchemeValues { public const string Http = "http"; public const string Https = "https"; public const string HttpHttps = "http_https"; }
    public static class SslModeValues { public const string Velrano = "velrano"; public const string Acme = "acme"; public const string Custom = "custom"; }
    public static class TypeValues { public const string Php = "php"; public const string Static = "static"; public const string Rproxy = "rproxy"; public const string Redirect = "redirect"; }
}

/// <summary>Keys of the system-info and tunnel replies.</summary>
public static class BridgeWire
{
    public static class SystemInfo
    {
        public const string Platform = "platform";
        public const string OsVersion = "osVersion";
        public const string AppVersion = "appVersion";
        public const string Cpu = "cpu";
        public const string Architecture = "architecture";
        public const string CpuCores = "cores";
        public const string Memory = "memory";
        public const string MemoryTotalBytes = "totalBytes";
    }
    public static class TunnelList { public const string Tunnels = "tunnels"; }
    public static class TunnelInstall { public const string ServiceStatusSegment = "serviceStatus"; }
}

/// <summary>Serializer options for records put on the wire.</summary>
public static class BridgeJson
{
    public static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}

/// <summary>Diagnostic check ids and the scopes they are grouped under.</summary>
public static class DOCTOR
{
    public const string CHECK_VERSION = "version";
    public const string CHECK_HOSTS = "hosts";
    public const string CHECK_WEBSERVER = "webserver";
    public const string CHECK_PHP = "php";
    public const string CHECK_PYTHON = "python";
    public const string CHECK_DATABASE = "database";
    public const string CHECK_WEBSITES = "websites";
    public const string CHECK_NODE_MANAGER = "node_manager";
    public const string CHECK_PUBLIC_PORTS = "public_ports";
    public const string CHECK_LOCAL_PORT_80 = "local_port_80";
    public const string CHECK_REMOTE_PORT_80 = "remote_port_80";
    public const string CHECK_MULTI_WEBSERVERS = "multi_webservers";
    public const string SCOPE_CORE = "core";
    public const string SCOPE_WEBSERVER = "webserver";
    public const string SCOPE_PHP = "php";
    public const string SCOPE_PYTHON = "python";
    public const string SCOPE_DATABASE = "database";
    public const string SCOPE_WEBSITES = "websites";
    public const string SCOPE_NODE = "node";
    public const string SCOPE_PORTS = "ports";
    public const string SCOPE_GENERAL = "general";
}

/// <summary>Detail texts the bridge's result records carry.</summary>
public static class PersistedString
{
    public const string DesktopBackupNotFoundDetail = "backup not found";
}

/// <summary>Error texts of the router's service, package, tunnel and version-switch handlers (prefix + value + suffix).</summary>
public static class BridgeMessages
{
    public static string KeyRequired() => "key is required";
    public static string MetricsFetchFailed() => "metrics fetch failed";
    public static string MetricsIntervalMustBeInt() => "intervalMs must be an integer";
    public static string MetricsSamplesMustBeInt() => "samples must be an integer";
    public static string PackageNotInstalled() => "package not installed: ";
    public static string PackageRequiresStoppedPrefix() => "stop the service before uninstalling ";
    public static string PackageUninstallFailed() => "package uninstall failed";
    public static string ServiceActionFailed() => "service action failed";
    public static string ServiceActionTimedOutPrefix() => "the service action timed out after ";
    public static string ServiceActionTimedOutSuffix() => " s";
    public static string ServiceKeyInvalid() => "service must be one of php, nodejs, python, ruby, java";
    public static string ServiceNotFound() => "unknown service: ";
    public static string TunnelDeleteFailed() => "tunnel delete failed";
    public static string TunnelUnknownParamPrefix() => "unknown parameter: ";
    public static string TunnelUpdateFailed() => "tunnel update failed";
    public static string VersionNotFound() => "version not found: ";
    public static string VersionRequired() => "version required";
    public static string VersionRequiredForServicePrefix() => "";
    public static string VersionRequiredForServiceSuffix() => " has several versions: give version";
    public static string VersionSeparator() => " ";
    public static string VersionSwitchFailed() => "version switch failed";
    public static string VersionSwitchInvalidKeyPrefix() => "";
    public static string VersionSwitchInvalidKeySuffix() => " is not installed in version ";
}

/// <summary>Number format of values written into messages.</summary>
public static class JsonInvariant
{
    public static readonly System.Globalization.NumberFormatInfo NumberFormat = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
}

/*
 * Checks that the configuration for locally installed services is in place. First it validates the
 * stored command-line PHP selection. Then it sends each installed and enabled service in the list
 * to a validator chosen by its lowercase name. Each validator appends translated rows to one
 * shared detail list and returns whether it found a failure. These results are OR-ed into one flag
 * that makes the result Fail. The database validators check the data directory and try a live
 * connection only when the service reports as running. Service status and setting lookups are
 * delegates, and their defaults swallow exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Models.Diagnostics;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;
using MySqlConnector;
using Npgsql;

namespace VelraNo.Services.Diagnostics.Checks
{
    public sealed class ConfigCheck : IDiagnosticCheck
    {
        public string Name => "诊断.检查.配置";

        /// <summary>
        /// The timeout, in seconds, is written into both the MySQL and the PostgreSQL connection
        /// strings, so an unreachable server fails within roughly this long instead of stalling the
        /// check.
        /// </summary>
        private const int _connectTimeoutSeconds = 3;
        private const string _pgAdapter = "127.0.0.1";
        private const string _redisHost = "127.0.0.1";
        private const string _configRoot = "etc";

        /// <summary>
        /// The services to inspect. Only entries that are both installed and enabled reach a
        /// validator.
        /// </summary>
        private readonly IReadOnlyList<ServiceItemModel> _snapshot;
        private readonly IConfigValidator _validator;
        private readonly Func<string, bool> _isServiceRunning;
        private readonly Func<string, string?> _getSetting;

        public ConfigCheck(
            IReadOnlyList<ServiceItemModel> services,
            IConfigValidator validator,
            Func<string, bool>? isServiceRunning = null,
            Func<string, string?>? getSetting = null)
        {
            _snapshot = services;
            _validator = validator;
            // The default status lookup treats any exception from ServiceManager as not running. A
            // status failure therefore skips the connection test instead of aborting the whole
            // check.
            _isServiceRunning = isServiceRunning ?? (name => {
                try { return ServiceManager.GetServiceStatus(name) == ServiceStatus.Running; }
                catch { return false; }
            });
            // The default setting lookup returns null on any error. The code below treats that
            // like a missing setting: the PHP version falls back to Undefined and the connection
            // configs fall back to default models.
            _getSetting = getSetting ?? (name => {
                try { return DatabaseHelper.GetSettingValueByName(name); }
                catch { return null; }
            });
        }

        public Task<DiagnosticResult> RunAsync(CancellationToken ct) {
            var details = new List<DiagnosticDetail>();
            bool hasFail = false;

            // PHP ini validation runs once, before the loop, whether or not a PHP service appears
            // in the list.
            hasFail |= RunPhpIniValidation(details);
            ct.ThrowIfCancellationRequested();

            foreach (var s in _snapshot)
            {
                ct.ThrowIfCancellationRequested();
                if (!s.IsInstalled || !s.IsEnabled) continue;
                // Dispatch ignores case, and both mysql and mariadb go to ValidateMySql. Names not
                // listed here add no details and cannot cause a failure.
                switch (s.ServiceName.ToLowerInvariant())
                {
                    case "mysql": case "mariadb": hasFail |= ValidateMySql(s, details); break;
                    case "postgresql": hasFail |= ValidatePostgreSql(s, details); break;
                    case "redis": hasFail |= ValidateRedis(s, details); break;
                    case "php": hasFail |= ValidatePhp(s, details); break;
                    case "caddy": hasFail |= ValidateCaddy(s, details); break;
                }
            }
            // All the work above is synchronous, so the result is wrapped in a completed task. The
            // level is only ever Pass or Fail, and per-row warnings do not change it.
            return Task.FromResult(new DiagnosticResult(Name, details,
                hasFail ? DiagnosticLevel.Fail : DiagnosticLevel.Pass));
        }

        /// <summary>
        /// Normalizes the stored CLI version before validating it. A missing setting becomes
        /// Recommended, SystemDefault becomes System, Recommended stays as it is, and anything else
        /// is lowercased, so a stored "PHP82" is validated as "php82". The details show the raw
        /// value, not the normalized one.
        /// </summary>
        private bool RunPhpIniValidation(List<DiagnosticDetail> details) {
            var cli = _getSetting(SettingsConfigKeys.CommandLinePHPVersion) ?? SettingsConfigKeys.Undefined;
            var normalized = cli switch
            {
                SettingsConfigKeys.Undefined => SettingsConfigKeys.Recommended,
                SettingsConfigKeys.SystemDefault => SettingsConfigKeys.System,
                SettingsConfigKeys.Recommended => SettingsConfigKeys.Recommended,
                _ => cli.ToLowerInvariant()
            };
            details.Add(new DiagnosticDetail(string.Format(L("诊断.详情.PhpIni.阶段迁移"), "config_lsphp_key"), cli, false));
            // The validator's error text is added as an extra row only on failure, and a null
            // error shows as empty text.
            if (_validator.Validate(normalized, out var err))
            {
                details.Add(new DiagnosticDetail(cli + "诊断.详情.PhpIni.校验通过", L("诊断.详情.PhpIni.在线"), false));
                return false;
            }
            details.Add(new DiagnosticDetail(cli + "诊断.详情.PhpIni.校验通过", L("诊断.详情.PhpIni.离线"), true));
            details.Add(new DiagnosticDetail(string.Format(L("诊断.详情.PhpIni.错误信息"), cli + "诊断.详情.PhpIni.校验通过"), err ?? string.Empty, true));
            return true;
        }

        private bool ValidateMySql(ServiceItemModel s, List<DiagnosticDetail> details) {
            bool fail = false;
            var svc = s.ServiceName.ToLowerInvariant();
            var ver = s.MajorVersion;
            var disp = s.DisplayName;
            // The path is built from the sites root, the lowercase service name, the major version
            // and a fixed "mysql" segment, so MariaDB uses the same layout under its own name.
            var dataDir = PathConvertor.GetFullPath(BaseConfigManager.sites, svc, ver, "mysql");
            if (!Directory.Exists(dataDir))
            {
                fail = true;
                details.Add(new DiagnosticDetail(disp + "诊断.详情.存储.数据目录缺失后缀", L("诊断.详情.MySQL.DataDir不存在"), true));
            }
            // A missing data directory counts as a failure, but a stopped service does not. A
            // stopped service is reported as a non-warning row, the connection test is skipped,
            // and any earlier directory failure is still returned.
            if (!_isServiceRunning(s.DisplayName))
            {
                details.Add(new DiagnosticDetail(disp, L("诊断.详情.MySQL.服务未运行"), false));
                return fail;
            }
            details.Add(new DiagnosticDetail(disp, L("诊断.详情.MySQL.服务运行中"), false));
            // The port and root credentials come from the stored per-service, per-version JSON, or
            // from a default model when that is absent or unreadable.
            var (ok, err) = TryConnectMySql(LoadMySqlConfig(svc, ver));
            if (!ok)
            {
                fail = true;
                // The row label joins the display name with fixed key fragments and translated
                // text. The same label is reused inside the error-message row that follows.
                var key = disp + "详情.条目.无法连接后缀" + L("诊断.详情.MySQL.连接检查") + "诊断.详情.日志SQL后缀";
                details.Add(new DiagnosticDetail(key, L("诊断.详情.PhpIni.离线"), true));
                details.Add(new DiagnosticDetail(string.Format(L("诊断.详情.PhpIni.错误信息"), key), err ?? string.Empty, true));
            }
            return fail;
        }

        private bool ValidateCaddy(ServiceItemModel s, List<DiagnosticDetail> details) {
            bool fail = false;
            // Caddy is checked by paths alone, with no version segment and no running or
            // connection check. The service entry passed in is not read.
            var caddyfile = PathConvertor.GetFullPath(_configRoot, "caddy", SettingsConfigKeys.CaddyfileKey);
            var dataDir = PathConvertor.GetFullPath(BaseConfigManager.sites, "caddy");
            if (File.Exists(caddyfile))
            {
                details.Add(new DiagnosticDetail("诊断.详情.Caddy.配置文件", L("诊断.详情.PhpIni.在线"), false));
            }
            else
            {
                fail = true;
                details.Add(new DiagnosticDetail("诊断.详情.Caddy.配置文件", L("诊断.详情.PhpIni.离线"), true));
                details.Add(new DiagnosticDetail(string.Format(L("诊断.详情.PhpIni.错误信息"), "诊断.详情.Caddy.配置文件"), L("诊断.详情.Caddy.数据目录不存在"), true));
            }
            // The config file and the data directory are checked separately, so one run can report
            // both failures.
            if (!Directory.Exists(dataDir))
            {
                fail = true;
                details.Add(new DiagnosticDetail("诊断.详情.Caddy.数据目录", L("诊断.详情.MySQL.DataDir不存在"), true));
            }
            return fail;
        }

        private bool ValidatePostgreSql(ServiceItemModel s, List<DiagnosticDetail> details) {
            bool fail = false;
            var ver = s.MajorVersion;
            var disp = s.DisplayName;
            // Follows the same flow as ValidateMySql, but the data path ends in the shared data
            // folder name, and the settings key depends only on the version.
            var dataDir = PathConvertor.GetFullPath(BaseConfigManager.sites, "postgresql", ver, BaseDirectoryManager.data);
            if (!Directory.Exists(dataDir))
            {
                fail = true;
                details.Add(new DiagnosticDetail(disp + "诊断.详情.存储.数据目录缺失后缀", L("诊断.详情.MySQL.DataDir不存在"), true));
            }
            if (!_isServiceRunning(s.DisplayName))
            {
                details.Add(new DiagnosticDetail(disp, L("诊断.详情.MySQL.服务未运行"), false));
                return fail;
            }
            details.Add(new DiagnosticDetail(disp, L("诊断.详情.MySQL.服务运行中"), false));
            var (ok, err) = TryConnectPostgreSql(LoadPostgreSqlConfig(ver));
            if (!ok)
            {
                fail = true;
                var key = disp + "详情.条目.无法连接后缀" + L("诊断.详情.MySQL.连接检查") + "诊断.详情.日志SQL后缀";
                details.Add(new DiagnosticDetail(key, L("诊断.详情.PhpIni.离线"), true));
                details.Add(new DiagnosticDetail(string.Format(L("诊断.详情.PhpIni.错误信息"), key), err ?? string.Empty, true));
            }
            return fail;
        }

        /// <summary>
        /// Redis only has its data directory checked. It adds no row on success and is never
        /// connected to here.
        /// </summary>
        private bool ValidateRedis(ServiceItemModel s, List<DiagnosticDetail> details) {
            var ver = s.MajorVersion;
            var disp = s.DisplayName;
            var data = PathConvertor.GetFullPath(BaseConfigManager.sites, "redis", ver, BaseDirectoryManager.data);
            if (Directory.Exists(data))
            {
                return false;
            }
            details.Add(new DiagnosticDetail(disp + "诊断.详情.存储.数据目录缺失后缀", L("诊断.详情.MySQL.DataDir不存在"), true));
            return true;
        }

        /// <summary>
        /// The PHP check is only whether php.ini exists under the configuration root for that major
        /// version.
        /// </summary>
        private bool ValidatePhp(ServiceItemModel s, List<DiagnosticDetail> details) {
            var ver = s.MajorVersion;
            var disp = s.DisplayName;
            var ini = PathConvertor.GetFullPath(_configRoot, "php", ver, "php.ini");
            if (File.Exists(ini))
            {
                details.Add(new DiagnosticDetail(disp + "详情.条目.存在后缀", L("诊断.详情.PhpIni.在线"), false));
                return false;
            }
            details.Add(new DiagnosticDetail(disp + "详情.条目.存在后缀", L("诊断.详情.PhpIni.离线"), true));
            details.Add(new DiagnosticDetail(string.Format(L("诊断.详情.PhpIni.错误信息"), disp + "详情.条目.存在后缀"), L("诊断.详情.Caddy.数据目录不存在"), true));
            return true;
        }

        /// <summary>
        /// Reads the setting named svc + "_" + ver + the JSON suffix. A null or empty setting, JSON
        /// that deserializes to null, or malformed JSON all yield a default model built from svc
        /// and ver. Exceptions other than JsonException propagate.
        /// </summary>
        private MySQLConfigModel LoadMySqlConfig(string svc, string ver) {
            var raw = _getSetting(svc + "_" + ver + SettingsConfigKeys.configJson);
            if (!string.IsNullOrEmpty(raw))
            {
                try { return JsonSerializer.Deserialize<MySQLConfigModel>(raw) ?? new MySQLConfigModel(svc, ver); }
                catch (JsonException) { }
            }
            return new MySQLConfigModel(svc, ver);
        }

        /// <summary>
        /// Same fallback rules as LoadMySqlConfig. The settings key is the PostgreSQL prefix plus
        /// the version, with no separator.
        /// </summary>
        private PostgreSQLConfigModel LoadPostgreSqlConfig(string ver) {
            var raw = _getSetting(LanguageDynamicKeys.postgresql + ver + SettingsConfigKeys.configJson);
            if (!string.IsNullOrEmpty(raw))
            {
                try { return JsonSerializer.Deserialize<PostgreSQLConfigModel>(raw) ?? new PostgreSQLConfigModel(ver); }
                catch (JsonException) { }
            }
            return new PostgreSQLConfigModel(ver);
        }

        /// <summary>
        /// Opens one connection to the local address with the port and root credentials from cfg. A
        /// completed Open means success, and any exception's message becomes the error text. The
        /// connection is disposed when the try block is left.
        /// </summary>
        private static (bool ok, string? err) TryConnectMySql(MySQLConfigModel cfg) {
            try
            {
                var b = $"{SettingsConfigKeys.BSrv}{SettingsConfigKeys.BHost}{_pgAdapter};{SettingsConfigKeys.BPort}{cfg.Port};{SettingsConfigKeys.BUid}{cfg.RootUser};{SettingsConfigKeys.BPwd}{cfg.RootPassword};Connection Timeout={_connectTimeoutSeconds}{SettingsConfigKeys.BLast}";
                using var conn = new MySqlConnection(b);
                conn.Open();
                return (true, null);
            }
            catch (Exception ex) { return (false, ex.Message); }
        }

        /// <summary>
        /// Unlike the MySQL test, this also runs one scalar query after opening. A server that
        /// accepts the login but cannot run the query is therefore reported as failing.
        /// </summary>
        private static (bool ok, string? err) TryConnectPostgreSql(PostgreSQLConfigModel cfg) {
            try
            {
                var b = $"{SettingsConfigKeys.NHost}{_pgAdapter};{SettingsConfigKeys.NPort}{cfg.Port};{SettingsConfigKeys.NUser}{cfg.RootUser};{SettingsConfigKeys.NPass}{cfg.RootPassword};Timeout={_connectTimeoutSeconds}{SettingsConfigKeys.BLast}";
                using var conn = new NpgsqlConnection(b);
                conn.Open();
                using var cmd = new NpgsqlCommand(SettingsConfigKeys.NSelect, conn);
                cmd.ExecuteScalar();
                return (true, null);
            }
            catch (Exception ex) { return (false, ex.Message); }
        }

        /// <summary>
        /// Falls back to the key itself when the translation lookup returns null, so detail values
        /// built with L are never null.
        /// </summary>
        private static string L(string key) => LanguageManager.GetTranslatedText(key) ?? key;
    }
}

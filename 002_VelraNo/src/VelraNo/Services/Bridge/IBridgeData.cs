/*
 * Declares the one contract through which callers reach bridge data: four read-only version and
 * root strings, then queries and actions over services, logs, ports, websites, databases,
 * packages, certificates, hosts, diagnostics, models, backups, tunnels and system information.
 * Most queries return read-only lists or result records synchronously. Most operations that change
 * state return a Task, though UpsertHost and DeleteHost are synchronous. A few reads,
 * ListDatabasesAsync and GetSystemMetricsAsync, are also asynchronous.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace VelraNo.Services.Bridge
{
    public interface IBridgeData
    {
        string ApiVersion { get; }
        string Platform { get; }
        string AppVersion { get; }
        string VelranoRoot { get; }

        IReadOnlyList<ServiceRecord> ListServices();
        /// <summary>
        /// Takes a whole ServiceRecord rather than a name, so callers need a record in hand, such
        /// as one from ListServices.
        /// </summary>
        ServiceLiveStatus GetServiceLiveStatus(ServiceRecord record);
        string GetDefaultMajorVersion(string serviceName);
        Task<ServiceActionResult> RunServiceActionAsync(string displayName, string action);
        IReadOnlyList<string> GetAvailableLogKinds(string service);
        /// <summary>
        /// The version argument is optional and defaults to null, so callers that omit it pass no
        /// version at all.
        /// </summary>
        LogReadResult ReadLog(string service, string kind, int maxLines, string? version = null);
        PortCheckResult CheckPort(int port);
        IReadOnlyList<WebsiteRecord> ListWebsites();
        EnvInfo GetEnvInfo();
        Task<WebsiteSaveResult> CreateWebsiteAsync(CreateWebsiteRequest request);
        /// <summary>
        /// The result is a plain bool, so a caller learns only success or failure, not a reason.
        /// </summary>
        Task<bool> DeleteWebsiteByNameAsync(string name, bool keepFiles);
        Task<DatabaseCreateResult> CreateDatabaseAsync(string engine, string name, string user, string password);
        Task<VersionSwitchResult> SwitchVersionAsync(string package, string majorVersion);
        /// <summary>
        /// Progress is nullable, so a caller that wants no progress reports can pass null.
        /// </summary>
        Task<PackageInstallResult> InstallPackageAsync(
            string name,
            string majorVersion,
            System.IProgress<PackageProgress>? progress);
        IReadOnlyList<InstalledPackageRecord> ListInstalledPackages();
        IReadOnlyList<AvailablePackageRecord> ListAvailablePackages();
        /// <summary>
        /// The result is nullable, so every caller must handle a null detail.
        /// </summary>
        WebsiteDetail? GetWebsite(string name);
        Task<DatabaseListResult> ListDatabasesAsync(string engine);
        IReadOnlyList<CertificateRecord> ListCertificates();
        IReadOnlyList<HostRecord> ListHosts();
        IReadOnlyList<DiagnosticCheck> RunDiagnostics();
        IReadOnlyList<OllamaModelRecord> ListOllamaModels();
        IReadOnlyList<BackupRecord> ListBackups();
        BackupSchedule GetBackupSchedule();
        ServiceConfigResult ReadServiceConfig(string service, string version);
        SubscriptionInfo GetSubscription();
        Task<PackageEnableResult> EnablePackageAsync(string name);
        Task<PackageEnableResult> DisablePackageAsync(string name);
        Task<bool> SetWebsiteEnabledByNameAsync(string name, bool enabled);
        Task<WebsiteSaveResult> UpdateWebsiteAsync(UpdateWebsiteRequest request);
        /// <summary>
        /// Algorithm, key length, method and purpose are plain strings here, not enums. The
        /// nullable validDays and ca must still be passed explicitly, because they have no
        /// defaults.
        /// </summary>
        Task<CertIssueResult> IssueCertificateAsync(
            string commonName,
            IReadOnlyList<string> domains,
            string algorithm,
            string keyLength,
            string method,
            string usagePurpose,
            int? validDays,
            string? ca);
        /// <summary>
        /// The serial is nullable, so a call may name a scope with no single certificate.
        /// </summary>
        Task<CertReissueResult> ReissueCertificatesAsync(string scope, string? serial, bool force);
        /// <summary>
        /// The comment defaults to null when the caller omits it.
        /// </summary>
        HostOpResult UpsertHost(string ip, string domain, string? comment = null);
        Task<PackageUninstallResult> UninstallPackageAsync(string name);
        Task<DatabasePasswordResult> SetDatabasePasswordAsync(string engine, string newPassword);
        Task<DatabasePasswordResult> ResetDatabasePasswordAsync(string engine);
        Task<CertDeleteResult> DeleteCertificateAsync(string serial);
        Task<CertDeleteResult> DeleteCertificateByHostIdAsync(string hostId);
        HostOpResult DeleteHost(string domain);
        Task<OllamaRemoveModelResult> RemoveOllamaModelAsync(string modelName, string modelParameter);
        /// <summary>
        /// Field values are nullable JsonNode, so a field can be written as JSON null rather than
        /// left out.
        /// </summary>
        Task<ConfigWriteResult> WriteServiceConfigAsync(
            string service,
            string version,
            IReadOnlyDictionary<string, JsonNode?> fields);
        /// <summary>
        /// The ids list is nullable, so a call may give a category with no ids.
        /// </summary>
        Task<BackupCreateResult> CreateBackupAsync(string category, IReadOnlyList<string>? ids);
        Task<BackupRestoreResult> RestoreBackupAsync(string backupId);
        Task<BackupDeleteResult> DeleteBackupAsync(string backupId);
        SystemInfoResult GetSystemInfo();
        /// <summary>
        /// Returns an untyped JsonObject rather than a result record. The two flags choose whether
        /// history and network data are requested.
        /// </summary>
        Task<JsonObject> GetSystemMetricsAsync(bool includeHistory, bool includeNetwork);
        IReadOnlyList<TunnelRecord> ListTunnels();
        Task<TunnelUpdateResult> UpdateTunnelAsync(TunnelUpdateRequest request);
        Task<TunnelDeleteResult> DeleteTunnelAsync(string tool);
        Task<BackupScheduleUpdateResult> SetBackupScheduleAsync(BackupScheduleUpdateRequest request);
    }
}

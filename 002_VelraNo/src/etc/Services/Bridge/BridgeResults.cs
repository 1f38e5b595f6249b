/*
 * Defines the result types as plain immutable records: every property is init-only, so values are
 * fixed once an object initializer finishes. Strings and collections default to empty values
 * rather than null, and a few strings carry literal defaults such as "http", "nginx" or "day".
 * Optional numbers and times use nullable types, so a missing value stays null instead of reading
 * as zero. ServiceConfigResult builds its instances through NotFound and Of, and SubscriptionInfo
 * exposes one shared NotLoggedIn instance whose other properties keep their defaults.
 */
using System;
using System.Collections.Generic;

namespace VelraNo.Services.Bridge;

/// <summary>虚拟主机项。</summary>
public sealed class WebsiteDetail
{
    public string Name { get; init; } = "";
    /// <summary>
    /// Each new instance gets its own empty list, so Domains is non-null unless an initializer sets
    /// it to null. Through IReadOnlyList it exposes no Add.
    /// </summary>
    public IReadOnlyList<string> Domains { get; init; } = new List<string>();
    public string Scheme { get; init; } = "http";
    public string Type { get; init; } = "php";
    public string RootPath { get; init; } = "";
    public string PhpVersion { get; init; } = "";
    public string Rewrite { get; init; } = "";
    public string Server { get; init; } = "nginx";
    public bool Ssl { get; init; }
    public string SslMode { get; init; } = "none";
    public string SslEmail { get; init; } = "";
    public string SslCertId { get; init; } = "";
    /// <summary>
    /// The defaults 80 and 443 apply only when the initializer omits the ports. An explicit 0 is
    /// stored as 0.
    /// </summary>
    public int HttpPort { get; init; } = 80;
    public int HttpsPort { get; init; } = 443;
    public string ProxyHost { get; init; } = "";
    /// <summary>
    /// ProxyPort and RedirectCode are nullable, so "not set" (null) stays distinct from 0.
    /// </summary>
    public int? ProxyPort { get; init; }
    public string RedirectUrl { get; init; } = "";
    public int? RedirectCode { get; init; }
    public bool CorsEnabled { get; init; }
    public VelraNo.Models.CorsModel? Cors { get; init; }
    public string SslCertPath { get; init; } = "";
    public string SslKeyPath { get; init; } = "";
    public bool FullyCustomMode { get; init; }
    public string FullyCustomCode { get; init; } = "";
    public bool Starred { get; init; }
    /// <summary>
    /// Enabled, Ssl, CorsEnabled and Starred are plain bools, so any omitted flag reads false.
    /// </summary>
    public bool Enabled { get; init; }
}

/// <summary>证书记录。</summary>
public sealed class CertificateRecord
{
    public string Serial { get; init; } = "";
    public string CommonName { get; init; } = "";
    public IReadOnlyList<string> Domains { get; init; } = new List<string>();
    public string Type { get; init; } = "";
    public string ManagedBy { get; init; } = "";
    /// <summary>
    /// NotAfter and IssuedAt are non-nullable, so an omitted value reads as DateTime.MinValue
    /// rather than null.
    /// </summary>
    public DateTime NotAfter { get; init; }
    public string Id { get; init; } = "";
    public string RequestMethod { get; init; } = "";
    public string CertStatus { get; init; } = "";
    public string KeyLength { get; init; } = "";
    public string UsagePurpose { get; init; } = "";
    public IReadOnlyList<string> HostIds { get; init; } = new List<string>();
    public DateTime IssuedAt { get; init; }
}

/// <summary>hosts 记录。</summary>
public sealed class HostRecord
{
    public string Ip { get; init; } = "";
    public string Domain { get; init; } = "";
    public bool Enabled { get; init; }
    public string Comment { get; init; } = "";
}

/// <summary>诊断条目。</summary>
public sealed class DiagnosticCheck
{
    public string Scope { get; init; } = "";
    public string Name { get; init; } = "";
    public bool Ok { get; init; }
    public string Detail { get; init; } = "";
}

/// <summary>Ollama 模型。</summary>
public sealed class OllamaModelRecord
{
    public string Name { get; init; } = "";
    public string Parameter { get; init; } = "";
    public bool Installed { get; init; }
    public string Size { get; init; } = "";
}

/// <summary>备份条目。</summary>
public sealed class BackupRecord
{
    public string Id { get; init; } = "";
    public string Category { get; init; } = "";
    public DateTime CreatedAt { get; init; }
    public string Path { get; init; } = "";
    /// <summary>
    /// Size is a long, so values above int.MaxValue (about 2 GB as bytes) do not overflow.
    /// </summary>
    public long Size { get; init; }
}

/// <summary>备份计划。</summary>
public sealed class BackupSchedule
{
    public bool Enabled { get; init; }
    public string Cron { get; init; } = "";
    public string EveryPeriod { get; init; } = "day";
    public string WeekDay { get; init; } = "";
    /// <summary>
    /// MonthDay and Retention are nullable, so 0 and "absent" remain separate cases.
    /// </summary>
    public int? MonthDay { get; init; }
    public int? Retention { get; init; }
    public DateTime? LastRun { get; init; }
    public DateTime? NextRun { get; init; }
}

/// <summary>本地服务配置。</summary>
public sealed class ServiceConfigResult
{
    public bool Found { get; init; }
    public string Service { get; init; } = "";
    public string? Version { get; init; }
    /// <summary>
    /// Config values are typed object, so readers must cast or type-check each entry.
    /// </summary>
    public IReadOnlyDictionary<string, object> Config { get; init; } = new Dictionary<string, object>();

    /// <summary>
    /// NotFound sets only Found = false. Service stays "", Version stays null and Config stays an
    /// empty dictionary.
    /// </summary>
    public static ServiceConfigResult NotFound() => new() { Found = false };

    /// <summary>
    /// Of keeps the dictionary reference it is given and does not copy it. Later changes to a
    /// mutable dictionary behind that reference show through Config.
    /// </summary>
    public static ServiceConfigResult Of(string service, string? version,
        IReadOnlyDictionary<string, object> config) =>
        new() { Found = true, Service = service, Version = version, Config = config };
}

/// <summary>订阅信息。</summary>
public sealed class SubscriptionInfo
{
    public bool LoggedIn { get; init; }
    public string Plan { get; init; } = "";
    public bool IsTrial { get; init; }
    public string BillingCycle { get; init; } = "";
    public DateTime? StartsAt { get; init; }
    public DateTime? EndsAt { get; init; }
    public bool Vip { get; init; }
    public string PlanStatus { get; init; } = "";
    public bool Recurring { get; init; }
    /// <summary>
    /// Quantity defaults to 0, and the nullable dates default to null. The shared NotLoggedIn
    /// instance therefore reports 0 and null for them.
    /// </summary>
    public int Quantity { get; init; }
    public DateTime? TrialEndsAt { get; init; }
    public DateTime? LastCheckedAt { get; init; }
    public DateTime? NextCheckAt { get; init; }

    /// <summary>未登录态空订阅。</summary>
    public static readonly SubscriptionInfo NotLoggedIn = new() { LoggedIn = false };
}

/// <summary>系统信息。</summary>
public sealed class SystemInfoResult
{
    public string Platform { get; init; } = "";
    public string OsVersion { get; init; } = "";
    public string AppVersion { get; init; } = "";
    public string CpuArchitecture { get; init; } = "";
    /// <summary>
    /// CpuCores and MemoryTotalBytes read 0 when not set, so 0 cannot be told apart from "unknown".
    /// </summary>
    public int CpuCores { get; init; }
    public long MemoryTotalBytes { get; init; }
}

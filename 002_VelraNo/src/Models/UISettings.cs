/*
 * Plain data classes that System.Text.Json maps to and from JSON through explicit property names.
 * UISettings holds one nested object per screen area, each with boolean expanded/collapsed flags;
 * the AI group also keeps a notice-dismissal flag and a dictionary of client bindings. UpdateInfo,
 * VersionInfo and UpdateDbInfo describe a list of versions, each with its own list of database
 * entries. Every group object and collection under UISettings is created by its initializer, so
 * JSON that omits a key deserializes to those defaults rather than to null. The update classes
 * instead start their lists as null.
 */
using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace VelraNo.Models {
    /// <summary>
    /// Because all twelve group properties are initialized, deserializing partial JSON such as
    /// {"dns":{}} still yields every group. Only the keys present in the JSON overwrite the
    /// defaults, so the other eleven groups keep their initial flag values.
    /// </summary>
    public class UISettings {
        [JsonPropertyName("service")]
        public ServiceGroupSettings Service { get; set; } = new ServiceGroupSettings();
        [JsonPropertyName("database")]
        public DatabaseGroupSettings Database { get; set; } = new DatabaseGroupSettings();
        [JsonPropertyName("language")]
        public LanguageGroupSettings Language { get; set; } = new LanguageGroupSettings();
        [JsonPropertyName("webService")]
        public WebServiceGroupSettings WebService { get; set; } = new WebServiceGroupSettings();
        [JsonPropertyName("ai")]
        public AiGroupSettings Ai { get; set; } = new AiGroupSettings();
        [JsonPropertyName("mail")]
        public MailGroupSettings Mail { get; set; } = new MailGroupSettings();
        [JsonPropertyName("website")]
        public WebsiteGroupSettings Website { get; set; } = new WebsiteGroupSettings();
        [JsonPropertyName("dns")]
        public DnsGroupSettings Dns { get; set; } = new DnsGroupSettings();
        [JsonPropertyName("nat")]
        public NatGroupSettings Nat { get; set; } = new NatGroupSettings();
        [JsonPropertyName("search")]
        public SearchGroupSettings Search { get; set; } = new SearchGroupSettings();
        [JsonPropertyName("cos")]
        public CosGroupSettings Cos { get; set; } = new CosGroupSettings();
        [JsonPropertyName("backup")]
        public BackupGroupSettings Backup { get; set; } = new BackupGroupSettings();
    }

    /// <summary>
    /// All four flags default to true, so every service section starts expanded until a stored
    /// false is read.
    /// </summary>
    public class ServiceGroupSettings {
        [JsonPropertyName("isCommonServiceGroupExpanded")]
        public bool IsCommonServiceGroupExpanded { get; set; } = true;
        [JsonPropertyName("isLanguageGroupExpanded")]
        public bool IsLanguageGroupExpanded { get; set; } = true;
        [JsonPropertyName("isDatabaseGroupExpanded")]
        public bool IsDatabaseGroupExpanded { get; set; } = true;
        [JsonPropertyName("isAiGroupExpanded")]
        public bool IsAiGroupExpanded { get; set; } = true;
    }

    /// <summary>
    /// Unlike most groups, three flags here default to false. A fresh object therefore starts with
    /// the MariaDB, PostgreSQL and MongoDB sections collapsed, while NoSQL and MySQL start
    /// expanded.
    /// </summary>
    public class DatabaseGroupSettings {
        [JsonPropertyName("isNoSQLGroupExpanded")]
        public bool IsNoSQLGroupExpanded { get; set; } = true;
        [JsonPropertyName("isMySQLGroupExpanded")]
        public bool IsMySQLGroupExpanded { get; set; } = true;
        [JsonPropertyName("isMariaDBGroupExpanded")]
        public bool IsMariaDBGroupExpanded { get; set; } = false;
        [JsonPropertyName("isPostgreSQLGroupExpanded")]
        public bool IsPostgreSQLGroupExpanded { get; set; } = false;
        [JsonPropertyName("isMongoDBGroupExpanded")]
        public bool IsMongoDBGroupExpanded { get; set; } = false;
    }

    public class LanguageGroupSettings {
        [JsonPropertyName("isPhpVersionGroupExpanded")]
        public bool IsPhpVersionGroupExpanded { get; set; } = true;
        [JsonPropertyName("isNodejsVersionGroupExpanded")]
        public bool IsNodejsVersionGroupExpanded { get; set; } = true;
    }

    public class WebServiceGroupSettings {
        [JsonPropertyName("isWebServiceGroupExpanded")]
        public bool IsWebServiceGroupExpanded { get; set; } = true;
    }

    public class AiGroupSettings {
        [JsonPropertyName("isOllamaConfigGroupExpanded")]
        public bool IsOllamaConfigGroupExpanded { get; set; } = true;
        [JsonPropertyName("isAiModelGroupExpanded")]
        public bool IsAiModelGroupExpanded { get; set; } = true;
        /// <summary>
        /// Defaults to false, so the notice counts as not dismissed until a stored true is
        /// deserialized.
        /// </summary>
        [JsonPropertyName("isAiGatewayGlmMigrationNoticeDismissed")]
        public bool IsAiGatewayGlmMigrationNoticeDismissed { get; set; } = false;
        /// <summary>
        /// Starts as an empty dictionary rather than null, so lookups and inserts work on settings
        /// whose JSON has no "aiGatewayClientBindings" key. Keys and values come straight from that
        /// JSON object.
        /// </summary>
        [JsonPropertyName("aiGatewayClientBindings")]
        public Dictionary<string, AiGatewayClientBinding> AiGatewayClientBindings { get; set; } = new();
    }

    /// <summary>
    /// All text fields default to empty strings rather than null. CreatedAt is kept as a plain
    /// string and is not parsed into a date type by this class.
    /// </summary>
    public class AiGatewayClientBinding {
        [JsonPropertyName("keyId")]
        public string KeyId { get; set; } = string.Empty;
        [JsonPropertyName("keyName")]
        public string KeyName { get; set; } = string.Empty;
        [JsonPropertyName("createdAt")]
        public string CreatedAt { get; set; } = string.Empty;
        [JsonPropertyName("lastWrittenModel")]
        public string LastWrittenModel { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to false, so a binding read from JSON without this key is treated as not
        /// created by takeover.
        /// </summary>
        [JsonPropertyName("createdByTakeover")]
        public bool CreatedByTakeover { get; set; } = false;
    }

    public class MailGroupSettings {
        [JsonPropertyName("isMailGroupExpanded")]
        public bool IsMailGroupExpanded { get; set; } = true;
    }

    public class WebsiteGroupSettings {
        [JsonPropertyName("isUncategoryGroupExpanded")]
        public bool IsUncategoryGroupExpanded { get; set; } = true;
    }

    public class DnsGroupSettings {
        [JsonPropertyName("isHostsfileGroupExpanded")]
        public bool IsHostsfileGroupExpanded { get; set; } = true;
    }

    public class NatGroupSettings {
        [JsonPropertyName("isNatGroupExpanded")]
        public bool IsNatGroupExpanded { get; set; } = true;
    }

    public class SearchGroupSettings {
        [JsonPropertyName("isSearchGroupExpanded")]
        public bool IsSearchGroupExpanded { get; set; } = true;
    }

    public class CosGroupSettings {
        [JsonPropertyName("isCosGroupExpanded")]
        public bool IsCosGroupExpanded { get; set; } = true;
    }

    public class BackupGroupSettings {
        [JsonPropertyName("isBackupGroupExpanded")]
        public bool IsBackupGroupExpanded { get; set; } = true;
        [JsonPropertyName("isCategoryGroupExpanded")]
        public bool IsCategoryGroupExpanded { get; set; } = true;
    }

    /// <summary>
    /// JSON names here are PascalCase, matching the C# names, unlike the camelCase keys used by the
    /// settings classes above. The null! initializer only silences the nullable warning, so
    /// VersionInfos stays null when the JSON lacks it.
    /// </summary>
    public class UpdateInfo {
        [JsonPropertyName("VersionInfos")]
        public List<VersionInfo> VersionInfos { get; set; } = null!;
    }

    /// <summary>
    /// Every field has a non-null default except UpdateDbs. A version entry missing fields
    /// therefore reads as not full, not available, not mandatory, with SortNum 0 and empty strings.
    /// </summary>
    public class VersionInfo {
        [JsonPropertyName("IsFullUpdate")]
        public bool IsFullUpdate { get; set; } = false;

        [JsonPropertyName("Version")]
        public string Version { get; set; } = string.Empty;

        [JsonPropertyName("FileHash")]
        public string FileHash { get; set; } = string.Empty;

        [JsonPropertyName("DownloadUrl")]
        public string DownloadUrl { get; set; } = string.Empty;

        [JsonPropertyName("UpdateLog")]
        public string UpdateLog { get; set; } = string.Empty;

        [JsonPropertyName("IsAvailable")]
        public bool IsAvailable { get; set; } = false;

        [JsonPropertyName("SortNum")]
        public int SortNum { get; set; } = 0;

        [JsonPropertyName("IsMandatory")]
        public bool IsMandatory { get; set; } = false;

        [JsonPropertyName("ReleaseDate")]
        public string ReleaseDate { get; set; } = string.Empty;

        /// <summary>
        /// Like VersionInfos, this list is null unless the JSON supplies "UpdateDbs", so callers
        /// iterating it must handle null.
        /// </summary>
        [JsonPropertyName("UpdateDbs")]
        public List<UpdateDbInfo> UpdateDbs { get; set; } = null!;
    }

    /// <summary>
    /// Both fields default to empty strings, so an entry missing DbName or DbPath still
    /// deserializes, carrying "" for that value.
    /// </summary>
    public class UpdateDbInfo {
        [JsonPropertyName("DbName")]
        public string DbName { get; set; } = string.Empty;

        [JsonPropertyName("DbPath")]
        public string DbPath { get; set; } = string.Empty;
    }
}

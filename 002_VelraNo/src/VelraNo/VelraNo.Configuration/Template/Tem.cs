/*
 * Renders configuration files for Mailpit, Meilisearch, Memcached, MinIO and MongoDB from embedded
 * Scriban templates. Each engine class follows the same path. Its RenderAsync gets the compiled
 * template through ScribanTemplateLoader, then builds a ScriptObject of template variables from a
 * config model, and for some engines from install paths and the OS. It pushes that object as the
 * global scope of a new TemplateContext, renders, and wraps the text in a ConfigFile with a fixed
 * file name and a target folder. The compiled template and its lock are static, so all calls to
 * one class share them, but each class has its own pair.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Scriban;
using Scriban.Runtime;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.Configuration.Template
{
    /// <summary>
    /// Exposes two top-level template variables: config, built from the user model, and system,
    /// built from install paths under AppSettings.basePath.
    /// </summary>
    public class MailpitTemplateEngine
    {
        /// <summary>
        /// Shared by every RenderAsync call of this class. It is passed by ref to
        /// ScribanTemplateLoader.LoadEmbeddedTemplate and also overwritten with that call's return
        /// value.
        /// </summary>
        private static Scriban.Template compiledTemplate;
        /// <summary>
        /// Handed to the loader together with the field, so that renders running at the same time
        /// use the same lock object for this template.
        /// </summary>
        private static readonly object templateLock = new object();

        /// <summary>
        /// Both variable objects are rebuilt on each call, so a changed model or base path shows up
        /// in the next render. The result targets basePath/etc/mailpit/mailpit.conf.
        /// </summary>
        public static async Task<ConfigFile> RenderAsync(MailpitConfigModel config)
        {
            // Must run before the render below, which dereferences compiledTemplate.
            EnsureTemplateCompiled();

            var scriptObject = new ScriptObject();
            scriptObject["config"] = CreateMailpitObject(config);
            scriptObject["system"] = CreateSystemObject();

            var context = new TemplateContext();
            // PushGlobal makes config and system top-level names, so the template reads values
            // such as config.smtp_port or system.log_file.
            context.PushGlobal(scriptObject);

            // Each call renders with its own TemplateContext, so concurrent calls do not share
            // variables. Only the compiled template is common to them.
            string renderedContent = await compiledTemplate.RenderAsync(context);

            return new ConfigFile
            {
                FileName = "mailpit.conf",
                FilePath = Path.Combine(AppSettings.basePath, "etc", "mailpit"),
                FileContent = renderedContent
            };
        }

        /// <summary>
        /// The string is the embedded resource name of this engine's template, and the loader's
        /// result is stored back in the static field.
        /// </summary>
        private static void EnsureTemplateCompiled()
        {
            compiledTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref compiledTemplate,
                templateLock,
                "Engines.Mailpit.mailpit.conf.scriban");
        }

        private static ScriptObject CreateSystemObject()
        {
            string basePath = AppSettings.basePath;
            // The binary and the database file are placed in the package's current/bin folder,
            // while the pid, log and storage paths come from PathConvertor.
            string packageDir = Path.Combine(basePath, "package", "mailpit", "current", "bin");

            var scriptObject = new ScriptObject();
            scriptObject["mailpit_bin"] = Path.Combine(packageDir, "mailpit");
            scriptObject["database_file"] = Path.Combine(packageDir, "mailpit.db");
            // The file-path helper gets two segments, folder then file name. The storage entry
            // below instead passes a single segment containing a forward slash.
            scriptObject["pid_file"] = PathConvertor.CreateAndGetFullFilePathForConfig(new string[] { "mailpit", "mailpit.pid" });
            scriptObject["log_file"] = PathConvertor.CreateAndGetFullFilePathForConfig(new string[] { "mailpit", "mailpit.log" });
            scriptObject["storage_dir"] = PathConvertor.CreateAndGetFullPathForConfig(new string[] { "mailpit/data" });
            return scriptObject;
        }

        /// <summary>
        /// Maps each model property to a snake_case template key. String values use ??
        /// string.Empty, so the template sees an empty string instead of null, while flags and
        /// counts are passed as they are. Method feeds two keys: think_postfix_is keeps its case
        /// and method is lower-cased, so "Postfix" yields "Postfix" and "postfix". Authentication
        /// is lower-cased the same way.
        /// </summary>
        private static ScriptObject CreateMailpitObject(MailpitConfigModel config)
        {
            return new ScriptObject
            {
                ["max_mail_num"] = config.MaxMailNum,
                ["max_survival_time"] = config.MaxSurvivalTime,
                ["webhook_url"] = config.WebhookUrl ?? string.Empty,
                ["webhook_limit"] = config.WebhookLimit,
                ["enable_spamassassin"] = config.EnableSpamAssassin,
                ["think_postfix_is"] = config.Method ?? string.Empty,
                ["method"] = config.Method?.ToLowerInvariant() ?? string.Empty,
                ["spamassassin_ip"] = config.SpamAssassinIp ?? string.Empty,
                ["spamassassin_port"] = config.SpamAssassinPort ?? string.Empty,
                ["smtp_port"] = config.SmtpPort ?? string.Empty,
                ["smtp_startTls"] = config.SmtpStartTls,
                ["smtp_sslTls"] = config.SmtpSslTls,
                ["smtp_user"] = config.SmtpUser ?? string.Empty,
                ["smtp_password"] = config.SmtpPassword ?? string.Empty,
                ["max_recipients"] = config.MaxRecipients,
                ["allow_recipients"] = config.AllowRecipients ?? string.Empty,
                ["enable_pop3"] = config.EnablePop3,
                ["pop3_port"] = config.Pop3Port ?? string.Empty,
                ["pop3_user"] = config.Pop3User ?? string.Empty,
                ["pop3_password"] = config.Pop3Password ?? string.Empty,
                ["pop3_ssl_tls"] = config.Pop3SslTls,
                ["enable_relay"] = config.EnableSmtpRelay,
                ["relay_host"] = config.RelayHost ?? string.Empty,
                ["relay_port"] = config.RelayPort ?? string.Empty,
                ["relay_startTls"] = config.RelayStartTls,
                ["allow_insecurity"] = config.AllowInsecurity,
                ["authentication"] = config.Authentication?.ToLowerInvariant() ?? string.Empty,
                ["return_path"] = config.ReturnPath ?? string.Empty,
                ["relay_allow_recipients"] = config.RelayAllowRecipients ?? string.Empty,
                ["relay_blocked_recipients"] = config.RelayBlockedRecipients ?? string.Empty,
                ["all_relay"] = config.AllRelay,
                ["match_relay"] = config.MatchRelay ?? string.Empty
            };
        }
    }

    /// <summary>
    /// Sets only the config variable. Unlike the other engines, the caller chooses the output
    /// folder name.
    /// </summary>
    public class MeilisearchTemplateEngine
    {
        private static Scriban.Template compiledTemplate;
        private static readonly object templateLock = new object();

        /// <summary>
        /// serverName selects the folder under basePath/etc. A null name becomes an empty string,
        /// which Path.Combine skips, so the file then goes directly into basePath/etc.
        /// </summary>
        public static async Task<ConfigFile> RenderAsync(string serverName, MeilisearchConfigModel config)
        {
            EnsureTemplateCompiled();

            var scriptObject = new ScriptObject();
            scriptObject["config"] = CreateMeilisearchObject(config);

            var context = new TemplateContext();
            context.PushGlobal(scriptObject);

            var renderedContent = await compiledTemplate.RenderAsync(context);

            return new ConfigFile
            {
                FileName = "meilisearch.conf",
                FilePath = Path.Combine(AppSettings.basePath, "etc", serverName ?? string.Empty),
                FileContent = renderedContent
            };
        }

        private static void EnsureTemplateCompiled()
        {
            compiledTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref compiledTemplate,
                templateLock,
                "Engines.Meilisearch.meilisearch.conf.scriban");
        }

        /// <summary>
        /// Values are passed without null substitution, so a null listen address or data path
        /// reaches the template as null rather than an empty string.
        /// </summary>
        private static ScriptObject CreateMeilisearchObject(MeilisearchConfigModel config)
        {
            var scriptObject = new ScriptObject
            {
                ["listen_address"] = config.ListenAddress,
                ["port"] = config.Port,
                ["data_path"] = config.DataPath
            };
            return scriptObject;
        }
    }

    /// <summary>
    /// Sets only the config variable and writes to basePath/etc/memcached/memcached.conf.
    /// </summary>
    public class MemcachedTemplateEngine
    {
        private static Scriban.Template compiledTemplate;
        private static readonly object templateLock = new object();

        public static async Task<ConfigFile> RenderAsync(MemcachedConfigModel config)
        {
            EnsureTemplateCompiled();

            var scriptObject = new ScriptObject();
            scriptObject["config"] = CreateMemcachedObject(config);

            var context = new TemplateContext();
            context.PushGlobal(scriptObject);

            var renderedContent = await compiledTemplate.RenderAsync(context);

            return new ConfigFile
            {
                FileName = "memcached.conf",
                FilePath = Path.Combine(AppSettings.basePath, "etc", "memcached"),
                FileContent = renderedContent
            };
        }

        private static void EnsureTemplateCompiled()
        {
            compiledTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref compiledTemplate,
                templateLock,
                "Engines.Memcached.memcached.conf.scriban");
        }

        /// <summary>
        /// Copies the five settings unchanged, with no null substitution.
        /// </summary>
        private static ScriptObject CreateMemcachedObject(MemcachedConfigModel config)
        {
            var scriptObject = new ScriptObject
            {
                ["memory"] = config.Memory,
                ["port"] = config.Port,
                ["listen"] = config.Listen,
                ["threads"] = config.Threads,
                ["connections"] = config.Connections
            };
            return scriptObject;
        }
    }

    /// <summary>
    /// Sets only the config variable. That object also carries a config directory computed during
    /// the render.
    /// </summary>
    public class MinioTemplateEngine
    {
        private static Scriban.Template compiledTemplate;
        private static readonly object templateLock = new object();

        public static async Task<ConfigFile> RenderAsync(MinioConfigModel config)
        {
            EnsureTemplateCompiled();

            var scriptObject = new ScriptObject();
            scriptObject["config"] = CreateMinioObject(config);

            var context = new TemplateContext();
            context.PushGlobal(scriptObject);

            var renderedContent = await compiledTemplate.RenderAsync(context);

            // The target folder comes from PathConvertor.GetFullPath with the single segment
            // "etc/minio", rather than from a Path.Combine over AppSettings.basePath as in the
            // other engines.
            return new ConfigFile
            {
                FileName = "minio.conf",
                FilePath = PathConvertor.GetFullPath(new string[] { "etc/minio" }),
                FileContent = renderedContent
            };
        }

        private static void EnsureTemplateCompiled()
        {
            compiledTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref compiledTemplate,
                templateLock,
                "Engines.Minio.minio.conf.scriban");
        }

        private static ScriptObject CreateMinioObject(MinioConfigModel config)
        {
            var scriptObject = new ScriptObject();

            scriptObject["root_user"] = config.RootUser;
            scriptObject["root_password"] = config.RootPassword;
            scriptObject["enable_tls"] = config.EnableTls;
            // The TLS flag is passed into both path methods of the model, so the model decides
            // which certificate and key paths apply when TLS is on or off.
            scriptObject["tls_cert_path"] = config.TlsCertPath(config.EnableTls);
            scriptObject["tls_certkey_path"] = config.TlsKeyPath(config.EnableTls);
            scriptObject["data_path"] = config.DataPath;
            scriptObject["listen"] = config.Listen;
            scriptObject["api_port"] = config.ApiPort;
            scriptObject["console_port"] = config.ConsolePort;
            // Computed through PathConvertor on every render, as are the system paths of the
            // Mailpit and MongoDB engines.
            scriptObject["configDir"] = PathConvertor.CreateAndGetFullPathForConfig(new string[] { @"minio/confs" });

            return scriptObject;
        }
    }

    /// <summary>
    /// Renders one configuration per MongoDB major version. The version string drives the output
    /// folder, the pid and log file names, and the data folder.
    /// </summary>
    public class MongoDbTemplateEngine
    {
        private static Scriban.Template compiledTemplate;
        private static readonly object templateLock = new object();

        /// <summary>
        /// majorVersion goes into Path.Combine, which throws ArgumentNullException for a null
        /// segment, so a value is required here. For example, "7.0" gives
        /// basePath/etc/mongodb/7.0/mongodb.conf.
        /// </summary>
        public static async Task<ConfigFile> RenderAsync(string majorVersion, MongoDBConfigModel config)
        {
            EnsureTemplateCompiled();

            var scriptObject = new ScriptObject();
            scriptObject["majorVersion"] = majorVersion;
            // Both flags are exposed, so the template can test either condition directly instead
            // of negating one.
            var isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            var isNotWindows = !isWindows;
            scriptObject["isWindows"] = isWindows;
            scriptObject["isNotWindows"] = isNotWindows;

            scriptObject["config"] = CreateMongoDBObject(config);
            // The system object holds the version-specific paths. Its data_dir is a separate key
            // from the model's data_dir under config.
            scriptObject["system"] = CreateVersionObject(majorVersion);

            var context = new TemplateContext();
            context.PushGlobal(scriptObject);

            var renderedContent = await compiledTemplate.RenderAsync(context);

            return new ConfigFile
            {
                FileName = "mongodb.conf",
                FilePath = Path.Combine(
                    AppSettings.basePath,
                    "etc",
                    "mongodb",
                    majorVersion
                ),
                FileContent = renderedContent
            };
        }

        private static void EnsureTemplateCompiled()
        {
            compiledTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref compiledTemplate,
                templateLock,
                "Engines.Mongodb.mongodb.conf.scriban");
        }

        /// <summary>
        /// Socket, data folder and extra parameters fall back to empty strings, while port and
        /// listen are passed as they are.
        /// </summary>
        private static ScriptObject CreateMongoDBObject(MongoDBConfigModel config)
        {
            var scriptObject = new ScriptObject
            {
                ["port"] = config.Port,
                ["listen"] = config.Listen,
                ["socket"] = config.Socket ?? string.Empty,
                ["data_dir"] = config.DataDir ?? string.Empty,
                ["additionalParameters"] = config.AdditionalParameters ?? string.Empty,
            };
            return scriptObject;
        }

        /// <summary>
        /// For "7.0" this builds a pid file mongodb-7.0.pid under mongodb/pid and a log file
        /// mongodb-7.0.log under mongodb/log. The data folder gets the segments mongodb/data and
        /// 7.0, so versions do not share files.
        /// </summary>
        private static ScriptObject CreateVersionObject(string majorVersion)
        {
            var scriptObject = new ScriptObject
            {
                ["pidFile"] = PathConvertor.CreateAndGetFullFilePathForConfig(new string[] { "mongodb/pid", "mongodb-" + majorVersion + ".pid" }),
                ["logFile"] = PathConvertor.CreateAndGetFullFilePathForConfig(new string[] { "mongodb/log", "mongodb-" + majorVersion + ".log" }),
                ["data_dir"] = PathConvertor.CreateAndGetFullPathForConfig(new string[] { "mongodb/data", majorVersion }),
            };
            return scriptObject;
        }
    }
}

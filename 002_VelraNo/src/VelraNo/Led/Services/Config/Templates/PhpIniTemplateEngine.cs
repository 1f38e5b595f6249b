/*
 * Builds the text of a php.ini file for one PHP version by rendering an embedded Scriban template
 * against a model built from the caller's settings and extension choices. RenderAsync first makes
 * sure the shared template is loaded. It then fills a ScriptObject with the version, the module
 * prefix, a version flag, the flattened ini settings from CreatePhpConfigObject and the extension
 * list from PopulateExtensions, and adds separate opcache and xdebug objects. The parsed template
 * sits in a static field shared by every instance and is guarded by a static lock passed to the
 * loader. The result is a ConfigFile named php.ini whose folder comes from the base path and the
 * version.
 */
using Scriban;
using Scriban.Runtime;
using VelraNo.ConfigHelper;
using VelraNo.Configuration.Metadata;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.Configuration.Template;

public class PhpIniTemplateEngine : ITemplateEngine
{
    /// <summary>
    /// Holds the parsed template once per process for all instances. Volatile makes a write on one
    /// thread visible to reads on other threads even when they don't take the lock.
    /// </summary>
    private static volatile Scriban.Template? _cachedTemplate;
    /// <summary>
    /// Passed to the loader together with the cached field, so loading can be coordinated across
    /// threads sharing the static template.
    /// </summary>
    private static readonly object TemplateLock = new();
    
    /// <summary>
    /// Nothing is written to disk here; the rendered text is returned inside a ConfigFile for the
    /// caller to save. EnsureTemplateLoaded must run first, because the render below dereferences
    /// the cached template with the null-forgiving operator.
    /// </summary>
    public async Task<ConfigFile> RenderAsync(string version, PhpConfigDataModel config, PhpExtensionDataModel extensions)
    {
        EnsureTemplateLoaded();

        // The flag "is_new_php_version" gets the result of IsPhp71OrOlder, so it is true for
        // versions below 7.2. For example, "7.1" gives true, "8.2" gives false, and a string that
        // doesn't parse as a version gives false.
        var model = new ScriptObject
        {
            ["version"] = version,
            ["module_prefix"] = PhpVersions.GetModulePrefix(version),
            ["is_new_php_version"] = IsPhp71OrOlder(version),
            ["config"] = CreatePhpConfigObject(config),
            ["extensions"] = PopulateExtensions(version, extensions),
        };
        
        var phpOpcacheConfig = new ScriptObject();
        // When there is no opcache data, only the enabled key is set, so the template sees just
        // enabled = false and none of the tuning values.
        if (extensions.OpcacheConfigData is not null)
        {
            phpOpcacheConfig["enabled"] = extensions.OpcacheConfigData.ExtensionEnabled;
            phpOpcacheConfig["enable_cli"] = extensions.OpcacheConfigData.EnableCli;
            phpOpcacheConfig["memory_consumption"] = extensions.OpcacheConfigData.MemoryConsumption;
            phpOpcacheConfig["interned_strings_buffer"] = extensions.OpcacheConfigData.InternedStringsBuffer;
            phpOpcacheConfig["max_accelerated_files"] = extensions.OpcacheConfigData.MaxAcceleratedFiles;
            // These values are passed through unchanged; any formatting into ini syntax is left to
            // the template.
            phpOpcacheConfig["revalidate_freq"] = extensions.OpcacheConfigData.RevalidateFreq;   
        }
        else
        {
            phpOpcacheConfig["enabled"] = false;
        }
        
        model["opcache"] = phpOpcacheConfig;
        
        var phpXdebugConfig = new ScriptObject();
        // Mirrors the opcache block: when there is no xdebug data, the object carries only enabled
        // = false.
        if (extensions.XdebugConfigData is not null)
        {
            phpXdebugConfig["enabled"] = extensions.XdebugConfigData.ExtensionEnabled;
            phpXdebugConfig["mode"] = extensions.XdebugConfigData.Mode;
            phpXdebugConfig["start_with_request"] = extensions.XdebugConfigData.StartWithRequest;
            phpXdebugConfig["client_host"] = extensions.XdebugConfigData.ClientHost;
            phpXdebugConfig["client_port"] = extensions.XdebugConfigData.ClientPort;
            // The log path is built per version before conversion. With version "8.3" it reads
            // basePath + "/Tools/Logs/PHP/8.3/xdebug.log", and PathConvertor.Convert is then
            // applied to the whole string.
            phpXdebugConfig["log"] = PathConvertor.Convert(AppSettings.basePath +
                                                           "/Tools/Logs/PHP/" + version + "/xdebug.log");
        }
        else
        {
            phpXdebugConfig["enabled"] = false;
        }
        
        model["xdebug"] = phpXdebugConfig;
        
        // A fresh context per call keeps one render's globals from leaking into another. Pushing
        // the model as a global lets the template refer to "config", "extensions", "opcache" and
        // the other keys directly by name.
        var context = new TemplateContext();
        context.PushGlobal(model);
        var content = await _cachedTemplate!.RenderAsync(context);

        // The folder is basePath joined with the conf directory constant, the PHP constant and the
        // version string, so each version gets its own php.ini location.
        var configFile = new ConfigFile
        {
            FileName = "php.ini",
            FilePath = Path.Combine(AppSettings.basePath, Constants.DIR_CONF, Constants.PHP, version),
            FileContent = content
        };
        return configFile;
    }
    
    /// <summary>
    /// Hands the static field by reference, along with the lock and the embedded resource name, to
    /// the loader, then stores whatever the loader returns back into the field.
    /// </summary>
    private void EnsureTemplateLoaded()
    {
        _cachedTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(ref _cachedTemplate, TemplateLock, "PHP.PHPINI.txt");
    }

    /// <summary>
    /// Produces one ScriptObject per extension name reported for the version, in the order that
    /// list gives. Each entry carries name, enabled and zend, so the template can choose between a
    /// normal and a Zend extension line and decide whether it is active.
    /// </summary>
    private List<ScriptObject> PopulateExtensions(string version, PhpExtensionDataModel extensionDataModel)
    {
        var extensions = new List<ScriptObject>();
        var names      = PhpExtensions.GetAvailableExtensions(version);

        foreach (var name in names)
        {
            // Skip opcache on PHP 8.5 and newer
            if (name == "opcache" && IsPhp85OrNewer(version))
            {
                continue;
            }
            
            // The enabled state comes from the matching per-extension config when there is one;
            // otherwise the per-name default in IsExtensionOptionEnabled applies.
            var enabled = IsExtensionOptionEnabled(extensionDataModel, name);
            var scriptObject = new ScriptObject
            {
                ["name"] = name,
                ["enabled"] = enabled,
                ["zend"] = PhpExtensions.IsZendExtension(name)
            };
            extensions.Add(scriptObject);
        }

        return extensions;
    }

    /// <summary>
    /// Only the major and minor parts are checked, and both must meet the bound. "8.5" gives true
    /// (8 &gt;= 8 and 5 &gt;= 5), and "8.4" gives false.
    /// </summary>
    private bool IsPhp85OrNewer(string version)
    {
        // Version.TryParse needs at least major.minor, so a bare "8" or any non-numeric string
        // fails to parse and falls to the false result.
        if (Version.TryParse(version, out var php))
        {
            return php.Major >= 8 && php.Minor >= 5;
        }
        
        return false;
    }
    
    /// <summary>
    /// "5.6" is true through Major &lt; 7, "7.1" is true through the second test, and "7.2" is
    /// false.
    /// </summary>
    private bool IsPhp71OrOlder(string version)
    {
        if (Version.TryParse(version, out var php))
        {
            return php.Major < 7 || (php.Major == 7 && php.Minor < 2);
        }
        
        return false;
    }

    /// <summary>
    /// The match on the name is an exact, case-sensitive string comparison, so a name differing
    /// only in case falls through to false. When an extension's config object is null, ImageMagick,
    /// memcache, memcached and redis default to enabled; every other listed name defaults to
    /// disabled. Names not listed here are always disabled.
    /// </summary>
    private bool IsExtensionOptionEnabled(PhpExtensionDataModel dataModel, string extensionName)
    {
        switch (extensionName)
        {
            case "apcu":
                return dataModel.APCuConfig?.ExtensionEnabled ?? false;
            case "ImageMagick":
                return dataModel.ImageMagickConfig?.ExtensionEnabled ?? true;
            case "memcache":
                return dataModel.MemcacheConfig?.ExtensionEnabled ?? true;
            case "memcached":
                return dataModel.MemcachedConfig?.ExtensionEnabled ?? true;
            case "mongodb":
                return dataModel.MongoDBConfig?.ExtensionEnabled ?? false;
            case "opcache":
                return dataModel.OpcacheConfigData?.ExtensionEnabled ?? false;
            case "redis":
                return dataModel.RedisConfig?.ExtensionEnabled ?? true;
            case "xdebug":
                return dataModel.XdebugConfigData?.ExtensionEnabled ?? false;
            case "yaml":
                return dataModel.YamlConfig?.ExtensionEnabled ?? false;
            case "phalcon":
                return dataModel.PhalconConfig?.ExtensionEnabled ?? false;
            case "protobuf":
                return dataModel.ProtobufConfig?.ExtensionEnabled ?? false;
            case "grpc":
                return dataModel.GrpcConfig?.ExtensionEnabled ?? false;
            case "igbinary":
                return dataModel.IgbinaryConfig?.ExtensionEnabled ?? false;
            case "msgpack":
                return dataModel.MsgpackConfig?.ExtensionEnabled ?? false;
            case "oauth":
                return dataModel.OauthConfig?.ExtensionEnabled ?? false;            
        }

        // Reached for any extension name the switch doesn't handle, so such extensions render with
        // enabled = false.
        return false;
    }
    
    private ScriptObject CreatePhpConfigObject(PhpConfigDataModel dataModel)
    {
        // Keys are the ini directive names exactly as written, including dotted ones such as
        // "session.name", and each value is passed through unconverted. Because of the dots, the
        // template reaches these entries through indexer lookups on config rather than plain
        // member access. The last key, "additional_content", carries AdditionalParameters, which
        // is not tied to a single directive name.
        return new ScriptObject()
        {
            // Language Options
            ["short_open_tag"] = dataModel.ShortOpenTag,
            ["precision"] = dataModel.Precision,
            ["output_buffering"] = dataModel.OutputBuffering,
            ["zlib_output_compression"] = dataModel.ZlibOutputCompression,
            ["implicit_flush"] = dataModel.ImplicitFlush,
            ["unserialize_callback_func"] = dataModel.UnserializeCallbackFunc,
            ["serialize_precision"] = dataModel.SerializePrecision,

            ["open_basedir"] = dataModel.OpenBasedir,
            ["disable_functions"] = dataModel.DisableFunctions,
            ["disable_classes"] = dataModel.DisableClasses,

            ["zend.enable_gc"] = dataModel.ZendEnableGC,
            ["zend.exception_ignore_args"] = dataModel.ZendExceptionIgnoreArgs,
            ["zend.exception_string_param_max_len"] = dataModel.ZendExceptionStringParamMaxLen,

            ["expose_php"] = dataModel.ExposePHP,
            ["max_execution_time"] = dataModel.MaxExecutionTime,
            ["max_input_time"] = dataModel.MaxInputTime,
            ["memory_limit"] = dataModel.MemoryLimit,

            ["error_reporting"] = dataModel.ErrorReporting,
            ["display_errors"] = dataModel.DisplayErrors,
            ["display_startup_errors"] = dataModel.DisplayStartupErrors,
            ["log_errors"] = dataModel.LogErrors,
            ["error_log"] = dataModel.ErrorLog,
            ["ignore_repeated_errors"] = dataModel.IgnoreRepeatedErrors,
            ["ignore_repeated_source"] = dataModel.IgnoreRepeatedSource,
            ["report_memleaks"] = dataModel.ReportMemleaks,

            ["variables_order"] = dataModel.VariablesOrder,
            ["request_order"] = dataModel.RequestOrder,
            ["register_argc_argv"] = dataModel.RegisterArgcArgv,
            ["auto_globals_jit"] = dataModel.AutoGlobalsJit,
            ["post_max_size"] = dataModel.PostMaxSize,
            ["auto_prepend_file"] = dataModel.AutoPrependFile,
            ["auto_append_file"] = dataModel.AutoAppendFile,
            ["default_mimetype"] = dataModel.DefaultMimetype,
            ["default_charset"] = dataModel.DefaultCharset,
            ["enable_dl"] = dataModel.EnableDl,
            ["cgi.fix_pathinfo"] = dataModel.CgiFixPathinfo,

            // File Uploads
            ["file_uploads"] = dataModel.FileUploads,
            ["upload_max_filesize"] = dataModel.UploadMaxFilesize,
            ["max_file_uploads"] = dataModel.MaxFileUploads,
            ["upload_tmp_dir"] = dataModel.UploadTmpDir,

            // Fopen wrappers
            ["allow_url_fopen"] = dataModel.AllowUrlFopen,
            ["allow_url_include"] = dataModel.AllowUrlInclude,
            ["default_socket_timeout"] = dataModel.DefaultSocketTimeout,

            // Misc
            ["auto_detect_line_endings"] = dataModel.AutoDetectLineEndings,
            ["cli_server.color"] = dataModel.CliServerColor,
            
            // Date
            ["date.timezone"] = dataModel.DateTimezone,
            // End of Datetime

            // MySQL
            ["pdo_mysql.default_socket"] = dataModel.PdoMysqlDefaultSocket,
            
            // mail function
            ["SMTP"] = dataModel.Smtp,
            ["smtp_port"] = dataModel.SmtpPort,
            ["mail.add_x_header"] = dataModel.MailAddXHeader,
            ["mail.mixed_lf_and_crlf"] = dataModel.MailMixedLfAndCrlf,
            ["sendmail_from"] = dataModel.SendmailFrom,
            ["sendmail_path"] = dataModel.SendmailPath,
            // End of Mail Function
            
            // Odbc
            ["odbc.allow_persistent"]  = dataModel.OdbcAllowPersistent,
            ["odbc.check_persistent"]  = dataModel.OdbcCheckPersistent,
            ["odbc.max_persistent"]    = dataModel.OdbcMaxPersistent,
            ["odbc.max_links"]         = dataModel.OdbcMaxLinks,
            ["odbc.defaultlrl"]        = dataModel.OdbcDefaultlrl,
            ["odbc.defaultbinmode"]    = dataModel.OdbcDefaultbinmode,
            // End of Odbc
            
            // MySQLi
            ["mysqli.max_persistent"]      = dataModel.MysqliMaxPersistent,
            ["mysqli.allow_persistent"]    = dataModel.MysqliAllowPersistent,
            ["mysqli.max_links"]           = dataModel.MysqliMaxLinks,
            ["mysqli.default_port"]        = dataModel.MysqliDefaultPort,
            ["mysqli.default_socket"]      = dataModel.MysqliDefaultSocket,
            ["mysqli.default_host"]        = dataModel.MysqliDefaultHost,
            ["mysqli.default_user"]        = dataModel.MysqliDefaultUser,
            ["mysqli.default_pw"]          = dataModel.MysqliDefaultPw,
            ["mysqlnd.collect_statistics"] = dataModel.MysqlndCollectStatistics,
            ["mysqlnd.collect_memory_statistics"] = dataModel.MysqlndCollectMemoryStatistics,
            // End of MySQLi
            
            // Postgres
            ["pgsql.allow_persistent"] = dataModel.PgsqlAllowPersistent,
            ["pgsql.auto_reset_persistent"] = dataModel.PgsqlAutoResetPersistent,
            ["pgsql.max_persistent"] = dataModel.PgsqlMaxPersistent,
            ["pgsql.max_links"] = dataModel.PgsqlMaxLinks,
            ["pgsql.ignore_notice"] = dataModel.PgsqlIgnoreNotice,
            ["pgsql.log_notice"] = dataModel.PgsqlLogNotice,
            // End of PostgreSQL
            
            // Misc
            ["bcmath.scale"] = dataModel.BcmathScale,
            // End of Misc
            
            // Session
            ["session.save_handler"] = dataModel.SessionSaveHandler,
            ["session.use_strict_mode"] = dataModel.SessionUseStrictMode,
            ["session.use_cookies"] = dataModel.SessionUseCookies,
            ["session.use_only_cookies"] = dataModel.SessionUseOnlyCookies,
            ["session.name"] = dataModel.SessionName,
            ["session.auto_start"]  = dataModel.SessionAutoStart,
            ["session.cookie_lifetime"]  = dataModel.SessionCookieLifetime,
            ["session.cookie_path"]  = dataModel.SessionCookiePath,
            ["session.cookie_domain"]  = dataModel.SessionCookieDomain,
            ["session.cookie_httponly"]  = dataModel.SessionCookieHttponly,
            ["session.cookie_samesite"]  = dataModel.SessionCookieSamesite,
            ["session.serialize_handler"]  = dataModel.SessionSerializeHandler,
            ["session.gc_probability"]  = dataModel.SessionGcProbability,
            ["session.gc_divisor"]  = dataModel.SessionGcDivisor,
            ["session.gc_maxlifetime"]  = dataModel.SessionGcMaxlifetime,
            ["session.referer_check"]  = dataModel.SessionRefererCheck,
            ["session.cache_limiter"]  = dataModel.SessionCacheLimiter,
            ["session.cache_expire"]  = dataModel.SessionCacheExpire,
            ["session.use_trans_sid"]  = dataModel.SessionUseTransSid,
            ["session.sid_length"]  = dataModel.SessionSidLength,
            ["session.trans_sid_tags"]  = dataModel.SessionTransSidTags,
            ["session.sid_bits_per_character"]  = dataModel.SessionSidBitsPerCharacter,
            // End of Session

            // Assertion
            ["zend.assertions"] = dataModel.ZendAssertions,
            // End of Assertion
            
            // Soap Cache
            ["soap.wsdl_cache_enabled"] = dataModel.SoapWsdlCacheEnabled,
            ["soap.wsdl_cache_dir"] = dataModel.SoapWsdlCacheDir,
            ["soap.wsdl_cache_ttl"] = dataModel.SoapWsdlCacheTtl,
            ["soap.wsdl_cache_limit"] = dataModel.SoapWsdlCacheLimit,
            // End of Soap Cache
            
            // Misc
            ["ldap.max_links"] = dataModel.LdapMaxLinks,
            
            // OpenSSL
            ["openssl.cafile"] = dataModel.OpensslCafile,
            ["openssl.capath"] = dataModel.OpensslCapath,
            
            ["additional_content"] = dataModel.AdditionalParameters,
        };
    }
}

/*
 * Builds a new PHP configuration model for a given version with every setting filled from fixed
 * defaults. The version sets both PhpVersion and the error log path. The sendmail command depends
 * on whether the process runs on Windows. The error log, sendmail and OpenSSL paths are all rooted
 * at AppSettings.basePath and passed through PathConvertor.Convert. Each call returns a fresh
 * instance, so a caller can change the result without affecting later calls.
 */
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using System.Runtime.InteropServices;

namespace VelraNo.Configuration.Metadata;

/// <summary>
/// Provides default PHP configuration values
/// </summary>
public static class PhpDefaults
{
    /// <summary>
    /// Gets the default PHP configuration for a specific version
    /// </summary>
    /// <param name="version">The PHP version</param>
    /// <returns>Default configuration model</returns>
    public static PhpConfigDataModel GetDefaultPhpConfig(string version)
    {
        // The version is concatenated into the error log path unchecked, so "8.2" gives basePath +
        // "/php/8.2/share/error.log" before conversion. A null or empty version gives
        // "/php//share/error.log". The sendmail flags "-i -t" sit inside the same string, so they
        // go through PathConvertor.Convert together with the executable path. The OpenSSL paths
        // have backslashes replaced after conversion, so they end up with forward slashes whatever
        // Convert returns. Several numeric settings, such as "4096" and "30", are given as
        // strings, while others are ints. The -1 limits follow the PHP ini convention of no limit.
        return new PhpConfigDataModel
        {
            PhpVersion = version,

            // Language options
            Engine = true,
            ShortOpenTag = true,
            Precision = 14,
            OutputBuffering = "4096",
            ZlibOutputCompression = false,
            ImplicitFlush = false,
            UnserializeCallbackFunc = string.Empty,
            SerializePrecision = -1,
            OpenBasedir = string.Empty,
            DisableFunctions = string.Empty,
            DisableClasses = string.Empty,

            // Zend Engine
            ZendEnableGC = true,
            ZendExceptionIgnoreArgs = false,
            ZendExceptionStringParamMaxLen = 15,
            ZendAssertions = 1,

            // Miscellaneous
            ExposePHP = true,

            // Resource Limits
            MaxExecutionTime = "30",
            MaxInputTime = "60",
            MemoryLimit = "128M",

            // Error handling and logging
            ErrorReporting = "E_ALL & ~E_DEPRECATED & ~E_STRICT",
            DisplayErrors = true,
            DisplayStartupErrors = true,
            LogErrors = true,
            ErrorLog = PathConvertor.Convert(AppSettings.basePath + @"/php/" + version + @"/share/error.log"),
            IgnoreRepeatedErrors = false,
            IgnoreRepeatedSource = false,
            ReportMemleaks = true,
            VariablesOrder = "GPCS",

            // Data Handling
            RequestOrder = "GP",
            RegisterArgcArgv = false,
            AutoGlobalsJit = true,
            PostMaxSize = "128M",
            AutoPrependFile = string.Empty,
            AutoAppendFile = string.Empty,
            DefaultMimetype = "text/html",
            DefaultCharset = "utf-8",

            // Paths and Directories
            EnableDl = false,


            // File Uploads
            CgiFixPathinfo = true,
            FileUploads = true,
            UploadMaxFilesize = "128M",
            MaxFileUploads = "20",
            UploadTmpDir = string.Empty,

            // Fopen wrappers
            AllowUrlFopen = true,
            AllowUrlInclude = false,
            DefaultSocketTimeout = "60",

            // Miscellaneous
            AutoDetectLineEndings = true,
            CliServerColor = true,

            // Date and Time Settings
            DateTimezone = "America/Los_Angeles",

            // PDO MySQL Configuration
            PdoMysqlDefaultSocket = string.Empty,

            // SMTP Configuration
            Smtp = "localhost",
            SmtpPort = 25,
            MailAddXHeader = false,
            MailMixedLfAndCrlf = false,
            SendmailFrom = string.Empty,
            SendmailPath = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                 ? PathConvertor.Convert(AppSettings.basePath + "/postfix/bin/sendmail.exe -i -t")
                 : PathConvertor.Convert(AppSettings.basePath + @"/sendmail -i -t"),

            // ODBC Configuration
            OdbcAllowPersistent = true,
            OdbcCheckPersistent = true,
            OdbcMaxPersistent = -1,
            OdbcMaxLinks = -1,
            OdbcDefaultlrl = 4096,
            OdbcDefaultbinmode = 1,

            // MySQLi Configuration
            MysqliMaxPersistent = -1,
            MysqliAllowPersistent = true,
            MysqliMaxLinks = -1,
            MysqliDefaultPort = 3307,
            MysqliDefaultSocket = string.Empty,
            MysqliDefaultHost = string.Empty,
            MysqliDefaultUser = string.Empty,
            MysqliDefaultPw = string.Empty,

            // MySQLND Configuration
            MysqlndCollectStatistics = true,
            MysqlndCollectMemoryStatistics = false,

            // PostgreSQL Configuration
            PgsqlAllowPersistent = true,
            PgsqlAutoResetPersistent = false,
            PgsqlMaxPersistent = -1,
            PgsqlMaxLinks = -1,
            PgsqlIgnoreNotice = 0,
            PgsqlLogNotice = 0,

            // BCMath
            BcmathScale = 0,

            // Session Configuration
            SessionSaveHandler = "files",
            SessionUseStrictMode = 0,
            SessionUseCookies = 1,
            SessionUseOnlyCookies = 1,
            SessionName = "PHPSESSID",
            SessionAutoStart = 0,
            SessionCookieLifetime = 0,
            SessionCookiePath = "/",
            SessionCookieDomain = string.Empty,
            SessionCookieHttponly = string.Empty,
            SessionCookieSamesite = string.Empty,
            SessionSerializeHandler = "php",
            SessionGcProbability = 1,
            SessionGcDivisor = 1000,
            SessionGcMaxlifetime = 1440,
            SessionRefererCheck = string.Empty,
            SessionCacheLimiter = "nocache",
            SessionCacheExpire = 180,
            SessionUseTransSid = 0,
            SessionSidLength = 32,
            SessionTransSidTags = "a=href,area=href,frame=src,form=",
            SessionSidBitsPerCharacter = 5,

            // Soap Configuration
            SoapWsdlCacheEnabled = 1,
            SoapWsdlCacheDir = "/tmp",
            SoapWsdlCacheTtl = 86400,
            SoapWsdlCacheLimit = 5,

            // LDAP Configuration
            LdapMaxLinks = -1,

            // OpenSSL Configuration
            OpensslCafile = PathConvertor.Convert(AppSettings.basePath + @"/ssl/guard.pem").Replace("\\", "/"),
            OpensslCapath = PathConvertor.Convert(AppSettings.basePath + @"/ssl").Replace("\\", "/"),

            // Custom User Defined Parameters
            AdditionalParameters = string.Empty
        };
    }
}

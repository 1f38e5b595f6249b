using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    /// <summary>
    /// php.ini 设置（每个 PHP 版本一份，JSON 存在 setting <c>php_&lt;version&gt;_config_json</c>）。
    /// Defaults: PhpDefaults.GetDefaultPhpConfig; rendered by PhpIniTemplateEngine.
    /// </summary>
    public partial class PhpConfigDataModel : ObservableObject
    {
        // Version
        [ObservableProperty]
        private string _phpVersion = string.Empty;

        // Language Options
        [ObservableProperty]
        private bool _engine;
        [ObservableProperty]
        private bool _shortOpenTag;
        [ObservableProperty]
        private int _precision;
        [ObservableProperty]
        private string _outputBuffering = string.Empty;
        [ObservableProperty]
        private bool _zlibOutputCompression;
        [ObservableProperty]
        private bool _implicitFlush;
        [ObservableProperty]
        private string _unserializeCallbackFunc = string.Empty;
        [ObservableProperty]
        private int _serializePrecision;
        [ObservableProperty]
        private string _openBasedir = string.Empty;
        [ObservableProperty]
        private string _disableFunctions = string.Empty;
        [ObservableProperty]
        private string _disableClasses = string.Empty;

        // Zend Engine
        [ObservableProperty]
        private bool _zendEnableGC;
        [ObservableProperty]
        private bool _zendExceptionIgnoreArgs;
        [ObservableProperty]
        private int _zendExceptionStringParamMaxLen;
        [ObservableProperty]
        private int _zendAssertions;

        // Miscellaneous
        [ObservableProperty]
        private bool _exposePHP;

        // Resource Limits
        [ObservableProperty]
        private string _maxExecutionTime = string.Empty;
        [ObservableProperty]
        private string _maxInputTime = string.Empty;
        [ObservableProperty]
        private string _memoryLimit = string.Empty;

        // Error handling and logging
        [ObservableProperty]
        private string _errorReporting = string.Empty;
        [ObservableProperty]
        private bool _displayErrors;
        [ObservableProperty]
        private bool _displayStartupErrors;
        [ObservableProperty]
        private bool _logErrors;
        [ObservableProperty]
        private string _errorLog = string.Empty;
        [ObservableProperty]
        private bool _ignoreRepeatedErrors;
        [ObservableProperty]
        private bool _ignoreRepeatedSource;
        [ObservableProperty]
        private bool _reportMemleaks;

        // Data Handling
        [ObservableProperty]
        private string _variablesOrder = string.Empty;
        [ObservableProperty]
        private string _requestOrder = string.Empty;
        [ObservableProperty]
        private bool _registerArgcArgv;
        [ObservableProperty]
        private bool _autoGlobalsJit;
        [ObservableProperty]
        private string _postMaxSize = string.Empty;
        [ObservableProperty]
        private string _autoPrependFile = string.Empty;
        [ObservableProperty]
        private string _autoAppendFile = string.Empty;
        [ObservableProperty]
        private string _defaultMimetype = string.Empty;
        [ObservableProperty]
        private string _defaultCharset = string.Empty;

        // Paths and Directories
        [ObservableProperty]
        private bool _enableDl;
        [ObservableProperty]
        private bool _cgiFixPathinfo;

        // File Uploads
        [ObservableProperty]
        private bool _fileUploads;
        [ObservableProperty]
        private string _uploadMaxFilesize = string.Empty;
        [ObservableProperty]
        private string _maxFileUploads = string.Empty;
        [ObservableProperty]
        private string _uploadTmpDir = string.Empty;

        // Fopen wrappers
        [ObservableProperty]
        private bool _allowUrlFopen;
        [ObservableProperty]
        private bool _allowUrlInclude;
        [ObservableProperty]
        private string _defaultSocketTimeout = string.Empty;
        [ObservableProperty]
        private bool _autoDetectLineEndings;
        [ObservableProperty]
        private bool _cliServerColor;

        // Date
        [ObservableProperty]
        private string _dateTimezone = string.Empty;

        // Pdo_mysql
        [ObservableProperty]
        private string _pdoMysqlDefaultSocket = string.Empty;

        // mail function
        [ObservableProperty]
        private string _smtp = string.Empty;
        [ObservableProperty]
        private int _smtpPort;
        [ObservableProperty]
        private bool _mailAddXHeader;
        [ObservableProperty]
        private bool _mailMixedLfAndCrlf;
        [ObservableProperty]
        private string _sendmailFrom = string.Empty;
        [ObservableProperty]
        private string _sendmailPath = string.Empty;

        // ODBC
        [ObservableProperty]
        private bool _odbcAllowPersistent;
        [ObservableProperty]
        private bool _odbcCheckPersistent;
        [ObservableProperty]
        private int _odbcMaxPersistent;
        [ObservableProperty]
        private int _odbcMaxLinks;
        [ObservableProperty]
        private int _odbcDefaultlrl;
        [ObservableProperty]
        private int _odbcDefaultbinmode;

        // MySQLi / mysqlnd
        [ObservableProperty]
        private int _mysqliMaxPersistent;
        [ObservableProperty]
        private bool _mysqliAllowPersistent;
        [ObservableProperty]
        private int _mysqliMaxLinks;
        [ObservableProperty]
        private int _mysqliDefaultPort;
        [ObservableProperty]
        private string _mysqliDefaultSocket = string.Empty;
        [ObservableProperty]
        private string _mysqliDefaultHost = string.Empty;
        [ObservableProperty]
        private string _mysqliDefaultUser = string.Empty;
        [ObservableProperty]
        private string _mysqliDefaultPw = string.Empty;
        [ObservableProperty]
        private bool _mysqlndCollectStatistics;
        [ObservableProperty]
        private bool _mysqlndCollectMemoryStatistics;

        // PostgreSQL
        [ObservableProperty]
        private bool _pgsqlAllowPersistent;
        [ObservableProperty]
        private bool _pgsqlAutoResetPersistent;
        [ObservableProperty]
        private int _pgsqlMaxPersistent;
        [ObservableProperty]
        private int _pgsqlMaxLinks;
        [ObservableProperty]
        private int _pgsqlIgnoreNotice;
        [ObservableProperty]
        private int _pgsqlLogNotice;

        // bcmath
        [ObservableProperty]
        private int _bcmathScale;

        // Session
        [ObservableProperty]
        private string _sessionSaveHandler = string.Empty;
        [ObservableProperty]
        private int _sessionUseStrictMode;
        [ObservableProperty]
        private int _sessionUseCookies;
        [ObservableProperty]
        private int _sessionUseOnlyCookies;
        [ObservableProperty]
        private string _sessionName = string.Empty;
        [ObservableProperty]
        private int _sessionAutoStart;
        [ObservableProperty]
        private int _sessionCookieLifetime;
        [ObservableProperty]
        private string _sessionCookiePath = string.Empty;
        [ObservableProperty]
        private string _sessionCookieDomain = string.Empty;
        [ObservableProperty]
        private string _sessionCookieHttponly = string.Empty;
        [ObservableProperty]
        private string _sessionCookieSamesite = string.Empty;
        [ObservableProperty]
        private string _sessionSerializeHandler = string.Empty;
        [ObservableProperty]
        private int _sessionGcProbability;
        [ObservableProperty]
        private int _sessionGcDivisor;
        [ObservableProperty]
        private int _sessionGcMaxlifetime;
        [ObservableProperty]
        private string _sessionRefererCheck = string.Empty;
        [ObservableProperty]
        private string _sessionCacheLimiter = string.Empty;
        [ObservableProperty]
        private int _sessionCacheExpire;
        [ObservableProperty]
        private int _sessionUseTransSid;
        [ObservableProperty]
        private int _sessionSidLength;
        [ObservableProperty]
        private string _sessionTransSidTags = string.Empty;
        [ObservableProperty]
        private int _sessionSidBitsPerCharacter;

        // soap
        [ObservableProperty]
        private int _soapWsdlCacheEnabled;
        [ObservableProperty]
        private string _soapWsdlCacheDir = string.Empty;
        [ObservableProperty]
        private int _soapWsdlCacheTtl;
        [ObservableProperty]
        private int _soapWsdlCacheLimit;

        // ldap
        [ObservableProperty]
        private int _ldapMaxLinks;

        // openssl
        [ObservableProperty]
        private string _opensslCafile = string.Empty;
        [ObservableProperty]
        private string _opensslCapath = string.Empty;

        // Custom user defined parameters (raw php.ini lines)
        [ObservableProperty]
        private string _additionalParameters = string.Empty;
    }
}

namespace VelraNo.Configuration.Services
{
    /// <summary>
    /// Setting keys, extension keys and messages of <see cref="PhpConfigurationService"/>.
    /// PHP settings are stored as <c>php_&lt;version&gt;_config_json</c>, each extension as
    /// <c>php_&lt;extension&gt;_&lt;version&gt;_config_json</c> (the same keys the legacy PhpPageViewModel reads).
    /// </summary>
    public static class SettingConfigKeysAlt
    {
        // Setting name prefixes
        public const string phpSettingKey = "php_";
        public const string phpConfigKey = "php_";

        // Extension keys (part of the setting name)
        public const string apcuExtensionName = "apcu";
        public const string imagemagickExtensionName = "imagemagick";
        public const string memcacheExtensionName = "memcache";
        public const string memcachedExtensionName = "memcached";
        public const string mongodbExtensionName = "mongodb";
        public const string opcacheExtensionName = "opcache";
        public const string redisExtensionName = "redis";
        public const string yamlExtensionName = "yaml";
        public const string phalconExtensionName = "phalcon";
        public const string protobufExtensionName = "protobuf";
        public const string grpcExtensionName = "grpc";
        public const string igbinaryExtensionName = "igbinary";
        public const string msgpackExtensionName = "msgpack";
        public const string oauthExtensionName = "oauth";
        public const string xdebugExtensionName = "xdebug";

        // Extension setting name prefixes: php_<extension>_ (+ version + SettingExtensions.jsonEx)
        public const string apcuSettingKey = phpConfigKey + apcuExtensionName + SettingExtensions.versionJsonSuffix;
        public const string imagemagickSettingKey = phpConfigKey + imagemagickExtensionName + SettingExtensions.versionJsonSuffix;
        public const string memcacheSettingKey = phpConfigKey + memcacheExtensionName + SettingExtensions.versionJsonSuffix;
        public const string memcachedSettingKey = phpConfigKey + memcachedExtensionName + SettingExtensions.versionJsonSuffix;
        public const string mongodbSettingKey = phpConfigKey + mongodbExtensionName + SettingExtensions.versionJsonSuffix;
        public const string opcacheSettingKey = phpConfigKey + opcacheExtensionName + SettingExtensions.versionJsonSuffix;
        public const string redisSettingKey = phpConfigKey + redisExtensionName + SettingExtensions.versionJsonSuffix;
        public const string yamlSettingKey = phpConfigKey + yamlExtensionName + SettingExtensions.versionJsonSuffix;
        public const string phalconSettingKey = phpConfigKey + phalconExtensionName + SettingExtensions.versionJsonSuffix;
        public const string protobufSettingKey = phpConfigKey + protobufExtensionName + SettingExtensions.versionJsonSuffix;
        public const string grpcSettingKey = phpConfigKey + grpcExtensionName + SettingExtensions.versionJsonSuffix;
        public const string igbinarySettingKey = phpConfigKey + igbinaryExtensionName + SettingExtensions.versionJsonSuffix;
        public const string msgpackSettingKey = phpConfigKey + msgpackExtensionName + SettingExtensions.versionJsonSuffix;
        public const string oauthSettingKey = phpConfigKey + oauthExtensionName + SettingExtensions.versionJsonSuffix;
        public const string xdebugSettingKey = phpConfigKey + xdebugExtensionName + SettingExtensions.versionJsonSuffix;

        // Xdebug port: default 9003 is replaced by 9 + version with '.' → '0' (8.3 → 9803)
        public const string Port9003 = "9003";
        public const string Port9 = "9";
        public const string str_0 = ".";
        public const string Len1100 = "0";

        // memory_limit = -1 (unlimited)
        public const string Len1 = "-1";

        // macOS paths in saved settings
        public const string macPrivatePathPrefix = "/private/";
        public const string localPathPrefix = "/";

        // Logging
        public const string FailedToSavePhpConfigurationFor = "Failed to save PHP configuration for ";
        public const string colonSpace = ": ";
        public const string LogLevelError = "Error";
        public const string PhpConfigurationService = "PhpConfigurationService";

        // Validation / import messages
        public const string InvalidMemoryLimitFormat = "Invalid memory_limit format: ";
        public const string InvalidMaxExecutionTimeValue = "Invalid max_execution_time value: ";
        public const string InvalidUploadMaxFilesizeFormat = "Invalid upload_max_filesize format: ";
        public const string InvalidPostMaxSizeFormat = "Invalid post_max_size format: ";
        public const string UnsupportedPhpVersion = "Unsupported PHP version: ";
        public const string InvalidConfigurationJsonFormat = "Invalid configuration JSON format";
        public const string ErrorImportingPhpConfigurationFor = "Error importing PHP configuration: ";
    }

    /// <summary>
    /// Suffixes and formats used with <see cref="SettingConfigKeysAlt"/>.
    /// </summary>
    public static class SettingExtensions
    {
        /// <summary>Ends every PHP setting name.</summary>
        public const string jsonEx = "_config_json";

        /// <summary>Separates the extension key from the version in an extension setting name.</summary>
        public const string versionJsonSuffix = "_";

        /// <summary>php.ini size value: a number with an optional K/M/G suffix.</summary>
        public const string sizeFormat = @"^\d+[KMG]?$";
    }
}

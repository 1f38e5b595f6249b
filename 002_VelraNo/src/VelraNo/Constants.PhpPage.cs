namespace VelraNo;

// Members called by PhpPageViewModel (PHP settings page).
public static partial class Constants
{
    // service name part of "PHP 8.2"
    public const string PhpServiceName = "PHP";

    // packages of the program: <app>/../package/<service>/<version> (the layout ServiceConfigData starts from)
    public const string VelraNoRelPath = "..";
    public const string PackagesDirectory = "package";

    // php.ini beside the package: php.ini-development → php.ini. PHP's php.ini is written by PhpIniTemplateEngine
    // into etc/php/<version>, so the copy is skipped for it.
    public const string PhpIniTemplateSuffix = ".ini-development";
    public const string PhpIniFileSuffix = ".ini";
    public const string PhpIniCopySkipName = "php";

    // setting names php_<version>_config_json and php_<extension>_<version>_config_json (as PhpConfigurationService)
    public const string PhpConfigName = "_";
    public const string PhpConfigNameSettings = "_config_json";
    public const string PhpExtensionAPCu = "_apcu_";
    public const string PhpExtensionImageMagick = "_imagemagick_";
    public const string PhpExtensionMemcache = "_memcache_";
    public const string PhpExtensionMemcached = "_memcached_";
    public const string PhpExtensionMongoDB = "_mongodb_";
    public const string PhpExtensionOpcache = "_opcache_";
    public const string PhpExtensionRedis = "_redis_";
    public const string PhpExtensionYaml = "_yaml_";
    public const string PhpExtensionPhalcon = "_phalcon_";
    public const string PhpExtensionProtobuf = "_protobuf_";
    public const string PhpExtensionGrpc = "_grpc_";
    public const string PhpExtensionIgbinary = "_igbinary_";
    public const string PhpExtensionMsgpack = "_msgpack_";
    public const string PhpExtensionOauth = "_oauth_";
    public const string PhpExtensionXdebug = "_xdebug_";

    // php.ini section and keys (SaveConfig)
    public const string PDOProp = "PHP";
    public const string PhpCommonConfig = "PHP";
    public const string SwitchOn = "On";
    public const string SwitchOff = "Off";
    public const string PhpExposePHP = "expose_php";
    public const string PhpShortOpenTag = "short_open_tag";
    public const string PhpCgiFixPathinfo = "cgi.fix_pathinfo";
    public const string PhpMaxExexutionTime = "max_execution_time";
    public const string PhpMaxInputTime = "max_input_time";
    public const string PhpMemoryLimit = "memory_limit";
    public const string PhpPostMaxSize = "post_max_size";
    public const string PhpFileUploads = "file_uploads";
    public const string PhpUploadMaxFileSize = "upload_max_filesize";
    public const string PhpMaxFileUploads = "max_file_uploads";
    public const string PhpUploadTmpDir = "upload_tmp_dir";
    public const string PhpAllowUrlFopen = "allow_url_fopen";
    public const string PhpAllowUrlInclude = "allow_url_include";
    public const string PhpDefaultSocketTimeout = "default_socket_timeout";
    public const string PhpDisplayErrors = "display_errors";
    public const string PhpDisplayStartupErrors = "display_startup_errors";
    public const string PhpErrorReporting = "error_reporting";
    public const string PhpLogErrors = "log_errors";
    public const string PhpOpenBasedir = "open_basedir";
    public const string PhpDisableFunctions = "disable_functions";
    public const string PhpDisableClasses = "disable_classes";
    public const string PhpEnableDl = "enable_dl";
    public const string PhpZendEnableGc = "zend.enable_gc";
    public const string PhpReportMemleaks = "report_memleaks";
    public const string PhpImplicitFlush = "implicit_flush";
    public const string PhpZlibOutputCompression = "zlib.output_compression";
    public const string PhpOutputBuffering = "output_buffering";
    public const string PhpDateTimezone = "date.timezone";
    public const string PhpSendmailPath = "sendmail_path";

    // extension lines; the first "extension=" is cut off and written as the key of the section "<service> Extensions"
    public const string PhpExtensionAPCuStr = "extension=apcu\n";
    public const string PhpExtensionImageMagickStr = "extension=imagick\n";
    public const string PhpExtensionMemcacheStr = "extension=memcache\n";
    public const string PhpExtensionMemcachedStr = "extension=memcached\n";
    public const string PhpExtensionMongoDBStr = "extension=mongodb\n";
    public const string PhpExtensionOpcacheStr = "zend_extension=opcache\n";
    public const string PhpExtensionRedisStr = "extension=redis\n";
    public const string PhpExtensionYamlStr = "extension=yaml\n";
    public const string PhpExtensionPhalconStr = "extension=phalcon\n";
    public const string PhpExtensionProtobufStr = "extension=protobuf\n";
    public const string PhpExtensionGrpcStr = "extension=grpc\n";
    public const string PhpExtensionIgbinaryStr = "extension=igbinary\n";
    public const string PhpExtensionMsgpackStr = "extension=msgpack\n";
    public const string PhpExtensionOauthStr = "extension=oauth\n";
    public const string PhpExtensionXdebugStr = "zend_extension=xdebug\n";
    public const string PhpExtensionCommonStr = "extension=";
    public const string PhpExtensionCommonKeys = "extension";
    public const string PhpExtensionTitle = "";
    public const string PhpExtensionCommonSuffix = " Extensions";

    // additional parameters: opcache.jit / opcache.preload_user are dropped from the values
    public const string OpcacheJIT = "opcache.jit";
    public const string OpcachePreloadUser = "opcache.preload_user";
    public const string OpcacheReplaceValue = "";
}

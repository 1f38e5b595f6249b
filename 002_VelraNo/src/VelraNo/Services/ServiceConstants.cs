namespace VelraNo.Services;

/// <summary>
/// Names the Dashboard's service cards (ServiceMonitorCardViewModel) compare and show: the services rows'
/// service_name values, card labels, the settings that hold a web server's chosen version, and log texts.
/// </summary>
public static class ServiceConstants
{
    // services.service_name
    public const string ServiceNginxName = "nginx";
    public const string ServiceApacheName = "apache";
    public const string ServiceCaddyName = "caddy";
    public const string ServiceCaddyPhpName = "caddy-php";
    public const string ServiceCaddyPhpInternalName = "caddy-php-internal";
    public const string ServicePhpName = "php";
    public const string ServicePhpFpmName = "php-fpm";
    public const string ServiceFrankenphpName = "frankenphp";
    public const string ServiceMysqlName = "mysql";
    public const string ServiceMariaDBName = "mariadb";
    public const string ServicePostgresqlName = "postgresql";
    public const string ServiceMongodbName = "mongodb";
    public const string ServiceRedisName = "redis";

    // card labels; the Redis card's default row (services.display_name)
    public const string ServiceNginxLabel = "Nginx";
    public const string ServiceApacheLabel = "Apache";
    public const string ServiceCaddyLabel = "Caddy";
    public const string ServiceCaddyPhpInternalLabel = "Caddy PHP";
    public const string ServicePhpFpmLabel = "PHP-FPM";
    public const string ServiceRedisVersion = "Redis";
    public const string VersionMajor = "v";

    // a row's state when it runs (ServiceItemModel.State as the service manager sets it)
    public const string ServiceStarted = "Running";

    // settings holding the web server's chosen version (SettingViewModel.GetDefaultVersionNameByServiceName)
    public const string SettingNginx = "default_nginx_version";
    public const string SettingApache = "default_apache_version";
    public const string SettingCaddy = "default_caddy_version";
    public const string SettingCaddyPHP = "default_caddy-php_version";

    // language key of the start label, and log texts
    public const string LabelStart = "Start";
    public const string LogModuleService = "ServiceMonitorCardViewModel";
    public const string LogModuleUi = "ServiceMonitorCardView";
    public const string LogPrefixStartCommand = "[Dashboard] start ";
    public const string LogPrefixStopCommand = "[Dashboard] stop ";
    public const string StartCommandSucceeded = ": start command succeeded";
    public const string StopCommandSucceeded = ": stop command succeeded";
    public const string LogFailedPrefix = ": failed: ";
}

/// <summary>Language keys of a failed command's reply (the Dashboard's Stop).</summary>
public static class ResponseConstants
{
    public const string ErrorMsg = "Error message";
}

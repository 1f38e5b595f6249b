namespace VelraNo.Helpers
{
    /// <summary>Column names of the services table.</summary>
    public static class ServiceName
    {
        public const string ColumnServiceName = "service_name";
        public const string ColumnDisplayName = "display_name";
        public const string ColumnCategory = "category";
        public const string ColumnVersion = "version";
        public const string ColumnLatestVersion = "latest_version";
        public const string ColumnMajorVersion = "major_version";
        public const string ColumnIsEnabled = "is_enabled";
        public const string ColumnCanUninstall = "can_uninstall";
        public const string ColumnIsInstalled = "is_installed";
        public const string ColumnIsShowOnList = "is_show_on_list";
        public const string ColumnPID = "pid";
        public const string ColumnSortID = "sort_id";
        public const string ColumnState = "state";
    }

    /// <summary>The global_configs table: its columns, the setting names and their stock values.</summary>
    public static class GlobalConfig
    {
        public const string ColumnId = "ID";
        public const string ColumnName = "name";
        public const string ColumnValue = "value";

        public const string AppUUID = "app_uuid";
        public const string DefaultPHPVersion = "default_php_version";
        public const string CurrentLanguageKey = "current_language";
        public const string CurrentAppTheme = "current_app_theme";
        public const string CurrentGeneralDesktopRestartMode = "general_desktop_restart_mode";
        public const string CurrentGeneralDesktopRestartUse = "general_desktop_restart_use";
        public const string CurrentGeneralDesktopRestartPathForDevelopment = "general_desktop_restart_path_development";
        public const string CurrentGeneralDesktopRestartPathForProject = "general_desktop_restart_path_project";
        public const string CurrentPathPriorityMode = "path_priority_mode";
        public const string GlobalAutoSaveShutdownServicesStatus = "auto_save_shutdown_services_status";
        public const string GlobalAutoBackupServicesConfiguration = "auto_backup_services_configuration";
        public const string GlobalAutoRunServicesAfterStart = "auto_run_services_after_start";
        public const string GlobalAINotification = "ai_notification";
        public const string GlobalAllowBetaUpgrade = "allow_beta_upgrade";
        public const string GlobalEmailNotification = "email_notification";
        public const string GlobalSoftwareUpdate = "software_update";
        public const string GlobalSpotlightQuickLinks = "spotlight_quick_links";

        public const string LightValue = "light";
        public const string ModeStart = "start";
        public const string UseMostRecent = "most_recent";
        public const string StartEmpty = "";
        public const string TurnOff = "0";
        public const string GlobalAutoSaveShutdownServicesStatusOn = "1";
        public const string GlobalAutoRunServicesAfterStartOn = "1";
        public const string GlobalAINotificationOn = "1";
        public const string GlobalEmailNotificationOn = "1";
        public const string GlobalSoftwareUpdateOn = "1";
        public const string GlobalSpotlightQuickLinksOn = "1";
    }

    /// <summary>Service names and small strings the database code compares against.</summary>
    public static class PHPType
    {
        public const string None = "";
        public const string PHP = "php";
        public const string Nginx = "nginx";
        public const string Adminer = "adminer";
        public const string Webserver = "webserver";
        public const string Http = "http";
        /// <summary>Version separator, removed to compare versions as numbers.</summary>
        public const string GoDefaultKey = ".";
    }

    /// <summary>Template categories of the builtin rewrite rules (Templates.Category).</summary>
    public static class TemplateCategory
    {
        public const string NginxPhpRewriteRule = VelraNo.ConfigTemplate.RewriteRuleSeeds.NginxBuiltinCategory;
        public const string ApachePhpRewriteRule = VelraNo.ConfigTemplate.RewriteRuleSeeds.ApacheBuiltinCategory;
    }

    /// <summary>Schema change of the certificates table for databases created before the password column.</summary>
    public static class CertificatesTable
    {
        public const string AlterTableSql = "ALTER TABLE certificates ADD COLUMN password TEXT;";
    }
}

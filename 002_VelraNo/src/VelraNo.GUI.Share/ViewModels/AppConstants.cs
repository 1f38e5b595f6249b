namespace VelraNo.ViewModels
{
    // Folders under AppSettings.basePath that the Backup page zips and restores.
    public static class AppConstants
    {
        // etc: the generated config files of the services (ConfHelper)
        public const string ConfigRootFolderName = "etc";
        // app/config: the app's own config folder; app/config_backup_tmp: its copy while it is zipped
        public const string AppFolderName = "app";
        public const string ConfigFolderName = "config";
        public const string configPathName = "config_backup_tmp";
        // expressa/sites/static/<tool>: the "Expressa" static-site tool folders
        public const string ExpressaFolderName = "expressa";
        public const string ExpressaSitePathName = "sites";
        public const string ExpressaStaticSitePathName = "static";
        public const string zip = ".zip";
    }
}

namespace VelraNo;

// Setting names of the app database's settings table (DatabaseHelper.GetSettingByKeyName).
public static class Settings
{
    // The chosen web server ("nginx", "apache", "caddy"), as ServiceManager.ManageWebServer reads it.
    public const string VAR_WEB_SERVER = Constants.kSettingWebServer;
}

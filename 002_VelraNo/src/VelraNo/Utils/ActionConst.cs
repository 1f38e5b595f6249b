namespace VelraNo.Utils
{
    /// <summary>Actions that the site rows (WebsiteNavButton) ask of ServiceManager.ManageWebServer.</summary>
    public static class ActionConst
    {
        // the service manager knows start/stop/restart: a web server reloads its sites by a restart
        public const string RELOAD = VelraNo.Constants.Restart;
    }
}

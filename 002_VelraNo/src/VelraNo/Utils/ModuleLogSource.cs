namespace VelraNo.Utils
{
    // Log tags (DebugLog.Log's second argument) of the modules.
    public static partial class ModuleLogSource
    {
        public static partial class WebServer
        {
            public const string Caddy = "WebServer.Caddy";
        }
    }
}

namespace VelraNo.ServiceProcessManager.LifecycleHandlers
{
    public static class VelraNoConfiguration
    {
        // Folder name used for a service whose config names no version (same fallback as the MySQL handler).
        public const string DefaultVersion = "default";
    }
}

namespace VelraNo.PackageManager
{
    // Package defaults of the default-site data fixes (UpdatePackHelper)
    public static class PackageManagerBase
    {
        // Major version of the Redis row of the service list
        public const string RedisPathVersion = "7";
    }
}

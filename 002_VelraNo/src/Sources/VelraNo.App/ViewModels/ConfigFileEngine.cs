namespace VelraNo.Configuration.Template;

// Setting keys under which the config pages store their models (MemcachedConfigViewModel).
public static class ConfigFileEngine
{
    public static class EngineKeys
    {
        // the key ConfHelper and ServiceConfigData read (Constants.MEMCACHED_SETTING_INDEXER)
        public const string Memcached = "memcached_config_json";
    }
}

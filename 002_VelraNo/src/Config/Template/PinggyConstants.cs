namespace VelraNo.Configuration.Template
{
    /// <summary>
    /// Files, folder, embedded templates and template keys of the Pinggy tunnel (PinggyTemplateEngine).
    /// </summary>
    public static class PinggyConstants
    {
        /// <summary>Folder of the Pinggy client (output.log is read from there too).</summary>
        public const string BIN_PINGGY = "pinggy";

        public const string CONFIG_PINGGY_DOT_ENV = ".env";
        public const string CONFIG_PINGGY_DOT_CONF = "pinggy.conf";

        /// <summary>Embedded resource names (LogicalName in the csproj).</summary>
        public const string I_READ_THE_ENV_TEMPLATE_FILE = "pinggy.env.scriban";
        public const string I_READ_THE_CONF_TEMPLATE_FILE = "pinggy.conf.scriban";

        /// <summary>Name of the template's global object and its members.</summary>
        public const string PARENT_OBJ_KEY_ITEM = "item";
        public const string ENV_MAP_KEY_AUTH_TOKEN = "auth_token";
        public const string ENV_MAP_KEY_LOCAL_PROTOCOL = "local_protocol";
        public const string ENV_MAP_KEY_LOCAL_DOMAIN = "local_domain";
        public const string ENV_MAP_KEY_LOCAL_PORT = "local_port";
    }
}

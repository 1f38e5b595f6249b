namespace VelraNo.Helpers
{
    /// <summary>Column names of the sites table (see DatabaseHelper.CreateWebsitesTable).</summary>
    public static class CorsCommStr
    {
        public const string ColumnId = "ID";
        public const string ColumnName = "name";
        public const string ColumnDomain = "domain";
        public const string ColumnProtocol = "web_protocol";
        public const string ColumnWebsiteType = "website_type";
        public const string ColumnWebServerType = "web_server_type";
        public const string ColumnPhpVersion = "php_version";
        public const string ColumnPhpRewriteRule = "php_rewrite_rule";
        public const string ColumnIsCustomPort = "is_custom_port";
        public const string ColumnHttpPort = "http_port";
        public const string ColumnHttpsPort = "https_port";
        public const string ColumnSslMode = "ssl_mode";
        public const string ColumnSslId = "ssl_id";
        public const string ColumnSslKeyPath = "ssl_key_path";
        public const string ColumnSslCertPath = "ssl_cert_path";
        public const string ColumnPublicRootPath = "public_root_path";
        public const string ColumnStarred = "starred";
        public const string ColumnIsFullyCustomMode = "is_fully_custom_mode";
        public const string ColumnFullyCustomCode = "fully_custom_code";
        public const string ColumnRedirectCode = "redirect_code";
        public const string ColumnRedirectURL = "redirect_url";
        public const string ColumnProxyHost = "proxy_host";
        public const string ColumnProxyPort = "proxy_port";
        public const string ColumnCorsEnableSettings = "is_cors_enabled";
        public const string ColumnCorsFactor = "cors_factor";
        public const string ColumnWebsiteGroupId = "website_group_id";
        public const string ColumnIsEnabled = "is_enabled";
        public const string ColumnIsDeletable = "is_deletable";
        public const string ColumnIsEditable = "is_editable";
        public const string ColumnCreatedAt = "created_at";
        public const string ColumnUpdatedAt = "updated_at";
    }
}

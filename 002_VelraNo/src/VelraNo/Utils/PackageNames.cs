namespace VelraNo.Utils;

/// <summary>Package names of the catalogue (lower case), as the setup wizard installs them.</summary>
public static class PackageNames
{
    public const string PHP = "php";
    public const string PYTHON = "python";
    public const string NODEJS = "nodejs";
    public const string NODE = "node";
    public const string GO = "go";
    public const string JAVA = "java";
    public const string OPENJDK = "openjdk";
    public const string RUBY = "ruby";
    public const string MYSQL = "mysql";
    public const string MARIADB = "mariadb";
    public const string POSTGRESQL = "postgresql";
    public const string MONGODB = "mongodb";
    public const string REDIS = "redis";
    public const string APACHE = "apache";
    public const string NGINX = "nginx";
    public const string CADDY = "caddy";
}

/// <summary>Settings (global_configs.name) of the default version of a language or database and of the web server.</summary>
public static class SettingsKeys
{
    public const string PHP = "PHP";
    public const string PYTHON = "Python";
    public const string NODE = "Node";
    public const string GO = "Go";
    public const string JAVA = "Java";
    public const string RUBY = "Ruby";
    public const string MYSQL = "MySQL";
    public const string MARIADB = "MariaDB";
    public const string POSTGRESQL = "PostgreSQL";
    public const string MONGODB = "MongoDB";
    public const string REDIS = "Redis";
    public const string WEB_SERVER = VelraNo.Constants.kSettingWebServer;
}

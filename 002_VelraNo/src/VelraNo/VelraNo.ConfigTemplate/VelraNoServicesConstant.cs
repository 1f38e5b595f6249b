namespace VelraNo.ConfigTemplate
{
    // FastCGI addresses of the PHP versions (php-fpm of PHP x.y listens on 127.0.0.1:90xy), as the web server
    // templates pass them to php_fastcgi / fastcgi_pass (same scheme as WebsiteNavItemModel.GetPHPVersionAsPort).
    public static class VelraNoServicesConstant
    {
        public const string Php56MainSocketPath = "127.0.0.1:9056";
        public const string Php70MainSocketPath = "127.0.0.1:9070";
        public const string Php71MainSocketPath = "127.0.0.1:9071";
        public const string Php72MainSocketPath = "127.0.0.1:9072";
        public const string Php73MainSocketPath = "127.0.0.1:9073";
        public const string Php74MainSocketPath = "127.0.0.1:9074";
        public const string Php80MainSocketPath = "127.0.0.1:9080";
        public const string Php81MainSocketPath = "127.0.0.1:9081";
        public const string Php82MainSocketPath = "127.0.0.1:9082";
        public const string Php83MainSocketPath = "127.0.0.1:9083";
        public const string Php84MainSocketPath = "127.0.0.1:9084";
    }
}

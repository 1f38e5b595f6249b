namespace daa
{
    // String-table accessors for the PHP configuration closure
    // (VelraNo.Helper/Configuration/Metadata/PhpVersions.cs and PhpExtensions.cs).
    internal partial class eqy
    {
        // PHP major versions (ServiceData sort ids: 2050329 → 5.3 … 2080600 → 8.6)
        public static string aYW() => "5.3";
        public static string ayC() => "5.4";
        public static string ayd() => "5.5";
        public static string ayF() => "5.6";
        public static string ayg() => "7.0";
        public static string ayI() => "7.1";
        public static string ayj() => "7.2";
        public static string ayL() => "7.3";
        public static string aym() => "7.4";
        public static string ayO() => "8.0";
        public static string ayp() => "8.1";
        public static string ayR() => "8.2";
        public static string ays() => "8.3";
        public static string ayU() => "8.4";
        public static string ayv() => "8.5";
        public static string ayX() => "8.6";

        // Extension file prefix before PHP 7.2 (php_redis.dll); 7.2+ uses Px() = ""
        public static string bJo() => "php_";

        // Core extensions compiled into PHP (PhpVersions.GetCoreExtensions)
        public static string bJP() => "json";
        public static string bJp() => "pcre";

        // User-controllable extensions; the names match PhpIniTemplateEngine.IsExtensionOptionEnabled.
        // Also service names: qw redis, qX memcached, ty mongodb, tZ mysql (Bridge*Service, SubNavMenuData).
        public static string biT() => "ImageMagick";
        public static string qw() => "redis";
        public static string bit() => "apcu";
        public static string biU() => "memcache";
        public static string qX() => "memcached";
        public static string ty() => "mongodb";
        public static string biu() => "opcache";
        public static string BdB() => "xdebug";
        public static string biV() => "phalcon";
        public static string biv() => "yaml";
        public static string Sx() => "igbinary";
        public static string biX() => "oauth";
        public static string bix() => "grpc";
        public static string Sw() => "msgpack";
        public static string arq() => "protobuf";

        // Other extensions of the php.ini extension list
        public static string biW() => "sqlsrv";
        public static string biw() => "pdo_sqlsrv";
        public static string biY() => "bz2";
        public static string biy() => "curl";
        public static string biZ() => "timezonedb";
        public static string biz() => "exif";
        public static string bJA() => "fileinfo";
        public static string bJa() => "ftp";
        public static string bJB() => "gettext";
        public static string bJb() => "gmp";
        public static string bJC() => "imap";
        public static string bJc() => "intl";
        public static string bJD() => "ldap";
        public static string bJd() => "enchant";
        public static string BDK() => "mbstring";
        public static string bJE() => "mysqli";
        public static string bJe() => "odbc";
        public static string bJF() => "openssl";
        public static string bJf() => "pdo_firebird";
        public static string bJG() => "pdo_mysql";
        public static string bJg() => "pdo_odbc";
        public static string bJH() => "pdo_pgsql";
        public static string bJh() => "pdo_sqlite";
        public static string bJI() => "pgsql";
        public static string bJi() => "shmop";
        public static string bJJ() => "soap";
        public static string bJj() => "snmp";
        public static string bJK() => "sockets";
        public static string bJk() => "sqlite3";
        public static string bJL() => "gd2";
        public static string bJl() => "gd";
        public static string bJM() => "xmlrpc";
        public static string bJm() => "sodium";
        public static string bJN() => "ffi";
        public static string bJn() => "zip";
        public static string tZ() => "mysql";
        public static string bJO() => "sqlite";
    }
}

namespace VelraNo;

public static partial class Constants
{
    // Apache settings page: the service name (also the vhosts folder key, etc/apache/vhosts) and the binary that tests
    // (-M) and restarts (-k restart) the config: the one ServiceManager starts (package httpd, else Debian's apache2).
    public const string ApcheServiceName = APACHE;
    public const string ApacheServiceName = "Apache";
    public static string ApacheEXEPath => VelraNo.Utils.Constants.VelraNoPath.Binary(APACHE);
    public static string ApacheCTLPath => ApacheEXEPath;
}

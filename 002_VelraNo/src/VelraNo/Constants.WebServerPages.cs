namespace VelraNo;

public static partial class Constants
{
    // Apache settings page: the service name and the binary that tests (-M) and restarts (-k restart) the config.
    public const string ApcheServiceName = APACHE;  // also the vhosts folder key (etc/apache/vhosts)
    public const string ApacheServiceName = "Apache";
    public static string ApacheEXEPath => OperatingSystem.IsWindows() ? "package/apache/bin/httpd.exe" : "/usr/sbin/apache2";
    public static string ApacheCTLPath => ApacheEXEPath;
}

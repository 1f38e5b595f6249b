namespace VelraNo;

public static partial class Constants
{
    // Web servers (services.service_name, compared case-insensitively) whose ports the diagnostics also probe on 443.
    public const string DisplayName_NGINX = "Nginx";
    public const string DisplayName_Apache2 = "Apache";
    public const string DisplayName_CADDY = "Caddy";

    // Private root CA copy for the web servers: basePath/etc/apache/ssl/VelraNo-Private-CA-ECC-Root.crt
    public const string DirName_HttpdConf = "etc/apache";
    public const string DirName_Ssl = "ssl";
    public const string DIsplayName_HttpdPrivateRootCaCert = "VelraNo Private CA ECC Root";

    // Demo page of a site (in its document root) and the domain of the demo website that the setup wizard makes.
    public const string DEMO_PAGE = "index.html";
    public const string CategoryBrowserDomain = VelraNo.Utils.Constant.TLD_DOMAIN;
}

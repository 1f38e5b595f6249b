using Avalonia;
using Avalonia.Headless.XUnit;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>Apache and Caddy configs written by ConfHelper into etc/apache and etc/caddy, checked by the real servers.</summary>
[Collection("App")]
public class ConfigApacheCaddyTests
{
    // A self-signed certificate for the HTTPS sites (cert, key)
    private static (string, string) Certificate(string domain)
    {
        var dir = Directory.CreateTempSubdirectory("velrano-cert").FullName;
        var (cert, key) = (Path.Combine(dir, domain + ".pem"), Path.Combine(dir, domain + ".key"));
        var (code, output) = Run("openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2",
            "-subj", "/CN=" + domain, "-keyout", key, "-out", cert);
        Assert.True(code == 0, output);
        return (cert, key);
    }

    private static WebsiteNavItemModel Site(string domains, WebsiteType type, bool https, string root)
    {
        var site = new WebsiteNavItemModel
        {
            Name = domains, Domains = domains, IsEnabled = true, WebsiteType = type, PublicRootPath = root,
            WebProtocol = https ? HostProtocolType.HttpHttps : HostProtocolType.Http, PhpVersion = "PHP 8.2",
            ProxyHost = "127.0.0.1", ProxyPort = "3000", RedirectURL = "https://example.test", RedirectCode = "301",
        };
        if (https) (site.SslCertPath, site.SslKeyPath) = Certificate(domains.Split(',')[0]);
        return site;
    }

    [AvaloniaFact]
    public async Task Apache_httpd_conf_and_vhosts_pass_apache2_t()
    {
        if (!File.Exists("/usr/sbin/apache2")) return;
        StartDatabase();
        var root = Directory.CreateTempSubdirectory("velrano-www").FullName;

        await ConfHelper.GenerateConfForService("apache", "2.4");
        var sites = new[]
        {
            Site("php-ssl.test,www.php-ssl.test", WebsiteType.Php, true, root),
            Site("static.test", WebsiteType.Static, false, root),
            Site("proxy.test", WebsiteType.Rproxy, true, root),
            Site("redirect.test", WebsiteType.Redirect, false, root),
        };
        foreach (var site in sites) await ConfHelper.VhostConfGenerate(site, "apache");

        var etc = Path.Combine(AppSettings.basePath, "etc", "apache");
        var httpd = File.ReadAllText(Path.Combine(etc, "httpd.conf"));
        Assert.Contains("LoadModule rewrite_module /usr/lib/apache2/modules/mod_rewrite.so", httpd);
        Assert.True(File.Exists(Path.Combine(etc, "mime.types")) && File.Exists(Path.Combine(etc, "magic")));
        var ssl = File.ReadAllText(Path.Combine(etc, "vhosts", "php-ssl.test.conf"));
        Assert.Contains("SSLEngine on", ssl);
        Assert.Contains("ServerAlias www.php-ssl.test", ssl);
        Assert.Contains("proxy:fcgi://127.0.0.1:9082", ssl);
        Assert.DoesNotContain("SSL", File.ReadAllText(Path.Combine(etc, "vhosts", "static.test.conf")));

        var (code, output) = Run("/usr/sbin/apache2", "-t", "-f", Path.Combine(etc, "httpd.conf"));
        Assert.True(code == 0, output);
        Assert.Contains("Syntax OK", output);

        sites[1].WebServerType = WebServerType.APACHE;
        await ConfHelper.VhostConfClear(sites[1]);
        Assert.False(File.Exists(Path.Combine(etc, "vhosts", "static.test.conf")));
    }

    [AvaloniaFact]
    public async Task Caddyfile_with_vhosts_passes_caddy_validate()
    {
        if (!File.Exists("/usr/bin/caddy")) return;
        StartDatabase();
        var root = Directory.CreateTempSubdirectory("velrano-www").FullName;

        await ConfHelper.GenerateConfForService("caddy", "2");
        foreach (var site in new[]
                 {
                     Site("php.test", WebsiteType.Php, false, root),
                     Site("static-ssl.test", WebsiteType.Static, true, root),
                     Site("proxy.test", WebsiteType.Rproxy, false, root),
                     Site("redirect.test", WebsiteType.Redirect, false, root),
                 })
            await ConfHelper.VhostConfGenerate(site, "caddy");

        var etc = Path.Combine(AppSettings.basePath, "etc", "caddy");
        Assert.Contains("tls ", File.ReadAllText(Path.Combine(etc, "vhosts", "static-ssl.test.conf")));
        Assert.StartsWith("http://php.test", File.ReadAllLines(Path.Combine(etc, "vhosts", "php.test.conf"))[1]);

        var (code, output) = Run("/usr/bin/caddy", "validate", "--config", Path.Combine(etc, "Caddyfile"), "--adapter", "caddyfile");
        Assert.True(code == 0, output);
    }
}

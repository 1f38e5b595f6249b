using Avalonia.Headless.XUnit;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>nginx and PHP config files written by ConfHelper (in the started app: it reads the database), checked by the real servers.</summary>
[Collection("App")]
public class ConfigNginxPhpTests
{
    [AvaloniaFact]
    public async Task Nginx_main_conf_and_http_https_php_static_vhosts_pass_nginx_t()
    {
        var temp = Directory.CreateTempSubdirectory("velrano-nginx-").FullName;
        try
        {
            var cert = Path.Combine(temp, "secure.test.crt");
            var key = Path.Combine(temp, "secure.test.key");
            var openssl = Run("openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "1", "-subj", "/CN=secure.test", "-keyout", key, "-out", cert);
            Assert.True(openssl.Code == 0, openssl.Output);

            await ConfHelper.GenerateConfForService("nginx", null);
            var sites = new[]
            {
                new WebsiteNavItemModel { Domains = "php.test,www.php.test", WebProtocol = HostProtocolType.Http, PhpVersion = "8.2", PublicRootPath = temp },
                new WebsiteNavItemModel { Domains = "secure.test", WebProtocol = HostProtocolType.Https, PhpVersion = "8.2", PublicRootPath = temp, SslCertPath = cert, SslKeyPath = key },
                new WebsiteNavItemModel { Domains = "both.test", WebProtocol = HostProtocolType.HttpHttps, WebsiteType = WebsiteType.Static, IsCorsEnabled = true, PublicRootPath = temp, SslCertPath = cert, SslKeyPath = key },
            };
            foreach (var site in sites)
            {
                await ConfHelper.NginxVhostConfGenerate(site);
            }

            // the nginx service starts on the file ConfHelper wrote
            var nginx = new ServiceConfigData().ServiceConfigs.Single(c => c.Name == "nginx");
            var etc = Path.Combine(AppSettings.basePath, "etc", "nginx");
            Assert.Equal(Path.Combine(etc, "nginx.conf"), nginx.ConfigFilePath);
            var check = Run(nginx.ExecutablePath, "-t", "-p", etc, "-c", nginx.ConfigFilePath!);
            Assert.True(check.Code == 0, check.Output);

            var vhost = (string domain) => File.ReadAllText(Path.Combine(etc, "vhosts", domain + ".conf"));
            Assert.Contains("set $php_fpm_pass 127.0.0.1:9082;", vhost("php.test"));
            Assert.DoesNotContain("ssl_certificate", vhost("php.test"));
            Assert.Contains($"ssl_certificate_key \"{key}\"", vhost("secure.test"));
            Assert.DoesNotContain("listen 80;", vhost("secure.test"));
            Assert.Contains("listen 80;", vhost("both.test"));
            Assert.Contains("listen 443 ssl;", vhost("both.test"));

            await ConfHelper.NginxVhostConfClear(sites[0]);
            Assert.False(File.Exists(Path.Combine(etc, "vhosts", "php.test.conf")));
        }
        finally
        {
            Directory.Delete(temp, true);
        }
    }

    [AvaloniaFact]
    public async Task Php_ini_is_written_to_etc_php_version_and_read_by_php_and_php_fpm()
    {
        await ConfHelper.GenerateConfForService("php", "8.2");

        var ini = Path.Combine(AppSettings.basePath, "etc", "php", "8.2", "php.ini");
        Assert.True(File.Exists(ini));
        var link = new FileInfo(Path.Combine(AppSettings.basePath, "ect", "php", "8.2", "php.ini"));
        Assert.Equal(ini, link.LinkTarget);

        var php = Run("php", "-c", ini, "-r", "echo php_ini_loaded_file(), '|', ini_get('memory_limit'), '|', ini_get('post_max_size');");
        Assert.True(php.Code == 0, php.Output);
        var settings = (await ServiceLocator.GetService<Configuration.Services.IPhpConfigurationService>()!.LoadConfigurationAsync("8.2")).PhpSettings;
        Assert.Contains($"{ini}|{settings.MemoryLimit}|{settings.PostMaxSize}", php.Output);
        Assert.DoesNotContain("syntax error", php.Output, StringComparison.OrdinalIgnoreCase);

        // php-fpm reads the same php.ini (with Debian's own pool config: the program writes none)
        var fpm = Run("/usr/sbin/php-fpm8.2", "-t", "-c", ini);
        Assert.True(fpm.Code == 0, fpm.Output);
        Assert.DoesNotContain("syntax error", fpm.Output, StringComparison.OrdinalIgnoreCase);
    }
}

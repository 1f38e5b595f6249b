using System.Diagnostics;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Headless.XUnit;
using VelraNo.ConfigHelper;
using VelraNo.Configuration.Template;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using Xunit;

namespace VelraNo.Tests;

/// <summary>Config files of Ollama, MinIO, Mailpit, Meilisearch, Node.js and the four tunnels, written through ConfHelper.</summary>
[Collection("App")]
public class ConfigServicesTunnelsTests
{
    private static string Etc(params string[] parts) => Path.Combine([AppSettings.basePath, "etc", .. parts]);

    /// <summary>Runs python3 on the file (tomllib/yaml parse) and returns its output, or null where python3 or the module is missing.</summary>
    private static string? Python(string code, string file)
    {
        try
        {
            var psi = new ProcessStartInfo("python3") { RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add("-c");
            psi.ArgumentList.Add(code);
            psi.ArgumentList.Add(file);
            using var p = Process.Start(psi)!;
            var output = p.StandardOutput.ReadToEnd();
            var error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (error.Contains("ModuleNotFoundError")) return null;
            Assert.True(p.ExitCode == 0, error);
            return output.Trim();
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return null;
        }
    }

    private static void AssertEnvFile(string text)
    {
        foreach (var line in text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0 && !l.StartsWith('#')))
            Assert.Matches(new Regex("^[A-Z][A-Z0-9_]*=\\S"), line);
    }

    private static ServiceConfig? Definition(string name) =>
        new ServiceConfigData().ServiceConfigs.FirstOrDefault(c => c.Name == name);

    [Theory]
    [InlineData("ollama", "ollama.conf", "OLLAMA_HOST=127.0.0.1:11434", "Ollama")]
    [InlineData("minio", "minio.conf", "MINIO_ROOT_USER=admin", "MinIO")]
    [InlineData("mailpit", "mailpit.conf", "MP_MAX_AGE=30d", null)]
    public async Task Env_style_services_write_KEY_value_files_where_their_definitions_look(string service, string file, string expected, string? definition)
    {
        await ConfHelper.GenerateConfForService(service, null);

        var path = Etc(service, file);
        var text = await File.ReadAllTextAsync(path);
        AssertEnvFile(text);
        Assert.Contains(expected, text.Split('\n'));
        if (definition != null) Assert.Equal(path, Definition(definition)!.ConfigFilePath);
        if (service == "ollama")
            Assert.Contains("OLLAMA_HOST=0.0.0.0:11434", File.ReadAllLines(Etc("ollama", "ollama-server.conf")));
    }

    [AvaloniaFact]
    public async Task Ollama_start_writes_its_missing_config()
    {
        var conf = Etc("ollama", "ollama.conf");
        if (File.Exists(conf)) File.Delete(conf);
        var start = await ServiceManager.ManageServiceAsync("Ollama", "start", autoRefresh: false);
        await ServiceManager.ManageServiceAsync("Ollama", "stop", autoRefresh: false);
        Assert.True(File.Exists(conf), start.ErrorMessage);
    }

    [Fact]
    public async Task Meilisearch_writes_the_toml_its_definition_starts_it_with()
    {
        await ConfHelper.GenerateConfForService("meilisearch", null);

        var path = Etc("meilisearch", "meilisearch.conf");
        var meili = Definition("Meilisearch")!;
        Assert.Equal(path, meili.ConfigFilePath);
        Assert.Contains($"--config-file-path \"{path}\"", meili.Arguments);
        var parsed = Python("import sys, tomllib; c = tomllib.load(open(sys.argv[1], 'rb')); print(c['http_addr'] + '|' + c['db_path'])", path);
        if (parsed != null)
            Assert.Equal($"127.0.0.1:7700|{Path.Combine(AppSettings.basePath, "meilisearch/data")}", parsed);
        else
            Assert.Contains("http_addr = \"127.0.0.1:7700\"", File.ReadAllLines(path));
    }

    [Theory]
    [InlineData("spamassassin", false, "MP_ENABLE_SPAMASSASSIN=127.0.0.1:783")]
    [InlineData("postmark", false, "MP_ENABLE_SPAMASSASSIN=postmark")]
    [InlineData("postmark", true, "MP_SMTP_RELAY_ALL=true")]
    public async Task Mailpit_spam_check_and_relay_branches(string method, bool relay, string expected)
    {
        var model = new MailpitConfigModel
        {
            EnableSpamAssassin = true, Method = method, SpamAssassinIp = "127.0.0.1", SpamAssassinPort = "783",
            EnableSmtpRelay = relay, RelayHost = "smtp.example.test", AllRelay = true, SmtpPort = "1025",
        };
        await ConfHelper.MailPitConfGenerate("mailpit", "", model);

        var lines = File.ReadAllLines(Etc("mailpit", "mailpit.conf"));
        AssertEnvFile(string.Join('\n', lines));
        Assert.Contains(expected, lines);
        Assert.Contains("MP_SMTP_BIND_ADDR=127.0.0.1:1025", lines);
        Assert.Equal(relay, lines.Contains("MP_SMTP_RELAY_HOST=smtp.example.test"));
    }

    [Theory]
    [InlineData("22100", "--address :22101 --console-address :22102")]
    [InlineData("127.0.0.1", "--address 127.0.0.1:22101 --console-address 127.0.0.1:22102")]
    public async Task Minio_listen_is_a_host_only_when_it_is_not_a_port(string listen, string expected)
    {
        await ConfHelper.MinIOConfGenerate("minio", "", new MinioConfigModel { Listen = listen });
        Assert.Contains(expected, await File.ReadAllTextAsync(Etc("minio", "minio.conf")));
    }

    [Theory]
    [InlineData("default", "https://registry.npmjs.org/")]
    [InlineData("taobao", "https://registry.npmmirror.com/")]
    [InlineData("https://npm.example.test/", "https://npm.example.test/")]
    public async Task Nodejs_npmrc_and_yarnrc_name_the_registry_that_npm_reads(string registry, string url)
    {
        var cache = Path.Combine(Path.GetTempPath(), "velrano-npm-cache");
        var model = new NodejsConfigModel { NpmRegistryUrl = registry, YarnRegistryUrl = registry, NpmCachesPath = cache };
        var npmrc = await NodejsTemplateEngine.RenderNpmrcAsync("nodejs", "22", model);
        var yarnrc = await NodejsTemplateEngine.RenderYarnrcAsync("nodejs", "22", model);
        await ConfFileWriter.SaveConfFile(npmrc);
        await ConfFileWriter.SaveConfFile(yarnrc);

        Assert.Contains($"registry \"{url}\"", File.ReadAllLines(yarnrc.GetFullFilePath()));
        Assert.Contains($"global-folder \"{Path.Combine(AppSettings.basePath, "data", "yarn", "22")}\"", File.ReadAllLines(yarnrc.GetFullFilePath()));
        var lines = File.ReadAllLines(npmrc.GetFullFilePath());
        Assert.Contains($"registry={url}", lines);
        Assert.Contains($"cache={cache}", lines);
        Assert.Contains($"prefix={Path.Combine(AppSettings.basePath, "data", "npm", "22")}", lines);

        try
        {
            var psi = new ProcessStartInfo("npm", ["config", "get", "registry", "--userconfig", npmrc.GetFullFilePath()]) { RedirectStandardOutput = true };
            using var npm = Process.Start(psi)!;
            var read = npm.StandardOutput.ReadToEnd().Trim();
            npm.WaitForExit();
            Assert.Equal(url, read);
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // npm is not installed here
        }
    }

    [AvaloniaFact]
    public async Task Tunnels_render_valid_files_from_a_real_site_and_certificate()
    {
        Assert.True(((App)Application.Current!).StartAppDatabase());
        // a blank local domain (and FRP certificate) typed over a blank one stays blank, with no endless change loop
        new FrpConfigModel().FrpDomainInfoList[0].LocalDomain = " ";
        new FrpConfigModel().FrpDomainInfoList[0].CertFile = " ";
        new NgrokConfigModel().NgrokDomainInfoList[0].LocalDomain = " ";
        new CloudflaredConfigModel().CloudflaredTunnelDomainList[0].LocalDomain = " ";
        new PinggyConfigModel().PinggyDomainInfoList[0].LocalDomain = " ";
        var site = new WebsiteNavItemModel { Name = "tunnel.test", Domains = "tunnel.test", HttpPort = "8080", IsEnabled = true };
        var siteId = DatabaseHelper.InsertWebsite(site)!.Value;
        var certFile = Path.Combine(AppSettings.basePath, "ssl", "tunnel.test", "tunnel.test.crt");
        var certId = DatabaseHelper.AddCertificates(new SslModel { CommonName = "tunnel.test", CertFile = certFile, CertKeyFile = certFile + ".key" });
        try
        {
            // ngrok
            var ngrok = new NgrokConfigModel { AuthToken = "tok" };
            ngrok.NgrokDomainInfoList[0].LocalDomain = "tunnel.test";
            ngrok.NgrokDomainInfoList[0].ExternalDomain = "https://x.ngrok.app";
            await ConfHelper.NgrokConfGenerate("ngrok", "", ngrok);
            var yaml = "import sys, yaml; c = yaml.safe_load(open(sys.argv[1])); ";
            var ngrokParsed = Python(yaml + "t = c['tunnels']['tunnel.test']; print(c['authtoken'], t['addr'], t['domain'])", Etc("ngrok", "ngrok.yml"));
            if (ngrokParsed != null) Assert.Equal("tok http://tunnel.test:80 x.ngrok.app", ngrokParsed);

            // cloudflared: the local port and protocol come from the site
            var cloudflare = new CloudflaredConfigModel { TunnelId = "0000-tunnel", PrimaryDomain = "example.com" };
            cloudflare.CloudflaredTunnelDomainList[0].SubDomain = "app";
            cloudflare.CloudflaredTunnelDomainList[0].LocalDomain = "tunnel.test";
            await ConfHelper.CloudflareConfGenerate("cloudflared", "", cloudflare);
            var cfParsed = Python(yaml + "i = c['ingress']; print(c['tunnel'], i[0]['hostname'], i[0]['service'], i[-1]['service'])", Etc("cloudflared", "config.yaml"));
            if (cfParsed != null) Assert.Equal("0000-tunnel app.example.com http://127.0.0.1:8080 http_status:404", cfParsed);
            Assert.Contains("    service: \"http://127.0.0.1:8080\"", File.ReadAllLines(Etc("cloudflared", "config.yaml")));

            // frp (TOML)
            var frp = new FrpConfigModel { ServerAddress = "frp.example.com", ServerPort = "7000", AuthToken = "secret" };
            frp.FrpDomainInfoList[0].LocalDomain = "tunnel.test";
            frp.FrpDomainInfoList[0].ExternalDomain = "a.example.com, b.example.com";
            frp.FrpDomainInfoList[0].CertFile = "tunnel.test";
            await ConfHelper.FrpConfGenerate("frp", "", frp);
            var frpParsed = Python("import sys, tomllib; c = tomllib.load(open(sys.argv[1], 'rb')); p = c['proxies'][0]; "
                + "print(c['serverPort'], c['auth']['token'], p['customDomains'], p['plugin']['type'], p['plugin']['localAddr'], p['plugin']['crtPath'])", Etc("frp", "frpc.ini"));
            if (frpParsed != null) Assert.Equal($"7000 secret ['a.example.com', 'b.example.com'] https2http tunnel.test:8080 {certFile}", frpParsed);
            Assert.Contains("type = \"https2http\"", File.ReadAllLines(Etc("frp", "frpc.ini")));

            // pinggy
            var pinggy = new PinggyConfigModel { AuthToken = "ptok" };
            pinggy.PinggyDomainInfoList[0].LocalDomain = "tunnel.test";
            await ConfHelper.PinggyConfGenerate("pinggy", "", pinggy);
            var env = File.ReadAllLines(Path.Combine(AppSettings.basePath, "pinggy", ".env"));
            Assert.Equal(["PINGGY_TOKEN=ptok", "LOCAL_PROTOCOL=http", "LOCAL_DOMAIN=tunnel.test", "LOCAL_PORT=8080"], env.Where(l => !l.StartsWith('#')));
            Assert.Contains("    HostName a.pinggy.io", File.ReadAllLines(Path.Combine(AppSettings.basePath, "pinggy", "pinggy.conf")));
        }
        finally
        {
            // leave no site or certificate behind for the web server tests that read them all
            DatabaseHelper.DeleteWebsite(siteId);
            using var connection = DatabaseHelper.CreateConnection();
            using var cmd = connection.CreateCommand();
            cmd.CommandText = "DELETE FROM certificates WHERE ID = @id";
            cmd.Parameters.AddWithValue("@id", certId);
            cmd.ExecuteNonQuery();
        }

        // the DnsMasq and AI gateway keys run on Linux without throwing
        await ConfHelper.GenerateConfForService("dnsmasq", null);
        await ConfHelper.GenerateConfForService("ai-gateway", null);
        Assert.Contains("proxy_port = 11580", File.ReadAllLines(AiGatewayConfHelper.ConfigFilePath));
    }
}

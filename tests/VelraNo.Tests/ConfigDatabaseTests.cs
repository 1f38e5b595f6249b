using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia.Headless.XUnit;
using VelraNo.ConfigHelper;
using VelraNo.Configuration.Template;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>Config generation of the databases and caches: ConfHelper writes each file, the real server accepts it.</summary>
[Collection("App")]
public class ConfigDatabaseTests
{
    private static string Etc(params string[] parts) => Path.Combine([AppSettings.basePath, "etc", .. parts]);

    private static string? ConfigPathOf(string serviceName) =>
        new ServiceConfigData().ServiceConfigs.First(c => c.Name == serviceName).ConfigFilePath;

    // Runs a server that refuses root (postgres) as nobody when the tests run as root.
    private static (int Code, string Output) RunUnprivileged(string file, params string[] args) =>
        Environment.UserName == "root" ? Run("runuser", ["-u", "nobody", "--", file, .. args]) : Run(file, args);

    private static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "velrano-db-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(dir);
        File.SetUnixFileMode(dir, (UnixFileMode)0x1FF);
        return dir;
    }

    [AvaloniaFact]
    public async Task MariaDb_my_ini_is_written_where_the_service_starts_it_and_mariadbd_accepts_it()
    {
        await ConfHelper.GenerateConfForService("mariadb", "10.11");
        var myIni = Etc("mariadb", "10.11", "my.ini");
        Assert.True(File.Exists(myIni));
        Assert.Equal(myIni, ConfigPathOf("MariaDB 10.11"));
        Assert.Contains("default-time-zone = '", File.ReadAllText(myIni));

        // every key the settings page can fill, so that a misspelt option name shows up
        var model = new MySQLConfigModel("mariadb", "10.11")
        {
            Port = "3307", BindAddress = "127.0.0.1", RootUser = "root", ServerID = "1", SkipExternalLocking = "1",
            ExplicitDefaultsForTimestamp = "1", KeyBufferSize = "16M", MaxAllowedPacket = "64M", TableOpenCache = "256",
            SortBufferSize = "512K", NetBufferLength = "8K", ReadBufferSize = "256K", ReadRndBufferSize = "512K",
            MyisamSortBufferSize = "8M", ThreadCacheSize = "8", QueryCacheSize = "0", TmpTableSize = "32M",
            BulkInsertBufferSize = "8M", MaxConnections = "100", MaxConnectErrors = "100", OpenFilesLimit = "1024",
            InnodbBufferPoolSize = "128M", InnodbLogFileSize = "48M", InnodbLogBufferSize = "8M",
            InnodbFlushLogAtTrxCommit = "1", InnodbLockWaitTimeout = "50", MyisamchkReadBuffer = "2M",
            MyisamchkWriteBuffer = "2M", SlowQueryLog = "1", LongQueryTime = "2", LogQueriesNotUsingIndexes = "0",
            AdditionalParameters = "max_heap_table_size = 32M",
        };
        var full = await MySqlTemplateEngine.RenderAsync("mariadb", "10.11", model);
        var dir = TempDir();
        var fullPath = Path.Combine(dir, "my.ini");
        File.WriteAllText(fullPath, full.FileContent);
        if (!File.Exists("/usr/sbin/mariadbd")) return;

        try
        {
            foreach (var file in new[] { myIni, fullPath })
            {
                var (code, output) = Run("mariadbd", $"--defaults-file={file}", "--help", "--verbose");
                Assert.True(code == 0, output);
                Assert.DoesNotContain("unknown variable", output);
            }
            Assert.Matches(@"(?m)^port\s+3307$", Run("mariadbd", $"--defaults-file={fullPath}", "--help", "--verbose").Output);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Theory]
    [InlineData("mariadb", "10.11", true, false)]
    [InlineData("mysql", "5.7", true, true)]
    [InlineData("mysql", "8.0", false, true)]
    public async Task My_ini_keeps_each_option_to_the_servers_that_know_it(string server, string version, bool queryCache, bool authPlugin)
    {
        var model = new MySQLConfigModel(server, version) { QueryCacheSize = "0" };
        var text = (await MySqlTemplateEngine.RenderAsync(server, version, model)).FileContent;

        Assert.Equal(queryCache, text.Contains("query_cache_size"));
        Assert.Equal(authPlugin, text.Contains("default_authentication_plugin"));
        Assert.Equal(!authPlugin, text.Contains("default_password_lifetime"));
        Assert.Contains($"socket = {model.Socket}", text);
        Assert.DoesNotContain("enable-named-pipe", text);
    }

    [AvaloniaFact]
    public async Task PostgreSql_conf_is_accepted_by_postgres()
    {
        await ConfHelper.GenerateConfForService("postgresql", "15");
        var conf = Etc("postgresql", "15", "postgresql.conf");
        Assert.True(File.Exists(conf));

        var postgres = "/usr/lib/postgresql/15/bin/postgres";
        if (!File.Exists(postgres)) return;
        // a copy that nobody can read, beside an empty -D dir
        var dir = TempDir();
        var copy = Path.Combine(dir, "postgresql.conf");
        File.Copy(conf, copy);
        File.SetUnixFileMode(copy, (UnixFileMode)0x1A4);

        var (code, output) = RunUnprivileged(postgres, "-C", "max_connections", "-D", dir, "-c", $"config_file={copy}");
        Directory.Delete(dir, true);
        Assert.True(code == 0, output);
        Assert.Equal("100", output.Split('\n')[0].Trim());
        Assert.Contains($"data_directory = '{Path.Combine(AppSettings.basePath, "data", "postgresql", "15")}'", File.ReadAllText(conf));
    }

    [AvaloniaFact]
    public async Task Redis_conf_starts_redis_server_where_the_service_starts_it()
    {
        await ConfHelper.GenerateConfForService("redis", null);
        var conf = Etc("redis", "redis.conf");
        Assert.True(File.Exists(conf));
        Assert.Equal(conf, ConfigPathOf("Redis"));
        if (!File.Exists("/usr/bin/redis-server")) return;

        var port = FreePort();
        using var server = Process.Start(new ProcessStartInfo("redis-server", [conf, "--port", port.ToString(), "--daemonize", "no"])
            { RedirectStandardOutput = true, RedirectStandardError = true })!;
        try
        {
            string reply = "";
            for (var i = 0; i < 50 && reply != "PONG"; i++)
            {
                await Task.Delay(100);
                if (server.HasExited) Assert.Fail(File.ReadAllText(Path.Combine(AppSettings.basePath, "logs", "redis.log")));
                reply = Run("redis-cli", "-p", port.ToString(), "ping").Output.Trim();
            }
            Assert.Equal("PONG", reply);
        }
        finally
        {
            server.Kill(true);
        }
    }

    [AvaloniaFact]
    public async Task Memcached_conf_options_are_accepted_by_memcached()
    {
        await ConfHelper.GenerateConfForService("memcached", null);
        var conf = Etc("memcached", "memcached.conf");
        var options = File.ReadAllLines(conf).Where(l => l.StartsWith('-'))
            .SelectMany(l => l.Split(' ', 2)).ToList();
        Assert.Equal(["-m", "64", "-p", "11211", "-l", "127.0.0.1", "-t", "4", "-c", "1024"], options);
        Assert.Equal(11211, IniParser.GetPort(conf, "Port"));
        if (!File.Exists("/usr/bin/memcached")) return;

        var port = FreePort();
        var args = options.Concat(["-p", port.ToString()]).ToList();
        if (Environment.UserName == "root") args.AddRange(["-u", "nobody"]);
        using var server = Process.Start(new ProcessStartInfo("memcached", args) { RedirectStandardError = true })!;
        try
        {
            string reply = "";
            for (var i = 0; i < 50 && !reply.StartsWith("VERSION"); i++)
            {
                await Task.Delay(100);
                if (server.HasExited) Assert.Fail(server.StandardError.ReadToEnd());
                try
                {
                    using var client = new TcpClient("127.0.0.1", port);
                    using var stream = client.GetStream();
                    stream.Write("version\r\n"u8);
                    var buffer = new byte[64];
                    reply = System.Text.Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer));
                }
                catch (SocketException) { }
            }
            Assert.StartsWith("VERSION", reply);
        }
        finally
        {
            server.Kill(true);
        }
    }

    [AvaloniaFact]
    public async Task MongoDb_conf_is_mongod_yaml_where_the_service_starts_it()
    {
        await ConfHelper.GenerateConfForService("mongodb", "8.0");
        var conf = Etc("mongodb", "8.0", "mongodb.conf");
        Assert.Equal(conf, ConfigPathOf("MongoDB 8.0"));

        // YAML: two-space nesting, no tabs, "key: value" lines under the mongod sections
        var lines = File.ReadAllLines(conf).Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith('#')).ToList();
        Assert.All(lines, l => Assert.Matches(@"^( {2})*[A-Za-z]+:( .+)?$", l));
        var model = new MongoDBConfigModel("8.0");
        Assert.Contains($"  dbPath: '{model.DataDir}'", lines);
        Assert.Contains("  port: 27017", lines);
        Assert.Contains("  bindIp: 127.0.0.1", lines);
        Assert.Contains($"    pathPrefix: '{Path.GetDirectoryName(model.Socket)}'", lines);
        Assert.Equal(new[] { "systemLog:", "storage:", "processManagement:", "net:" }, lines.Where(l => !l.StartsWith(' ')));
    }
}

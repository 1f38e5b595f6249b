using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using AutoUpdate;
using AutoUpdate.ViewModels;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Common.AutoUpdate.Models;
using Common.AutoUpdate.Services;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(AutoUpdateV2.Tests.TestAppBuilder))]

namespace AutoUpdateV2.Tests;

public class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>The update job: Info.json → download from a loopback server → hash check → unzip → database flag.</summary>
public sealed class UpdateTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("autoupdate-").FullName;
    private readonly HttpListener _server = new();
    private readonly Dictionary<string, byte[]> _files = new();
    private readonly List<string> _requests = new();
    private readonly string _baseUrl;
    private readonly string _appDir;

    public UpdateTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _baseUrl = $"http://127.0.0.1:{port}/";
        _server.Prefixes.Add(_baseUrl);
        _server.Start();
        _ = Task.Run(ServeAsync);

        _appDir = Directory.CreateDirectory(Path.Combine(_root, "app")).FullName;
        File.WriteAllText(Path.Combine(_appDir, "version.txt"), "A");
        var dbDir = Directory.CreateDirectory(Path.Combine(_appDir, "etc")).FullName;
        using var db = new SqliteConnection($"Data Source={Path.Combine(dbDir, "velrano.db")};Pooling=False");
        db.Open();
        using var cmd = db.CreateCommand();
        cmd.CommandText = "CREATE TABLE app_metadata (Id INTEGER PRIMARY KEY AUTOINCREMENT, Key TEXT, Value TEXT);" +
                          "INSERT INTO app_metadata(Key, Value) VALUES ('IsUpdatedDbWithUpdateApp', 'True');";
        cmd.ExecuteNonQuery();
    }

    private async Task ServeAsync()
    {
        while (_server.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _server.GetContextAsync(); }
            catch { return; }
            var name = ctx.Request.Url!.AbsolutePath.TrimStart('/');
            lock (_requests) _requests.Add(name);
            if (_files.TryGetValue(name, out var body))
            {
                var from = 0;
                if (ctx.Request.Headers["Range"] is { } range)
                {
                    lock (_requests) _requests.Add(range);
                    from = int.Parse(range["bytes=".Length..].TrimEnd('-'));
                    ctx.Response.StatusCode = 206;
                }
                ctx.Response.ContentLength64 = body.Length - from;
                await ctx.Response.OutputStream.WriteAsync(body.AsMemory(from));
            }
            else ctx.Response.StatusCode = 404;
            ctx.Response.Close();
        }
    }

    private string AddVersion(string version, Dictionary<string, string> files, string? hash = null, string dbs = "[]")
    {
        using var buffer = new MemoryStream();
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
            foreach (var (name, text) in files)
                using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    writer.Write(text);
        _files[version + ".zip"] = buffer.ToArray();
        hash ??= Convert.ToHexString(SHA256.HashData(buffer.ToArray())).ToLowerInvariant();
        return $$"""{"Version":"{{version}}","SortNum":{{version[0] - 'A' + 1}},"IsAvailable":true,"DownloadUrl":"{{_baseUrl}}{{version}}.zip","FileHash":"{{hash}}","UpdateDbs":{{dbs}}}""";
    }

    private async Task<DownloadService> RunUpdater(params string[] versions)
    {
        var info = Path.Combine(_root, "Info.json");
        File.WriteAllText(info, $$"""{"VersionInfos":[{"Version":"A","SortNum":1,"IsAvailable":true}, {{string.Join(",", versions)}}]}""");
        UpdateParameters.CurrentVersion = "A";
        UpdateParameters.UpdateInfoPath = info;
        UpdateParameters.MainAppPath = _appDir;
        Directory.SetCurrentDirectory(_appDir);

        var service = new DownloadService();
        _ = new MainViewViewModel(service);
        // the last version's completion (or a failure) ends the run
        for (var i = 0; i < 200 && service.Status != DownloadStatus.Failed; i++)
        {
            if (service.Status == DownloadStatus.Completed && service.CurrentStatistics.Version == ((char)('A' + versions.Length)).ToString()) break;
            await Task.Delay(50);
        }
        return service;
    }

    private string Read(string name) => File.ReadAllText(Path.Combine(_appDir, name));

    [AvaloniaFact]
    public async Task Updates_from_A_to_C_through_B_and_flags_the_database()
    {
        var b = AddVersion("B", new() { ["version.txt"] = "B", ["b-only.txt"] = "b" });
        var c = AddVersion("C", new() { ["version.txt"] = "C" }, dbs: """[{"DbName":"velrano.db","DbPath":"etc"}]""");

        var service = await RunUpdater(c, b);

        Assert.Equal(DownloadStatus.Completed, service.Status);
        Assert.Equal(new[] { "B.zip", "C.zip" }, _requests);
        Assert.Equal("C", Read("version.txt"));
        Assert.Equal("b", Read("b-only.txt"));
        Assert.Equal("C", service.CurrentStatistics.Version);
        using var db = new SqliteConnection($"Data Source={Path.Combine(_appDir, "etc", "velrano.db")};Pooling=False");
        db.Open();
        using var cmd = db.CreateCommand();
        cmd.CommandText = "SELECT Value FROM app_metadata WHERE Key = 'IsUpdatedDbWithUpdateApp'";
        Assert.Equal("False", cmd.ExecuteScalar());
    }

    [AvaloniaFact]
    public async Task A_hash_that_does_not_match_stops_the_update()
    {
        var b = AddVersion("B", new() { ["version.txt"] = "B" }, hash: new string('0', 64));
        var c = AddVersion("C", new() { ["version.txt"] = "C" });

        var service = await RunUpdater(b, c);

        Assert.Equal(DownloadStatus.Failed, service.Status);
        Assert.Equal(new[] { "B.zip" }, _requests);
        Assert.Equal("A", Read("version.txt"));
        Assert.False(File.Exists(Path.Combine(_appDir, "UpdateTemp", "B.zip")));
    }

    [AvaloniaFact]
    public async Task A_partly_downloaded_package_is_resumed_from_where_it_stopped()
    {
        var b = AddVersion("B", new() { ["version.txt"] = "B", ["big.txt"] = new string('x', 50_000) });
        var partial = _files["B.zip"].Length / 2;
        Directory.CreateDirectory(Path.Combine(_appDir, "UpdateTemp"));
        File.WriteAllBytes(Path.Combine(_appDir, "UpdateTemp", "B.zip"), _files["B.zip"][..partial]);

        var service = await RunUpdater(b);

        Assert.Equal(DownloadStatus.Completed, service.Status);
        Assert.Equal(new[] { "B.zip", $"bytes={partial}-" }, _requests);
        Assert.Equal("B", Read("version.txt"));
    }

    public void Dispose()
    {
        _server.Stop();
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(_root, true);
    }
}

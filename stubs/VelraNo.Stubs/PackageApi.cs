// Stand-in for the package catalogue of the account/package API (package/available, /api/v1/packages,
// package/version) and for the package download server that hosts the archives. Not rebuilt: it serves the
// archives of one folder and the catalogue computed from them, nothing else.
// One archive is one package version, named <name>-<major>-<version>.<ext> (e.g. redis-7-7.0.15.tar.gz,
// mariadb-10.11-10.11.6.tar.gz) or <name>-<version>.<ext> (major = version); its size and SHA-256 are computed.
// Archives are served at /packages/<file> with HEAD (Content-Length) and Range requests.
using System.Security.Cryptography;

namespace VelraNo.Stubs;

public static class PackageApi
{
    private static readonly string[] Extensions = [".tar.gz", ".tar.xz", ".tgz", ".zip", ".7z", ".tar"];

    public static void Map(WebApplication app, string folder)
    {
        IResult Catalogue(HttpRequest request) => Results.Json(new
        {
            code = 200,
            message = "success",
            data = new { packages = Read(folder, $"{request.Scheme}://{request.Host}/packages/") },
        });

        app.MapGet("/api/v1/package/available", Catalogue);
        app.MapGet("/api/v1/package/version", Catalogue);
        app.MapGet("/api/v1/packages", Catalogue);

        app.MapMethods("/packages/{file}", ["GET", "HEAD"], (string file) =>
        {
            string path = Path.Combine(folder, Path.GetFileName(file));
            return File.Exists(path)
                ? Results.File(path, "application/octet-stream", enableRangeProcessing: true)
                : Results.NotFound();
        });
    }

    /// <summary>The catalogue: one package per name, one version per archive of the folder.</summary>
    public static IEnumerable<object> Read(string folder, string downloadBase)
    {
        var versions = new List<(string Name, object Version)>();
        foreach (string path in Directory.Exists(folder) ? Directory.GetFiles(folder).Order() : Enumerable.Empty<string>())
        {
            string file = Path.GetFileName(path);
            string? ext = Extensions.FirstOrDefault(e => file.EndsWith(e, StringComparison.OrdinalIgnoreCase));
            string[] parts = ext == null ? [] : file[..^ext.Length].Split('-');
            if (parts.Length < 2)
            {
                continue;
            }

            string version = parts[^1];
            string major = parts.Length > 2 ? parts[^2] : version;
            string name = string.Join('-', parts[..(parts.Length > 2 ? ^2 : ^1)]);
            using var stream = File.OpenRead(path);
            versions.Add((name, new
            {
                display_name = "",
                major_version = major,
                latest_version = version,
                download_url = downloadBase + Uri.EscapeDataString(file),
                file_name = file,
                hash = Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant(),
                size = stream.Length,
                can_uninstall = true,
            }));
        }

        return versions.GroupBy(v => v.Name).Select(g => new { name = g.Key, versions = g.Select(v => v.Version).ToList() });
    }
}

// Stand-in for Ollama: the local server's model list (/api/tags on 127.0.0.1:11434) and the Ollama model registry
// (registry.ollama.ai/v2/library, reached by VelraNo through OLLAMA_REGISTRY_URL=http://127.0.0.1:<port>/v2/library).
// Not rebuilt: no model runs here.
// Registry: a folder of model files, <registry>/<model>/<tag>/<file>; each file is one layer (media type
// application/vnd.ollama.image.<file name>), the config blob lists the layers; manifests and sha256 digests are computed
// from the files, blobs are served by digest (with Range).
// Local server: the models folder VelraNo pulls into (its Ollama "Models" setting): a version is listed when its saved
// manifest (modelversions/<model>/<tag>) has all its blobs in blobs/sha256-<hex> at their sizes.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

namespace VelraNo.Stubs;

public static partial class Ollama
{
    public record Options(int Port, string Registry, string Models)
    {
        public static Options Parse(string[] args)
        {
            string Get(string name, string fallback)
            {
                int i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            }

            return new Options(int.Parse(Get("--port", "11434")), Path.GetFullPath(Get("--registry", ".")), Path.GetFullPath(Get("--models", ".")));
        }
    }

    // digest of a file, kept while its size and time stay the same
    private static readonly ConcurrentDictionary<(string, long, DateTime), string> Digests = new();

    private static string Digest(byte[] data) => "sha256:" + Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();

    private static string Digest(FileInfo file) => Digests.GetOrAdd((file.FullName, file.Length, file.LastWriteTimeUtc), _ =>
    {
        using var stream = file.OpenRead();
        return "sha256:" + Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
    });

    private static object Layer(string mediaType, string digest, long size) => new { mediaType, digest, size };

    /// <summary>The layers of one model version of the registry folder, and its config blob.</summary>
    private static (List<(FileInfo File, string Digest)> Layers, byte[] Config)? Read(string registry, string model, string tag)
    {
        var folder = new DirectoryInfo(Path.Combine(registry, Path.GetFileName(model), Path.GetFileName(tag)));
        if (!folder.Exists)
        {
            return null;
        }

        var layers = folder.GetFiles().OrderBy(f => f.Name).Select(f => (f, Digest(f))).ToList();
        var config = JsonSerializer.SerializeToUtf8Bytes(new
        {
            model_format = "gguf",
            model_family = model,
            rootfs = new { type = "layers", diff_ids = layers.Select(l => l.Item2) },
        });
        return (layers, config);
    }

    public static WebApplication Build(Options options, string url)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();

        app.MapGet("/v2/library/{model}/manifests/{tag}", (string model, string tag) =>
        {
            if (Read(options.Registry, model, tag) is not { } version)
            {
                return Results.Json(new { errors = new[] { new { code = "MANIFEST_UNKNOWN", message = "manifest unknown" } } }, statusCode: 404);
            }

            return Results.Json(new
            {
                schemaVersion = 2,
                mediaType = "application/vnd.docker.distribution.manifest.v2+json",
                config = Layer("application/vnd.docker.container.image.v1+json", Digest(version.Config), version.Config.Length),
                layers = version.Layers.Select(l => Layer("application/vnd.ollama.image." + Path.GetFileNameWithoutExtension(l.File.Name), l.Digest, l.File.Length)),
            });
        });

        app.MapGet("/v2/library/{model}/blobs/{digest}", (string model, string digest) =>
        {
            foreach (var tag in Directory.Exists(Path.Combine(options.Registry, Path.GetFileName(model)))
                         ? Directory.GetDirectories(Path.Combine(options.Registry, Path.GetFileName(model))) : [])
            {
                var version = Read(options.Registry, model, Path.GetFileName(tag))!.Value;
                if (Digest(version.Config) == digest)
                {
                    return Results.Bytes(version.Config, "application/octet-stream");
                }

                var layer = version.Layers.FirstOrDefault(l => l.Digest == digest);
                if (layer.File != null)
                {
                    return Results.File(layer.File.FullName, "application/octet-stream", enableRangeProcessing: true);
                }
            }

            return Results.Json(new { errors = new[] { new { code = "BLOB_UNKNOWN", message = "blob unknown to registry" } } }, statusCode: 404);
        });

        app.MapGet("/api/tags", () => Results.Json(new { models = Installed(options.Models) }));
        MapOpenAi(app, options);

        return app;
    }

    /// <summary>The versions of the models folder whose manifest's blobs are all there.</summary>
    private static IEnumerable<object> Installed(string models)
    {
        var manifests = Path.Combine(models, "modelversions");
        foreach (var file in Directory.Exists(manifests) ? Directory.GetFiles(manifests, "*", SearchOption.AllDirectories).Order().ToArray() : [])
        {
            byte[] bytes = File.ReadAllBytes(file);
            long size = 0;
            bool complete;
            try
            {
                using var manifest = JsonDocument.Parse(bytes);
                var blobs = manifest.RootElement.GetProperty("layers").EnumerateArray().Append(manifest.RootElement.GetProperty("config"));
                complete = blobs.All(b =>
                {
                    var blob = new FileInfo(Path.Combine(models, "blobs", b.GetProperty("digest").GetString()!.Replace(':', '-')));
                    size += b.GetProperty("size").GetInt64();
                    return blob.Exists && blob.Length == b.GetProperty("size").GetInt64();
                });
            }
            catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException)
            {
                complete = false;
            }

            if (complete)
            {
                string name = $"{Path.GetFileName(Path.GetDirectoryName(file))}:{Path.GetFileName(file)}";
                yield return new
                {
                    name,
                    model = name,
                    modified_at = File.GetLastWriteTimeUtc(file),
                    size,
                    digest = Digest(bytes)[7..],
                };
            }
        }
    }
}

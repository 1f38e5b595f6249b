/*
 * Keeps one provider entry, under the key in ProviderId, inside a JSON config file in a client's
 * directory, and reports how that entry relates to a given base URL. Every operation first rereads
 * the file through LoadRoot, changes the parsed tree in memory, and writes the whole tree back
 * through WriteAtomically. Other providers and top-level keys are carried through unchanged.
 * UpsertProvider calls ContainsVelraNoArtifacts before writing so that ConfigBackup can decide
 * whether to copy the original file first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNo.Services;

public sealed class CrushConfigStore
{
    public const string ProviderId = "velrano";
    public const string ProviderType = "openai-compat";
    private const string ProvidersKey = "providers";
    private const string TypeKey = "type";
    private const string BaseUrlKey = "base_url";
    private const string ApiKeyKey = "api_key";
    private const string DiscoverModelsKey = "discover_models";
    private const string ModelsKey = "models";
    private const string IdKey = "id";
    private const string NameKey = "name";
    private const string ContextWindowKey = "context_window";
    private const string DefaultMaxTokensKey = "default_max_tokens";
    public const string PlaceholderModelId = "velrano-default";
    /// <summary>
    /// Trailing commas and comments are accepted so hand-edited files still parse. Skipped comments
    /// are not kept in the tree, so any rewrite drops them.
    /// </summary>
    private static readonly JsonDocumentOptions ParseOptions = new()
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip,
    };
    private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };

    private readonly string _crushDir;

    /// <summary>
    /// The default directory sits under local application data, with a folder name produced by
    /// Text.Lowercase.
    /// </summary>
    public CrushConfigStore()
        : this(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Text.Lowercase("E03r8vigvpT1")))
    {
    }

    public CrushConfigStore(string configDir)
    {
        _crushDir = configDir;
    }

    public string CrushDir => _crushDir;

    public string ConfigPath => Path.Combine(_crushDir,
        Text.Lowercase("idJyesGUU8VU3lE"));

    /// <summary>
    /// Each step must hold: a providers object, then our entry object, then a non-empty base_url
    /// string. Any missing step gives null.
    /// </summary>
    public string? CurrentBaseUrl()
    {
        var root = LoadRoot();
        if (root is null)
        {
            return null;
        }

        if (root[ProvidersKey] is JsonObject providers
            && providers[ProviderId] is JsonObject entry
            && entry[BaseUrlKey]?.GetValue<string?>() is { Length: > 0 } baseUrl)
        {
            return baseUrl;
        }

        return null;
    }

    /// <summary>
    /// The checks run in this order, so a missing directory reports ClientNotFound before the
    /// config file is read at all.
    /// </summary>
    public CrushConnectStatus Status(string ourBaseUrl)
    {
        if (!Directory.Exists(CrushDir))
        {
            return CrushConnectStatus.ClientNotFound;
        }

        var current = CurrentBaseUrl();
        if (string.IsNullOrEmpty(current))
        {
            return CrushConnectStatus.NotConnected;
        }

        if (!UrlMatches(current, ourBaseUrl))
        {
            return CrushConnectStatus.ConnectedOther;
        }

        return CrushConnectStatus.ConnectedOurs;
    }

    /// <summary>
    /// Any value under our provider key counts, even a non-object. Otherwise the raw file text is
    /// searched for the URL, which still works when LoadRoot returned null.
    /// </summary>
    public bool ContainsVelraNoArtifacts(string ourBaseUrl)
    {
        var root = LoadRoot();
        if (root?[ProvidersKey] is JsonObject providers && providers[ProviderId] is not null)
        {
            return true;
        }

        return TextFile.ContainsUrl(ConfigPath, ourBaseUrl);
    }

    /// <summary>
    /// Our entry is rebuilt from scratch, replacing any earlier one. Models are de-duplicated by
    /// exact, case-sensitive match and empty ids are dropped. For example, ["a","","a","b"] gives a
    /// and b. A null or all-empty list gives the single placeholder model.
    /// </summary>
    public bool UpsertProvider(string baseUrl, string token, IReadOnlyList<string>? models)
    {
        var root = LoadRoot() ?? new JsonObject();

        if (root[ProvidersKey] is not JsonObject providers)
        {
            providers = new JsonObject();
            root[ProvidersKey] = providers;
        }

        var modelArray = new JsonArray();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        if (models is not null)
        {
            foreach (var m in models)
            {
                if (!string.IsNullOrEmpty(m) && seen.Add(m))
                {
                    modelArray.Add(ModelObject(m));
                }
            }
        }
        if (modelArray.Count == 0)
        {
            modelArray.Add(ModelObject(PlaceholderModelId));
        }

        providers[ProviderId] = new JsonObject
        {
            [TypeKey] = ProviderType,
            [BaseUrlKey] = baseUrl,
            [ApiKeyKey] = token,
            [DiscoverModelsKey] = true,
            [ModelsKey] = modelArray,
        };

        // ContainsVelraNoArtifacts reloads the file from disk, so the backup decision reflects the
        // file before this write.
        BackupIfNeeded(ConfigPath, ContainsVelraNoArtifacts(baseUrl));
        WriteAtomically(ConfigPath, root.ToJsonString(WriteOptions));
        return true;
    }

    private static JsonObject ModelObject(string id) => new()
    {
        [IdKey] = id,
        [NameKey] = id,
        [ContextWindowKey] = 128000,
        [DefaultMaxTokensKey] = 8192,
    };

    /// <summary>
    /// Returns false and leaves the file untouched when there is no entry or its base_url belongs
    /// to a different server.
    /// </summary>
    public bool RemoveOurs(string ourBaseUrl)
    {
        // Only removed when the entry belongs to us.
        var root = LoadRoot();
        if (root?[ProvidersKey] is not JsonObject providers
            || providers[ProviderId] is not JsonObject entry)
        {
            return false;
        }

        var recorded = entry[BaseUrlKey]?.GetValue<string?>();
        if (!UrlMatches(recorded, ourBaseUrl))
        {
            return false;
        }

        providers.Remove(ProviderId);
        PruneEmptyProviders(root);
        WriteAtomically(ConfigPath, root.ToJsonString(WriteOptions));
        return true;
    }

    /// <summary>
    /// Removes the providers object when it is empty, so removing our only entry doesn't leave an
    /// empty "providers" key behind.
    /// </summary>
    private static void PruneEmptyProviders(JsonObject root)
    {
        if (root[ProvidersKey] is JsonObject providers && providers.Count == 0)
        {
            root.Remove(ProvidersKey);
        }
    }

    /// <summary>
    /// Unlike RemoveOurs, this deletes the entry whatever its base_url is. It also returns true
    /// when there was nothing to remove.
    /// </summary>
    public bool PurgeVelraNoArtifacts(string ourBaseUrl)
    {
        var root = LoadRoot();
        if (root?[ProvidersKey] is not JsonObject providers
            || providers[ProviderId] is null)
        {
            return true;
        }

        providers.Remove(ProviderId);
        PruneEmptyProviders(root);
        WriteAtomically(ConfigPath, root.ToJsonString(WriteOptions));
        return true;
    }

    /// <summary>
    /// Returns null for a missing file, a read or parse failure, or a root that isn't an object,
    /// such as an array. Callers treat all of these as "no config".
    /// </summary>
    private JsonObject? LoadRoot()
    {
        if (!File.Exists(ConfigPath))
        {
            return null;
        }

        try
        {
            var text = File.ReadAllText(ConfigPath);
            return JsonNode.Parse(text, documentOptions: ParseOptions) as JsonObject;
        }
        catch
        {
            return null;
        }
    }

    private static void BackupIfNeeded(string path, bool containsVelraNo)
    {
        ConfigBackup.BackupIfNeeded(path, containsVelraNo);
    }

    /// <summary>
    /// The content is written in full to a sibling temp path, then renamed over the target with
    /// overwrite. The target is replaced in one move rather than truncated and rewritten in place.
    /// </summary>
    private static void WriteAtomically(string path, string content)
    {
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // Write to a temp file first and then replace.
        var tmp = path + Text.Lowercase("w8K84Gc7HG7HpP");
        File.WriteAllText(tmp, content);
        File.Move(tmp, path, overwrite: true);
    }

    private static bool UrlMatches(string? a, string? b)
    {
        if (a is null || b is null)
        {
            return false;
        }

        return string.Equals(a.TrimEnd('/'), b.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
    }
}

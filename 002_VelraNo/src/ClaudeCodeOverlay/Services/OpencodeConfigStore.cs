/*
 * Manages one provider entry in a JSON client config. Under provider.velrano it keeps the npm
 * package, display name, options.baseURL, options.apiKey and a models map. The top-level model and
 * small_model keys may point at that provider using the "velrano/" prefix. The config location
 * comes from ResolveConfigHome. Each operation rereads the file through LoadConfigNode and writes
 * the whole document back through WriteConfigAtomically.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNo.Services;

public sealed class OpencodeConfigStore
{
    /// <summary>
    /// Holds the already resolved config home, not the raw home directory. OpencodeDir is built
    /// under it.
    /// </summary>
    private readonly string _homeDir;

    private static readonly JsonDocumentOptions _parseOptions = new()
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip
    };

    private static readonly JsonSerializerOptions _writeOptions = new()
    {
        WriteIndented = true
    };

    public const string ProviderId = "velrano";
    public const string NpmPackage = "@ai-sdk/openai-compatible";

    private const string ProviderKey = "provider";
    private const string OptionsKey = "options";
    private const string BaseUrlKey = "baseURL";
    private const string ApiKeyKey = "apiKey";
    private const string ModelsKey = "models";
    private const string NameKey = "name";
    private const string NpmKey = "npm";

    public const string PlaceholderModelId = "velrano-default";
    public const string TopLevelModelKey = "model";
    public const string TopLevelSmallModelKey = "small_model";
    public const string TopLevelModelPrefix = ProviderId + "/";

    public OpencodeConfigStore()
        : this(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Environment.GetEnvironmentVariable(Constants.XdgConfigHomeEnvVar))
    {
    }

    public OpencodeConfigStore(string homeDir)
        : this(homeDir, null)
    {
    }

    public OpencodeConfigStore(string homeDir, string? xdgConfigHome)
    {
        _homeDir = ResolveConfigHome(homeDir, xdgConfigHome);
    }

    /// <summary>
    /// An XDG value is used only if it is non-blank and rooted after trimming: " /cfg " gives
    /// "/cfg". A relative value such as "rel/cfg" is ignored, and homeDir combined with
    /// Constants.XdgConfigDefaultRelative is used instead.
    /// </summary>
    public static string ResolveConfigHome(string homeDir, string? xdgConfigHome)
    {
        if (!string.IsNullOrWhiteSpace(xdgConfigHome))
        {
            var trimmed = xdgConfigHome.Trim();
            if (Path.IsPathRooted(trimmed)) return trimmed;
        }
        return Path.Combine(homeDir, Constants.XdgConfigDefaultRelative);
    }

    public string OpencodeDir => Path.Combine(_homeDir, Constants.OpencodeDirName);
    public string ConfigPath => Path.Combine(OpencodeDir, Constants.OpencodeConfigFileName);

    /// <summary>
    /// Walks provider, then velrano, then options, then baseURL. A missing or non-object level at
    /// any step, or an empty value, gives null.
    /// </summary>
    public string? CurrentBaseUrl()
    {
        var config = LoadConfigNode();
        if (config == null) return null;

        var baseUrl = ((config[ProviderKey] as JsonObject)?[ProviderId] as JsonObject)?[OptionsKey] as JsonObject;
        var url = baseUrl?[BaseUrlKey]?.GetValue<string>();
        return string.IsNullOrEmpty(url) ? null : url;
    }

    /// <summary>
    /// A missing config directory takes precedence over any URL check. An absent baseURL means
    /// NotConnected.
    /// </summary>
    public OpencodeConnectStatus Status(string ourBaseUrl)
    {
        if (!Directory.Exists(OpencodeDir)) return OpencodeConnectStatus.ClientNotFound;
        var current = CurrentBaseUrl();
        if (string.IsNullOrEmpty(current)) return OpencodeConnectStatus.NotConnected;
        return UrlsMatch(current, ourBaseUrl)
            ? OpencodeConnectStatus.ConnectedOurs
            : OpencodeConnectStatus.ConnectedOther;
    }

    /// <summary>
    /// Any velrano provider entry counts regardless of its URL. So does a top-level model or
    /// small_model that equals ProviderId or starts with TopLevelModelPrefix. Otherwise the answer
    /// comes from BaseUrlMatch.ConfigTextMatches on the file.
    /// </summary>
    public bool ContainsVelraNoArtifacts(string ourBaseUrl)
    {
        var config = LoadConfigNode();
        if (config != null)
        {
            if (((config[ProviderKey] as JsonObject)?[ProviderId] as JsonObject) != null) return true;
            foreach (var key in new[] { TopLevelModelKey, TopLevelSmallModelKey })
            {
                var value = config[key]?.GetValue<string>();
                if (value != null && (string.Equals(value, ProviderId, StringComparison.Ordinal) ||
                                      value.StartsWith(TopLevelModelPrefix, StringComparison.Ordinal)))
                {
                    return true;
                }
            }
        }
        return BaseUrlMatch.ConfigTextMatches(ConfigPath, ourBaseUrl);
    }

    /// <summary>
    /// Replaces provider.velrano wholesale, so keys previously set inside it are lost, while other
    /// providers stay. Top-level keys are set only for non-blank arguments: primaryModel "m" gives
    /// model "velrano/m", and a null leaves an existing value untouched.
    /// </summary>
    public bool UpsertProvider(
        string baseUrl,
        string token,
        System.Collections.Generic.IReadOnlyList<string> models,
        string? primaryModel = null,
        string? smallModel = null)
    {
        var root = LoadConfigNode() ?? new JsonObject();

        if (root[ProviderKey] is not JsonObject providers)
        {
            providers = new JsonObject();
            root[ProviderKey] = providers;
        }

        // Ids are de-duplicated and empty ones skipped. If none remain, the map holds only
        // PlaceholderModelId so it is never empty.
        var modelsObj = new JsonObject();
        if (models != null && models.Count > 0)
        {
            foreach (var id in models)
            {
                if (string.IsNullOrEmpty(id)) continue;
                if (modelsObj[id] == null)
                {
                    modelsObj[id] = new JsonObject { [NameKey] = id };
                }
            }
        }

        if (modelsObj.Count == 0)
        {
            modelsObj[PlaceholderModelId] = new JsonObject { [NameKey] = PlaceholderModelId };
        }

        providers[ProviderId] = new JsonObject
        {
            [NpmKey] = NpmPackage,
            [NameKey] = Constants.AppShortName,
            [OptionsKey] = new JsonObject
            {
                [BaseUrlKey] = baseUrl,
                [ApiKeyKey] = token
            },
            [ModelsKey] = modelsObj
        };

        if (!string.IsNullOrWhiteSpace(primaryModel))
        {
            root[TopLevelModelKey] = TopLevelModelPrefix + primaryModel;
        }
        if (!string.IsNullOrWhiteSpace(smallModel))
        {
            root[TopLevelSmallModelKey] = TopLevelModelPrefix + smallModel;
        }

        // The artifact check reads the file before it is overwritten, so the backup's sensitive
        // flag reflects the old content.
        WritePreOverwriteBackup(ConfigPath, ContainsVelraNoArtifacts(baseUrl));
        WriteConfigAtomically(ConfigPath, root.ToJsonString(_writeOptions));
        return true;
    }

    /// <summary>
    /// Acts only when the stored baseURL matches ourBaseUrl, otherwise returns false. It clears
    /// top-level keys only when they carry the "velrano/" prefix. Unlike PurgeVelraNoArtifacts, a
    /// bare "velrano" value is left in place.
    /// </summary>
    public bool RemoveOurs(string ourBaseUrl)
    {
        var root = LoadConfigNode();
        if (root == null) return false;
        if (root[ProviderKey] is not JsonObject providers) return false;
        if (providers[ProviderId] is not JsonObject ours) return false;

        var existingUrl = (ours[OptionsKey] as JsonObject)?[BaseUrlKey]?.GetValue<string>();
        if (!UrlsMatch(existingUrl, ourBaseUrl)) return false;

        providers.Remove(ProviderId);
        RemoveProvidersObjectIfEmpty(root);

        var primary = root[TopLevelModelKey]?.GetValue<string>();
        if (primary != null && primary.StartsWith(TopLevelModelPrefix, StringComparison.Ordinal))
        {
            root.Remove(TopLevelModelKey);
        }

        var smallK = root[TopLevelSmallModelKey]?.GetValue<string>();
        if (smallK != null && smallK.StartsWith(TopLevelModelPrefix, StringComparison.Ordinal))
        {
            root.Remove(TopLevelSmallModelKey);
        }

        WriteConfigAtomically(ConfigPath, root.ToJsonString(_writeOptions));
        return true;
    }

    /// <summary>
    /// Removes the provider entry whatever its URL, plus top-level keys equal to ProviderId or
    /// carrying the prefix. Returns true in all non-throwing cases and rewrites only when something
    /// changed.
    /// </summary>
    public bool PurgeVelraNoArtifacts(string ourBaseUrl)
    {
        var root = LoadConfigNode();
        if (root == null) return true;

        bool touched = false;

        if (root[ProviderKey] is JsonObject providers && providers[ProviderId] != null)
        {
            providers.Remove(ProviderId);
            RemoveProvidersObjectIfEmpty(root);
            touched = true;
        }

        foreach (var key in new[] { TopLevelModelKey, TopLevelSmallModelKey })
        {
            var value = root[key]?.GetValue<string>();
            if (value != null && (string.Equals(value, ProviderId, StringComparison.Ordinal) ||
                                  value.StartsWith(TopLevelModelPrefix, StringComparison.Ordinal)))
            {
                root.Remove(key);
                touched = true;
            }
        }

        if (!touched) return true;
        WriteConfigAtomically(ConfigPath, root.ToJsonString(_writeOptions));
        return true;
    }

    /// <summary>
    /// Avoids leaving an empty "provider" object behind when our entry was its last member.
    /// </summary>
    private static void RemoveProvidersObjectIfEmpty(JsonObject root)
    {
        if (root[ProviderKey] is JsonObject providers && providers.Count == 0)
        {
            root.Remove(ProviderKey);
        }
    }

    /// <summary>
    /// A missing, unreadable, unparsable or non-object config gives null. UpsertProvider then
    /// starts from an empty object and overwrites the file.
    /// </summary>
    private JsonObject? LoadConfigNode()
    {
        if (!File.Exists(ConfigPath)) return null;
        try
        {
            var text = File.ReadAllText(ConfigPath);
            return JsonNode.Parse(text, nodeOptions: null, documentOptions: _parseOptions) as JsonObject;
        }
        catch
        {
            return null;
        }
    }

    private static void WritePreOverwriteBackup(string path, bool sensitive)
    {
        ClaudeBackup.WritePreOverwriteBackup(
            path,
            sensitive: sensitive);
    }

    /// <summary>
    /// Writes to a temp file beside the target and moves it over, creating the directory first if
    /// needed.
    /// </summary>
    private static void WriteConfigAtomically(string path, string json)
    {
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        var tmp = path + Constants.TempFileSuffix;
        File.WriteAllText(tmp, json);
        File.Move(tmp, path, overwrite: true);
    }

    private static bool UrlsMatch(string? a, string? b)
    {
        if (a == null || b == null) return false;
        return string.Equals(a.TrimEnd('/'), b.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
    }
}

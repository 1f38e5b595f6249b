/*
 * Reads and edits a JSON client config at ConfigPath, keeping our gateway entry in its "models"
 * array and that entry's id in the "availableModels" list. An entry counts as ours when its vendor
 * is VendorValue. As a legacy form, an entry with id ModelId also counts when its url matches
 * ours. Each operation rereads the file through LoadConfigNode and writes the whole document back
 * through WriteConfigAtomically, so no parsed state is kept between calls. UpsertModel also takes
 * a backup of the file on disk before overwriting it.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNo.Services;

public sealed class CodeBuddyModelsStore
{
    private readonly string _homeDir;

    /// <summary>
    /// Lenient parsing lets hand-edited files with trailing commas or comments load. Skipped
    /// comments are not kept in the node tree, so they are gone after any save.
    /// </summary>
    private static readonly JsonDocumentOptions _parseOptions = new()
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip
    };

    private static readonly JsonSerializerOptions _writeOptions = new()
    {
        WriteIndented = true
    };

    public const string ModelId = "velrano-gateway";
    public const string VendorValue = "VelraNo";

    private const string ModelsKey = "models";
    private const string AvailableModelsKey = "availableModels";
    private const string IdKey = "id";
    private const string UrlKey = "url";
    private const string VendorKey = "vendor";
    private const string ApiKeyKey = "apiKey";

    public CodeBuddyModelsStore()
        : this(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile))
    {
    }

    public CodeBuddyModelsStore(string homeDir)
    {
        _homeDir = homeDir;
    }

    public string CodeBuddyDir => Path.Combine(_homeDir, Constants.CodeBuddyDirName);
    public string ConfigPath => Path.Combine(CodeBuddyDir, Constants.CodeBuddyConfigFileName);

    /// <summary>
    /// The first object entry with our vendor decides the result. Only when no entry has our vendor
    /// does it fall back to the first entry whose id is ModelId. An empty or missing url on the
    /// deciding entry gives null rather than continuing the search. A missing file, a parse failure
    /// or an absent models array also gives null.
    /// </summary>
    public string? CurrentUrl()
    {
        var config = LoadConfigNode();
        if (config?[ModelsKey] is not JsonArray arr)
        {
            return null;
        }

        foreach (var node in arr)
        {
            if (node is not JsonObject obj) continue;
            if (!IsOurVendor(obj)) continue;
            var url = obj[UrlKey]?.GetValue<string>();
            return string.IsNullOrEmpty(url) ? null : url;
        }

        foreach (var node in arr)
        {
            if (node is not JsonObject obj) continue;
            var id = obj[IdKey]?.GetValue<string>();
            if (!string.Equals(id, ModelId, StringComparison.Ordinal)) continue;

            var url = obj[UrlKey]?.GetValue<string>();
            return string.IsNullOrEmpty(url) ? null : url;
        }

        return null;
    }

    private static bool IsOurVendor(JsonObject obj)
    {
        var vendor = obj[VendorKey]?.GetValue<string>();
        return string.Equals(vendor, VendorValue, StringComparison.Ordinal);
    }

    /// <summary>
    /// The checks run in order. A missing config directory means ClientNotFound before the file is
    /// read. No stored url means NotConnected. Otherwise UrlsMatch decides between ours and other.
    /// </summary>
    public CodeBuddyConnectStatus Status(string ourUrl)
    {
        if (!Directory.Exists(CodeBuddyDir)) return CodeBuddyConnectStatus.ClientNotFound;
        var current = CurrentUrl();
        if (string.IsNullOrEmpty(current)) return CodeBuddyConnectStatus.NotConnected;
        return UrlsMatch(current, ourUrl) ? CodeBuddyConnectStatus.ConnectedOurs : CodeBuddyConnectStatus.ConnectedOther;
    }

    /// <summary>
    /// True when any entry's url passes BaseUrlMatch.Matches, or the entry has our vendor, or its
    /// id is ModelId. When none does, or the file cannot be parsed, the answer comes from
    /// BaseUrlMatch.ConfigTextMatches on the file.
    /// </summary>
    public bool ContainsVelraNoArtifacts(string ourUrl)
    {
        if (LoadConfigNode()?[ModelsKey] is JsonArray arr)
        {
            foreach (var node in arr)
            {
                if (node is not JsonObject obj) continue;
                if (BaseUrlMatch.Matches(obj[UrlKey]?.GetValue<string>(), ourUrl)) return true;
                if (IsOurVendor(obj)) return true;
                var id = obj[IdKey]?.GetValue<string>();
                if (string.Equals(id, ModelId, StringComparison.Ordinal)) return true;
            }
        }
        return BaseUrlMatch.ConfigTextMatches(ConfigPath, ourUrl);
    }

    /// <summary>
    /// With modelId null or blank, the entry id is ModelId and its name is Constants.AppShortName.
    /// With modelId "m" and no displayName, the id is "m" and the name is "m" plus
    /// Constants.CodeBuddyDisplayNameSuffix. Returns false without writing when another vendor's
    /// entry holds that id at a different url.
    /// </summary>
    public bool UpsertModel(string url, string token, string? modelId = null, string? displayName = null)
    {
        var targetEntryId = string.IsNullOrWhiteSpace(modelId) ? ModelId : modelId;
        var targetName = string.IsNullOrWhiteSpace(displayName)
            ? (string.IsNullOrWhiteSpace(modelId) ? Constants.AppShortName : targetEntryId + Constants.CodeBuddyDisplayNameSuffix)
            : displayName;

        var root = LoadConfigNode() ?? new JsonObject();
        if (root[ModelsKey] is not JsonArray models)
        {
            models = new JsonArray();
            root[ModelsKey] = models;
        }

        // Conflict check. An entry with the target id is only taken over if it has our vendor, is
        // the legacy ModelId entry, or already points at the same url.
        for (int i = 0; i < models.Count; i++)
        {
            if (models[i] is not JsonObject obj) continue;
            var id = obj[IdKey]?.GetValue<string>();
            if (!string.Equals(id, targetEntryId, StringComparison.Ordinal)) continue;
            if (IsOurVendor(obj)) continue;
            if (string.Equals(id, ModelId, StringComparison.Ordinal)) continue;
            var existingUrl = obj[UrlKey]?.GetValue<string>();
            if (!UrlsMatch(existingUrl, url)) return false;
        }

        // Removes our other entries (our vendor, or legacy ModelId at this url) and their
        // availableModels ids, so only one entry of ours remains. Iterating backwards keeps
        // RemoveAt from skipping the next element. The target id is skipped here so that entry can
        // be replaced in place below and keep its position.
        for (int i = models.Count - 1; i >= 0; i--)
        {
            if (models[i] is not JsonObject obj) continue;
            var id = obj[IdKey]?.GetValue<string>();
            if (string.Equals(id, targetEntryId, StringComparison.Ordinal)) continue;

            bool ourVendor = IsOurVendor(obj);
            bool legacyOurs = string.Equals(id, ModelId, StringComparison.Ordinal)
                && UrlsMatch(obj[UrlKey]?.GetValue<string>(), url);

            if (!ourVendor && !legacyOurs) continue;

            models.RemoveAt(i);

            if (id is not null && root[AvailableModelsKey] is JsonArray availList)
            {
                for (int j = availList.Count - 1; j >= 0; j--)
                {
                    var entry = availList[j]?.GetValue<string>();
                    if (string.Equals(entry, id, StringComparison.Ordinal))
                    {
                        availList.RemoveAt(j);
                    }
                }
            }
        }

        // Finds the first remaining entry with the target id. A foreign entry with that id and a
        // matching url is replaced as well.
        int existingIndex = -1;
        for (int i = 0; i < models.Count; i++)
        {
            if (models[i] is not JsonObject obj) continue;
            var id = obj[IdKey]?.GetValue<string>();
            if (string.Equals(id, targetEntryId, StringComparison.Ordinal))
            {
                existingIndex = i;
                break;
            }
        }

        // The entry is built from scratch, so extra keys on a previous entry with this id are not
        // carried over.
        var modelEntry = new JsonObject
        {
            [IdKey] = targetEntryId,
            [NameKeyOutput] = targetName,
            [VendorKey] = VendorValue,
            [UrlKey] = url,
            [ApiKeyKey] = token,
            [Constants.CodeBuddySupportsToolCallKey] = true
        };

        if (existingIndex >= 0)
        {
            models[existingIndex] = modelEntry;
        }
        else
        {
            models.Add(modelEntry);
        }

        // The id is added only if not already listed, so repeated upserts don't duplicate it.
        if (root[AvailableModelsKey] is not JsonArray avail)
        {
            avail = new JsonArray();
            root[AvailableModelsKey] = avail;
        }

        bool inAvail = false;
        foreach (var entry in avail)
        {
            if (string.Equals(entry?.GetValue<string>(), targetEntryId, StringComparison.Ordinal))
            {
                inAvail = true;
                break;
            }
        }
        if (!inAvail) avail.Add(targetEntryId);

        // ContainsVelraNoArtifacts rereads the file still on disk, so the backup's sensitive flag
        // reflects the old content. The backup is taken before the overwrite.
        WritePreOverwriteBackup(ConfigPath, ContainsVelraNoArtifacts(url));
        WriteConfigAtomically(ConfigPath, root.ToJsonString(_writeOptions));
        return true;
    }

    private const string NameKeyOutput = "name";

    /// <summary>
    /// Removes every entry that has our vendor, or is the legacy ModelId entry at ourUrl, and drops
    /// their ids from availableModels. Only removed entries with a non-empty id count: if none had
    /// one, it returns false and writes nothing.
    /// </summary>
    public bool RemoveOurs(string ourUrl)
    {
        var root = LoadConfigNode();
        if (root?[ModelsKey] is not JsonArray models) return false;

        var removedIds = new System.Collections.Generic.List<string>();
        for (int i = models.Count - 1; i >= 0; i--)
        {
            if (models[i] is not JsonObject obj) continue;
            bool ourVendor = IsOurVendor(obj);
            bool legacyOurs = string.Equals(obj[IdKey]?.GetValue<string>(), ModelId, StringComparison.Ordinal)
                              && UrlsMatch(obj[UrlKey]?.GetValue<string>(), ourUrl);

            if (ourVendor || legacyOurs)
            {
                var id = obj[IdKey]?.GetValue<string>();
                if (!string.IsNullOrEmpty(id)) removedIds.Add(id);
                models.RemoveAt(i);
            }
        }

        if (removedIds.Count == 0) return false;

        if (root[AvailableModelsKey] is JsonArray avail)
        {
            var removedSet = new System.Collections.Generic.HashSet<string>(removedIds, System.StringComparer.Ordinal);
            for (int i = avail.Count - 1; i >= 0; i--)
            {
                var entry = avail[i]?.GetValue<string>();
                if (entry != null && removedSet.Contains(entry)) avail.RemoveAt(i);
            }
        }

        WriteConfigAtomically(ConfigPath, root.ToJsonString(_writeOptions));
        return true;
    }

    /// <summary>
    /// Removes entries whose url passes BaseUrlMatch.Matches, whatever their vendor or id, along
    /// with their availableModels ids. Returns true in every non-throwing case, including a missing
    /// file or no match. It rewrites only when something was removed.
    /// </summary>
    public bool PurgeVelraNoArtifacts(string ourUrl)
    {
        var root = LoadConfigNode();
        if (root?[ModelsKey] is not JsonArray models) return true;

        var removedIds = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
        bool touched = false;

        for (int i = models.Count - 1; i >= 0; i--)
        {
            if (models[i] is not JsonObject obj) continue;
            if (!BaseUrlMatch.Matches(obj[UrlKey]?.GetValue<string>(), ourUrl)) continue;

            var id = obj[IdKey]?.GetValue<string>();
            if (!string.IsNullOrEmpty(id)) removedIds.Add(id);
            models.RemoveAt(i);
            touched = true;
        }

        if (!touched) return true;

        if (root[AvailableModelsKey] is JsonArray avail)
        {
            for (int i = avail.Count - 1; i >= 0; i--)
            {
                var entry = avail[i]?.GetValue<string>();
                if (entry != null && removedIds.Contains(entry)) avail.RemoveAt(i);
            }
        }

        WriteConfigAtomically(ConfigPath, root.ToJsonString(_writeOptions));
        return true;
    }

    /// <summary>
    /// Ordinal, case-sensitive comparison against each entry's apiKey. Empty input never matches.
    /// </summary>
    public bool ContainsCredentialMatchingPlaintext(string plaintext)
    {
        if (string.IsNullOrEmpty(plaintext)) return false;
        if (LoadConfigNode()?[ModelsKey] is not JsonArray arr) return false;

        foreach (var node in arr)
        {
            if (node is not JsonObject obj) continue;
            if (ApiKeyMatches(obj, plaintext)) return true;
        }
        return false;
    }

    /// <summary>
    /// Same removal pattern as PurgeVelraNoArtifacts but keyed on the apiKey value. Returns false
    /// when nothing matched.
    /// </summary>
    public bool RemoveCredentialMatchingPlaintext(string plaintext)
    {
        if (string.IsNullOrEmpty(plaintext)) return false;

        var root = LoadConfigNode();
        if (root?[ModelsKey] is not JsonArray models) return false;

        var removedIds = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);
        bool touched = false;

        for (int i = models.Count - 1; i >= 0; i--)
        {
            if (models[i] is not JsonObject obj) continue;
            if (!ApiKeyMatches(obj, plaintext)) continue;

            var id = obj[IdKey]?.GetValue<string>();
            if (!string.IsNullOrEmpty(id)) removedIds.Add(id);
            models.RemoveAt(i);
            touched = true;
        }

        if (!touched) return false;

        if (root[AvailableModelsKey] is JsonArray avail)
        {
            for (int i = avail.Count - 1; i >= 0; i--)
            {
                var entry = avail[i]?.GetValue<string>();
                if (entry != null && removedIds.Contains(entry)) avail.RemoveAt(i);
            }
        }

        WriteConfigAtomically(ConfigPath, root.ToJsonString(_writeOptions));
        return true;
    }

    private static bool ApiKeyMatches(JsonObject obj, string plaintext)
    {
        return string.Equals(obj[ApiKeyKey]?.GetValue<string>(), plaintext, StringComparison.Ordinal);
    }


    /// <summary>
    /// A missing file, a read or parse failure, or a non-object root all give null, which callers
    /// treat as no config. UpsertModel then starts from an empty object and replaces the unreadable
    /// file.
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
    /// Creates the directory if needed, writes the full text to a sibling temp file, then moves it
    /// over the target, so the config itself is never written in place.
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

using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Bot.Localization;

namespace VelraNo.Services;

/// <summary>
/// Reads / writes ~/.gemini/settings.json's `model.name` key — the
/// JSON-shaped sibling of GeminiEnvStore. Every unrelated key is preserved.
/// </summary>
public sealed class GeminiSettingsStore
{
    private const string RootUsage = "model";
    private const string KeyModelName = "name";

    private readonly string _homeDir;

    public GeminiSettingsStore() : this(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) { }

    public GeminiSettingsStore(string homeDir)
    {
        _homeDir = homeDir;
    }

    public string SettingsPath => Path.Combine(_homeDir, KeyWords.Inst.Gemini(), KeyWords.Inst.Settings());

    /// <summary>
    /// The "model.name" value currently in settings.json, or null when the
    /// file/key is absent or empty.
    /// </summary>
    public string? CurrentModelName()
    {
        var root = TryReadRoot();
        // A "model" value that is not an object reads as absent.
        var usage = root?[RootUsage] as JsonObject;
        var name = usage?[KeyModelName]?.GetValue<string>();
        return string.IsNullOrEmpty(name) ? null : name;
    }

    /// <summary>
    /// Upserts `model.name` only, creating `model` if absent. Returns true
    /// (a write happened); every other key in the file is preserved.
    /// </summary>
    public bool UpsertModelName(string modelName)
    {
        if (string.IsNullOrWhiteSpace(modelName)) return false;

        // An unreadable, invalid or non-object file is treated as missing and rewritten from
        // scratch; its old content survives only in the backup.
        var root = TryReadRoot() ?? new JsonObject();
        // A non-object "model" value is replaced by an empty object.
        if (root[RootUsage] is not JsonObject usage)
        {
            usage = new JsonObject();
            root[RootUsage] = usage;
        }
        usage[KeyModelName] = modelName;

        BackupIfExists(SettingsPath);
        // Indented output reformats the whole file; comments skipped on read are not written back.
        WriteText(SettingsPath, root.ToJsonString(jrs));
        return true;
    }

    /// <summary>
    /// Removes only "model.name". If it was the last key under "model",
    /// the (would-be empty) "model" object is removed too rather than left
    /// behind as a dangling `"model": {}`. Returns true when the file changed.
    /// </summary>
    public bool RemoveModelName()
    {
        var root = TryReadRoot();
        // No write happens when the file is unreadable or model.name is absent.
        if (root?[RootUsage] is not JsonObject usage || !usage.ContainsKey(KeyModelName)) return false;

        usage.Remove(KeyModelName);
        // root is non-null here because usage was read from it.
        if (usage.Count == 0) root!.Remove(RootUsage);

        BackupIfExists(SettingsPath);
        WriteText(SettingsPath, root!.ToJsonString(jrs));
        return true;
    }

    /// <summary>
    /// Parsing tolerates comments and trailing commas.
    /// </summary>
    private static readonly JsonDocumentOptions jrr = new() { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
    private static readonly JsonSerializerOptions jrs = new() { WriteIndented = true };

    /// <summary>
    /// Forgiving reader: trailing commas allowed, comments skipped.
    /// </summary>
    private JsonObject? TryReadRoot()
    {
        if (!File.Exists(SettingsPath)) return null;
        try
        {
            var text = File.ReadAllText(SettingsPath);
            return JsonNode.Parse(text, documentOptions: jrr) as JsonObject;
        }
        catch { return null; }
    }

    private static void BackupIfExists(string path)
    {
        if (!File.Exists(path)) return;
        var backup = path + KeyWords.Inst.Bak();
        // File.Copy without overwrite throws if the backup exists, hence the delete.
        if (File.Exists(backup)) File.Delete(backup);
        File.Copy(path, backup);
    }

    private static void WriteText(string path, string contents)
    {
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        var tmp = path + KeyWords.Inst.Tmp();
        File.WriteAllText(tmp, contents);
        File.Move(tmp, path, overwrite: true);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace VelraNo.Services;

// Qwen Code's ~/.qwen/settings.json: selectedAuthType "openai" (the .env's key) and, with a model list, model.name.
public sealed class QwenSettingsStore
{
    public const string AuthTypeKey = "selectedAuthType";
    public const string OpenAiAuthType = "openai";

    private readonly string _homeDir;

    public QwenSettingsStore() : this(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) { }

    public QwenSettingsStore(string homeDir) => _homeDir = homeDir;

    public string SettingsPath => Path.Combine(_homeDir, ".qwen", "settings.json");

    // the auth type the user had before our first write (from the backup), to put back at disconnect
    public static string? SelectedAuthTypeFromBackup(string settingsPath) =>
        AiClientJsonFile.Str(AiClientJsonFile.TryLoad(ClaudeBackup.BackupPath(settingsPath))?[AuthTypeKey]);

    private static string? ModelName(JsonObject? root) => AiClientJsonFile.Str((root?["model"] as JsonObject)?["name"]);

    public bool ContainsOurModel(string ourBaseUrl, string model) =>
        string.Equals(ModelName(AiClientJsonFile.TryLoad(SettingsPath)), model, StringComparison.Ordinal);

    public bool ContainsVelraNoArtifacts(string ourBaseUrl) => BaseUrlMatch.ConfigTextMatches(SettingsPath, ourBaseUrl);

    public void UpsertSelectedAuthType(string ourBaseUrl) => Edit(root => root[AuthTypeKey] = OpenAiAuthType);

    public void UpsertOpenAiModels(string ourBaseUrl, IReadOnlyList<string> models) =>
        Edit(root => root["model"] = new JsonObject { ["name"] = models.First() });

    // puts the user's auth type back (or drops ours) and our model entry
    public bool RestoreOurs(string? previousAuthType)
    {
        if (!File.Exists(SettingsPath)) return true;
        Edit(root =>
        {
            if (previousAuthType != null) root[AuthTypeKey] = previousAuthType; else root.Remove(AuthTypeKey);
            root.Remove("model");
        });
        return true;
    }

    private void Edit(Action<JsonObject> change)
    {
        var root = AiClientJsonFile.Load(SettingsPath) ?? new JsonObject();
        var ours = string.Equals(AiClientJsonFile.Str(root[AuthTypeKey]), OpenAiAuthType, StringComparison.Ordinal);
        change(root);
        AiClientJsonFile.Save(SettingsPath, root, ours);
    }
}

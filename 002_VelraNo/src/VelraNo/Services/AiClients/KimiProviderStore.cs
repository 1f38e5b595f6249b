using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace VelraNo.Services;

// Kimi CLI's ~/.kimi/config.json: providers.velrano (openai_legacy, base_url, api_key), models "velrano/<m>" and default_model.
public sealed class KimiProviderStore
{
    public const string ProviderId = "velrano";
    private const string ModelPrefix = ProviderId + "/";

    private readonly string _homeDir;

    public KimiProviderStore() : this(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) { }

    public KimiProviderStore(string homeDir) => _homeDir = homeDir;

    public string KimiDir => Path.Combine(_homeDir, ".kimi");
    public string ConfigPath => Path.Combine(KimiDir, "config.json");

    private JsonObject? Ours(JsonObject? root) => (root?["providers"] as JsonObject)?[ProviderId] as JsonObject;

    public string? CurrentVelranoApiKey() => AiClientJsonFile.Str(Ours(AiClientJsonFile.TryLoad(ConfigPath))?["api_key"]);

    public string? CurrentSelectedModel()
    {
        var model = AiClientJsonFile.Str(AiClientJsonFile.TryLoad(ConfigPath)?["default_model"]);
        return model != null && model.StartsWith(ModelPrefix, StringComparison.Ordinal) ? model[ModelPrefix.Length..] : null;
    }

    public KimiConnectStatus Status(string ourBaseUrl)
    {
        if (!Directory.Exists(KimiDir)) return KimiConnectStatus.ClientNotFound;
        var root = AiClientJsonFile.TryLoad(ConfigPath);
        var model = AiClientJsonFile.Str(root?["default_model"]);
        if (string.IsNullOrEmpty(model)) return KimiConnectStatus.NotConnected;
        return model.StartsWith(ModelPrefix, StringComparison.Ordinal) && AiClientJsonFile.UrlsMatch(AiClientJsonFile.Str(Ours(root)?["base_url"]), ourBaseUrl)
            ? KimiConnectStatus.ConnectedOurs : KimiConnectStatus.ConnectedOther;
    }

    public bool ContainsVelraNoArtifacts(string ourBaseUrl) =>
        Ours(AiClientJsonFile.TryLoad(ConfigPath)) != null || BaseUrlMatch.ConfigTextMatches(ConfigPath, ourBaseUrl);

    // our provider with the key (keyField: the credential's kind) and, with a model, the default model through it
    public void Upsert(string keyField, string apiKey, string? model)
    {
        var root = AiClientJsonFile.Load(ConfigPath) ?? new JsonObject();
        var ours = Ours(root) != null;
        if (root["providers"] is not JsonObject providers) root["providers"] = providers = new JsonObject();
        providers[ProviderId] = new JsonObject { ["type"] = "openai_legacy", ["base_url"] = AiGatewayConnectService.KimiBaseUrl, ["api_key"] = apiKey };
        if (!string.IsNullOrWhiteSpace(model))
        {
            if (root["models"] is not JsonObject modelTable) root["models"] = modelTable = new JsonObject();
            modelTable[ModelPrefix + model] = new JsonObject { ["provider"] = ProviderId, ["model"] = model, ["max_context_size"] = 131072 };
            root["default_model"] = ModelPrefix + model;
        }
        AiClientJsonFile.Save(ConfigPath, root, ours);
    }

    public bool RemoveOurs()
    {
        var root = AiClientJsonFile.Load(ConfigPath);
        if (root == null) return true;
        (root["providers"] as JsonObject)?.Remove(ProviderId);
        if (root["models"] is JsonObject modelTable)
            foreach (var key in modelTable.Select(p => p.Key).Where(k => k.StartsWith(ModelPrefix, StringComparison.Ordinal)).ToList())
                modelTable.Remove(key);
        if (AiClientJsonFile.Str(root["default_model"])?.StartsWith(ModelPrefix, StringComparison.Ordinal) == true) root.Remove("default_model");
        AiClientJsonFile.Save(ConfigPath, root, true);
        return true;
    }
}

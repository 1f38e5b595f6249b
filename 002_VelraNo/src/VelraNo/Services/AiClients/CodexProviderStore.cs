using System;
using System.IO;

namespace VelraNo.Services;

// Codex's ~/.codex/config.toml: [model_providers.velrano] (base_url, key) and the top-level model_provider / model.
public sealed class CodexProviderStore
{
    public const string ProviderId = "velrano";
    private const string ModelProviderKey = "model_provider";
    private const string ModelKey = "model";

    private readonly string _homeDir;

    public CodexProviderStore() : this(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) { }

    public CodexProviderStore(string homeDir) => _homeDir = homeDir;

    public string CodexDir => Path.Combine(_homeDir, ".codex");
    public string ConfigPath => Path.Combine(CodexDir, "config.toml");

    private string Text() => File.Exists(ConfigPath) ? File.ReadAllText(ConfigPath) : "";

    public string? CurrentModel() => TomlServerEditor.ReadTopLevelString(Text(), ModelKey);

    public string? CurrentVelranoApiKey() => TomlServerEditor.ReadProviderField(Text(), ProviderId, "experimental_bearer_token");

    public CodexConnectStatus Status(string ourBaseUrl)
    {
        if (!Directory.Exists(CodexDir)) return CodexConnectStatus.ClientNotFound;
        var text = Text();
        var provider = TomlServerEditor.ReadTopLevelString(text, ModelProviderKey);
        if (string.IsNullOrEmpty(provider)) return CodexConnectStatus.NotConnected;
        var url = TomlServerEditor.ReadProviderField(text, provider, "base_url");
        return provider == ProviderId && AiClientJsonFile.UrlsMatch(url, ourBaseUrl)
            ? CodexConnectStatus.ConnectedOurs : CodexConnectStatus.ConnectedOther;
    }

    public bool ContainsVelraNoArtifacts(string ourBaseUrl) =>
        TomlServerEditor.ReadProviderField(Text(), ProviderId, "base_url") != null
        || TomlServerEditor.ReadTopLevelString(Text(), ModelProviderKey) == ProviderId;

    // writes our provider table with the key and selects it (and the model when given); keyName is the credential's kind
    public bool UpsertModel(string keyName, string apiKey, string? model, string? baseUrl)
    {
        var text = TomlServerEditor.UpsertCodexProviderTable(Text(), ProviderId, baseUrl ?? AiGatewayConnectService.CodexBaseUrl, apiKey);
        text = TomlServerEditor.UpsertTopLevelString(text, ModelProviderKey, ProviderId);
        if (!string.IsNullOrWhiteSpace(model))
            text = TomlServerEditor.UpsertTopLevelString(text, ModelKey, model);
        AiClientJsonFile.WriteText(ConfigPath, text, ContainsVelraNoArtifacts(AiGatewayConnectService.CodexBaseUrl));
        return true;
    }

    public bool RemoveOurs()
    {
        var text = Text();
        if (TomlServerEditor.ReadTopLevelString(text, ModelProviderKey) == ProviderId)
            text = TomlServerEditor.RemoveTopLevelKey(text, ModelProviderKey);
        text = TomlServerEditor.RemoveProviderTable(text, ProviderId);
        AiClientJsonFile.WriteText(ConfigPath, text, true);
        return true;
    }
}

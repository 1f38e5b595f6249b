using System;
using System.IO;
using System.Text.Json.Nodes;

namespace VelraNo.Services;

// Claude Code's ~/.claude/settings.json: env.ANTHROPIC_BASE_URL points at the gateway, env.ANTHROPIC_AUTH_TOKEN holds its key.
public sealed class ClaudeSettingsStore
{
    public const string BaseUrlKey = "ANTHROPIC_BASE_URL";
    public const string AuthTokenKey = "ANTHROPIC_AUTH_TOKEN";
    private const string EnvKey = "env";

    private readonly string _homeDir;

    public ClaudeSettingsStore() : this(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) { }

    public ClaudeSettingsStore(string homeDir) => _homeDir = homeDir;

    public string ClaudeDir => Path.Combine(_homeDir, ".claude");
    public string SettingsPath => Path.Combine(ClaudeDir, "settings.json");

    // the settings' env object (null when the file is missing or unreadable)
    internal JsonObject? Env() => AiClientJsonFile.TryLoad(SettingsPath)?[EnvKey] as JsonObject;

    private string? EnvValue(string key) => AiClientJsonFile.Str(Env()?[key]);

    public string? CurrentBaseUrl() => EnvValue(BaseUrlKey);

    public string? CurrentAuthToken() => EnvValue(AuthTokenKey);

    public ClaudeConnectStatus Status(string ourBaseUrl)
    {
        if (!Directory.Exists(ClaudeDir)) return ClaudeConnectStatus.ClientNotFound;
        var current = CurrentBaseUrl();
        if (string.IsNullOrEmpty(current)) return ClaudeConnectStatus.NotConnected;
        return AiClientJsonFile.UrlsMatch(current, ourBaseUrl) ? ClaudeConnectStatus.ConnectedOurs : ClaudeConnectStatus.ConnectedOther;
    }

    public bool ContainsVelraNoArtifacts(string ourBaseUrl) =>
        AiClientJsonFile.UrlsMatch(CurrentBaseUrl(), AiGatewayConnectService.GatewayBaseUrl) || BaseUrlMatch.ConfigTextMatches(SettingsPath, ourBaseUrl);

    public bool ContainsCredentialMatchingPlaintext(string? plaintext) =>
        !string.IsNullOrEmpty(plaintext) && string.Equals(CurrentAuthToken(), plaintext, StringComparison.Ordinal);

    // sets env.<key> = value and points env.ANTHROPIC_BASE_URL at the gateway (baseUrl, else the gateway's)
    public void UpsertEnv(string key, string value, string? baseUrl)
    {
        var root = AiClientJsonFile.Load(SettingsPath) ?? new JsonObject();
        var ours = ContainsVelraNoArtifacts(AiGatewayConnectService.GatewayBaseUrl);
        if (root[EnvKey] is not JsonObject env)
            root[EnvKey] = env = new JsonObject();
        env[BaseUrlKey] = baseUrl ?? AiGatewayConnectService.GatewayBaseUrl;
        env[key] = value;
        AiClientJsonFile.Save(SettingsPath, root, ours);
    }

    // takes a legacy model entry (env.<key>, left by an older GLM setup) out of the settings (Overview's GLM notice)
    public void RemoveLegacyModelKeys(string key)
    {
        var root = AiClientJsonFile.Load(SettingsPath);
        if (root?[EnvKey] is not JsonObject env || !env.Remove(key)) return;
        if (env.Count == 0) root.Remove(EnvKey);
        AiClientJsonFile.Save(SettingsPath, root, ContainsVelraNoArtifacts(AiGatewayConnectService.GatewayBaseUrl));
    }

    // takes our two env entries out (when no backup of the user's file exists to put back)
    public bool RemoveOurs()
    {
        var root = AiClientJsonFile.Load(SettingsPath);
        if (root?[EnvKey] is not JsonObject env) return true;
        if (!AiClientJsonFile.UrlsMatch(AiClientJsonFile.Str(env[BaseUrlKey]), AiGatewayConnectService.GatewayBaseUrl)) return true;
        env.Remove(BaseUrlKey);
        env.Remove(AuthTokenKey);
        if (env.Count == 0) root.Remove(EnvKey);
        AiClientJsonFile.Save(SettingsPath, root, true);
        return true;
    }
}

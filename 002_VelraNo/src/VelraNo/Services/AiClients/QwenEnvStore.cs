using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelraNo.Services;

// Qwen Code's ~/.qwen/.env: OPENAI_BASE_URL at the gateway and OPENAI_API_KEY its key (other lines kept).
public sealed class QwenEnvStore
{
    public const string BaseUrlKey = "OPENAI_BASE_URL";
    public const string ApiKeyKey = "OPENAI_API_KEY";

    private readonly string _homeDir;

    public QwenEnvStore() : this(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) { }

    public QwenEnvStore(string homeDir) => _homeDir = homeDir;

    public string QwenDir => Path.Combine(_homeDir, ".qwen");
    public string EnvPath => Path.Combine(QwenDir, ".env");

    private List<string> Lines() => File.Exists(EnvPath) ? File.ReadAllLines(EnvPath).ToList() : new List<string>();

    private static int Find(List<string> lines, string key) =>
        lines.FindIndex(l => !l.TrimStart().StartsWith('#') && l.Contains('=') && l[..l.IndexOf('=')].Trim() == key);

    private string? Value(string key)
    {
        var lines = Lines();
        var i = Find(lines, key);
        return i < 0 ? null : lines[i][(lines[i].IndexOf('=') + 1)..].Trim().Trim('"', '\'');
    }

    public string? CurrentApiKey() => Value(ApiKeyKey);

    public QwenConnectStatus Status(string ourBaseUrl)
    {
        if (!Directory.Exists(QwenDir)) return QwenConnectStatus.ClientNotFound;
        var current = Value(BaseUrlKey);
        if (string.IsNullOrEmpty(current)) return QwenConnectStatus.NotConnected;
        return AiClientJsonFile.UrlsMatch(current, ourBaseUrl) ? QwenConnectStatus.ConnectedOurs : QwenConnectStatus.ConnectedOther;
    }

    public bool ContainsVelraNoArtifacts(string ourBaseUrl) => BaseUrlMatch.ConfigTextMatches(EnvPath, ourBaseUrl);

    public bool ContainsCredentialMatchingPlaintext(string? plaintext) =>
        !string.IsNullOrEmpty(plaintext) && string.Equals(CurrentApiKey(), plaintext, StringComparison.Ordinal);

    public void Upsert(string baseUrl, string apiKey)
    {
        var lines = Lines();
        var ours = ContainsVelraNoArtifacts(baseUrl);
        foreach (var (key, value) in new[] { (BaseUrlKey, baseUrl), (ApiKeyKey, apiKey) })
        {
            var i = Find(lines, key);
            if (i < 0) lines.Add(key + "=" + value); else lines[i] = key + "=" + value;
        }
        AiClientJsonFile.WriteText(EnvPath, string.Join("\n", lines) + "\n", ours);
    }

    public bool RemoveOurs()
    {
        var lines = Lines();
        lines.RemoveAll(l => Find(new List<string> { l }, BaseUrlKey) == 0 || Find(new List<string> { l }, ApiKeyKey) == 0);
        AiClientJsonFile.WriteText(EnvPath, lines.Count == 0 ? "" : string.Join("\n", lines) + "\n", true);
        return true;
    }
}

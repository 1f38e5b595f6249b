using System;
using System.Collections.Generic;
using System.IO;
using Bot.Localization;

namespace VelraNo.Services;

/// <summary>
/// Gemini CLI status, as seen from the GeminiCliViewModel's point of view.
/// </summary>
public enum GeminiConnectStatus
{
    Unknown = 0,
    ConnectedOurs = 1,
    ConnectedOther = 2,
    NotConnected = 3,
    ClientNotFound = 4,
}

/// <summary>
/// Reads / writes ~/.gemini/.env (`KEY=value` lines).
///
/// The shape is deliberately small and focused on the two keys Gemini cares about:
///   GOOGLE_GEMINI_BASE_URL=...
///   GEMINI_API_KEY=...
///
/// Upsert() / RemoveOurs() make sure other keys stay intact.
/// </summary>
public sealed class GeminiEnvStore
{
    private const string KeyBaseUrl = "GOOGLE_GEMINI_BASE_URL";
    private const string KeyApiKey = "GEMINI_API_KEY";

    private readonly string _homeDir;

    public GeminiEnvStore() : this(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) { }

    public GeminiEnvStore(string homeDir)
    {
        _homeDir = homeDir;
    }

    public string GeminiDir => Path.Combine(_homeDir, KeyWords.Inst.Gemini());
    public string EnvPath => Path.Combine(GeminiDir, KeyWords.Inst.Env());

    /// <summary>
    /// Current `GOOGLE_GEMINI_BASE_URL` from .env, or null if absent / .env missing.
    /// </summary>
    public string? CurrentBaseUrl()
    {
        if (!File.Exists(EnvPath)) return null;
        try
        {
            return FindValue(File.ReadAllLines(EnvPath), KeyBaseUrl);
        }
        catch { return null; }
    }

    /// <summary>
    /// The "connection status" relative to VelraNo's local Gemini gateway URL.
    /// </summary>
    public GeminiConnectStatus Status(string ourBaseUrl)
    {
        // A missing Gemini directory is read as the client not being installed, and is checked
        // before the file itself.
        if (!Directory.Exists(GeminiDir)) return GeminiConnectStatus.ClientNotFound;
        if (!File.Exists(EnvPath)) return GeminiConnectStatus.NotConnected;

        string? current;
        // A read failure yields Unknown, not NotConnected, so an unreadable file is not reported
        // as disconnected.
        try
        {
            current = FindValue(File.ReadAllLines(EnvPath), KeyBaseUrl);
        }
        catch { return GeminiConnectStatus.Unknown; }

        // A present but empty base URL counts the same as an absent one.
        if (string.IsNullOrEmpty(current))
            return GeminiConnectStatus.NotConnected;

        return UrlMatches(current, ourBaseUrl)
            ? GeminiConnectStatus.ConnectedOurs
            : GeminiConnectStatus.ConnectedOther;
    }

    /// <summary>
    /// Upsert both BASE_URL and API_KEY with a single backup write and a
    /// single flush through a .tmp file moved over the original.
    /// </summary>
    public bool Upsert(string baseUrl, string token)
    {
        // Read, backup and write failures propagate, so true only means the write finished.
        var lines = File.Exists(EnvPath)
            ? new List<string>(File.ReadAllLines(EnvPath))
            : new List<string>();

        // Existing lines are replaced in place and keep their position; missing keys are appended
        // at the end, base URL before API key.
        Upsert(lines, KeyBaseUrl, baseUrl);
        Upsert(lines, KeyApiKey, token);

        // The backup must come before the write; only one previous generation is kept.
        BackupIfExists(EnvPath);
        WriteAllLines(EnvPath, string.Join(KeyWords.Inst.LineBreak(), lines) + KeyWords.Inst.LineBreak());
        return true;
    }

    /// <summary>
    /// Remove our managed entries (BASE_URL and API_KEY) when BASE_URL points
    /// at our gateway. Returns true when the file changed.
    /// </summary>
    public bool RemoveOurs(string ourBaseUrl)
    {
        if (!File.Exists(EnvPath)) return false;

        var lines = new List<string>(File.ReadAllLines(EnvPath));
        var current = FindValue(lines, KeyBaseUrl);
        // A base URL pointing elsewhere, or none at all, leaves the file untouched, API key
        // included.
        if (!UrlMatches(current, ourBaseUrl)) return false;

        bool removedA = RemoveKey(lines, KeyBaseUrl);
        bool removedB = RemoveKey(lines, KeyApiKey);
        if (!removedA && !removedB) return false;

        BackupIfExists(EnvPath);
        // An emptied file gets NT() rather than a lone line break.
        WriteAllLines(EnvPath, lines.Count == 0
            ? KeyWords.Inst.NT()
            : string.Join(KeyWords.Inst.LineBreak(), lines) + KeyWords.Inst.LineBreak());
        return true;
    }

    // --- Line-preserving helpers ---

    private static string? FindValue(IEnumerable<string> lines, string key)
    {
        foreach (var raw in lines)
        {
            var trimmed = raw.TrimStart();
            // Comment lines are skipped and the first matching key wins; e.g. `KEY = "x"` yields
            // x.
            if (trimmed.StartsWith(KeyWords.Inst.Hash(), StringComparison.Ordinal)) continue;
            var eq = trimmed.IndexOf('=');
            if (eq < 0) continue;
            if (!string.Equals(trimmed.Substring(0, eq).Trim(), key, StringComparison.Ordinal)) continue;
            return Unquote(trimmed.Substring(eq + 1).Trim());
        }
        return null;
    }

    private static void Upsert(List<string> lines, string key, string value)
    {
        var newLine = key + KeyWords.Inst.Eq() + value;
        for (int i = 0; i < lines.Count; i++)
        {
            var trimmed = lines[i].TrimStart();
            if (trimmed.StartsWith(KeyWords.Inst.Hash(), StringComparison.Ordinal)) continue;
            var eq = trimmed.IndexOf('=');
            if (eq < 0) continue;
            if (!string.Equals(trimmed.Substring(0, eq).Trim(), key, StringComparison.Ordinal)) continue;
            // Only the first match is rewritten; later duplicates stay.
            lines[i] = newLine;
            return;
        }
        lines.Add(newLine);
    }

    /// <summary>
    /// Delete ALL (case-sensitive) lines whose left-hand key is exactly `key`,
    /// so duplicate entries don't survive (Upsert only rewrites the first match).
    /// </summary>
    private static bool RemoveKey(List<string> lines, string key)
    {
        bool changed = false;
        // Walks backwards so RemoveAt never shifts lines not yet visited.
        for (int i = lines.Count - 1; i >= 0; i--)
        {
            var trimmed = lines[i].TrimStart();
            if (trimmed.StartsWith(KeyWords.Inst.Hash(), StringComparison.Ordinal)) continue;
            var eq = trimmed.IndexOf('=');
            if (eq < 0) continue;
            if (!string.Equals(trimmed.Substring(0, eq).Trim(), key, StringComparison.Ordinal)) continue;
            lines.RemoveAt(i);
            changed = true;
        }
        return changed;
    }

    private static string Unquote(string value)
    {
        // A lone quote character, or mismatched quotes like "a', is returned unchanged.
        if (value.Length >= 2)
        {
            if ((value[0] == '"' && value[value.Length - 1] == '"') ||
                (value[0] == '\'' && value[value.Length - 1] == '\''))
            {
                return value.Substring(1, value.Length - 2);
            }
        }
        return value;
    }

    private static void BackupIfExists(string path)
    {
        if (!File.Exists(path)) return;
        var backup = path + KeyWords.Inst.Bak();
        // File.Copy without overwrite throws when the target exists, hence the delete first.
        if (File.Exists(backup)) File.Delete(backup);
        File.Copy(path, backup);
    }

    private static void WriteAllLines(string path, string contents)
    {
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        var tmp = path + KeyWords.Inst.Tmp();
        // A failed write leaves only the temp file behind; the original is replaced only by the
        // move.
        File.WriteAllText(tmp, contents);
        File.Move(tmp, path, overwrite: true);
    }

    private static bool UrlMatches(string? a, string? b)
    {
        if (a is null || b is null) return false;
        return string.Equals(a.TrimEnd('/'), b.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
    }
}

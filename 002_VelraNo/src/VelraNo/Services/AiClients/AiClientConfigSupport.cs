using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelraNo.Services;

// One status shape for every client's config (GeminiConnectStatus shows it); the per-client names the files use
// are aliases of it (global usings below), so DetectQwen() == ClientEffectiveStatus.ConnectedOurs compiles as written.
public enum ClientEffectiveStatus
{
    Unknown = 0,
    ConnectedOurs = 1,
    ConnectedOther = 2,
    NotConnected = 3,
    ClientNotFound = 4,
    NotConfigured = 5,
}

// Whether a config file's text names our gateway address.
public static class BaseUrlMatch
{
    public static bool ContainsUrl(string path, string ourBaseUrl) => ConfigTextMatches(path, ourBaseUrl);

    public static bool Matches(string? url, string? ourBaseUrl) => AiClientJsonFile.UrlsMatch(url, ourBaseUrl);

    public static bool ConfigTextMatches(string path, string ourBaseUrl)
    {
        try
        {
            return !string.IsNullOrEmpty(ourBaseUrl) && File.Exists(path)
                && File.ReadAllText(path).Contains(ourBaseUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }
        catch (IOException) { return false; }
    }
}

// The client's own config as it was before the first gateway write: kept beside it, put back at disconnect.
public static class ClaudeBackup
{
    public const string Suffix = ".velrano.bak";

    public static string BackupPath(string path) => path + Suffix;

    // sensitive: the file already holds our key, so it is not the user's own state: keep the earlier backup
    public static void WritePreOverwriteBackup(string path, bool sensitive)
    {
        var backup = BackupPath(path);
        if (sensitive || !File.Exists(path) || File.Exists(backup)) return;
        File.Copy(path, backup);
    }

    public static bool TryRestore(string path)
    {
        var backup = BackupPath(path);
        if (!File.Exists(backup)) return false;
        File.Move(backup, path, overwrite: true);
        return true;
    }
}

// Contents of some config files at one moment, to put back when a write fails half-way (the pieces call it
// ConfigSnapshots/ConfigSnapshot, SettingsRollbackHelper and ConfigFileBackup: aliases in AiClientStatusAliases.cs).
public sealed class ConfigBackup
{
    private readonly List<(string Path, string? Content)> _files;

    private ConfigBackup(List<(string, string?)> files) => _files = files;

    public static ConfigBackup Capture(IEnumerable<string> paths) =>
        new(paths.Distinct(StringComparer.Ordinal).Select(p => (p, File.Exists(p) ? File.ReadAllText(p) : null)).ToList());

    // the user's file is copied aside before our first write over it
    public static void BackupIfNeeded(string path, bool containsOurs) => ClaudeBackup.WritePreOverwriteBackup(path, containsOurs);

    public static bool TryRemove(string path)
    {
        try { File.Delete(path); return true; }
        catch (IOException) { return false; }
    }

    public void Revert() => Restore();

    public void Restore()
    {
        foreach (var (path, content) in _files)
        {
            if (content == null) { if (File.Exists(path)) File.Delete(path); }
            else File.WriteAllText(path, content);
        }
    }
}

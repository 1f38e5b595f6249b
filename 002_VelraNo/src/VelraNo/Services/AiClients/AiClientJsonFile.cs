using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNo.Services;

// Read/write of a client's JSON config for the stores: comments and trailing commas accepted, written through a
// temp file, the user's own file backed up before our first write (ClaudeBackup).
internal static class AiClientJsonFile
{
    private static readonly JsonDocumentOptions ParseOptions = new() { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
    private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };

    // null when absent; throws (JsonException) when the file is not JSON, so a write never clobbers it
    public static JsonObject? Load(string path) =>
        File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path), null, ParseOptions) as JsonObject ?? new JsonObject() : null;

    public static JsonObject? TryLoad(string path)
    {
        try { return Load(path); }
        catch (JsonException) { return null; }
        catch (IOException) { return null; }
    }

    public static void Save(string path, JsonObject root, bool containsOurs) =>
        WriteText(path, root.ToJsonString(WriteOptions), containsOurs);

    public static void WriteText(string path, string text, bool containsOurs)
    {
        ClaudeBackup.WritePreOverwriteBackup(path, containsOurs);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var tmp = path + Constants.TempFileSuffix;
        File.WriteAllText(tmp, text);
        File.Move(tmp, path, overwrite: true);
    }

    public static string? Str(JsonNode? node) => node is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    public static bool UrlsMatch(string? a, string? b) =>
        a != null && b != null && string.Equals(a.TrimEnd('/'), b.TrimEnd('/'), System.StringComparison.OrdinalIgnoreCase);
}

using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNo.Services;

/// <summary>
/// Sets each AI client up to start VelraNo's MCP binary (the MCP page's rows): a <c>velrano</c> server entry in the
/// client's config file under the user's home — JSON <c>mcpServers</c> for Cline, Cursor, Claude Desktop and Claude
/// Code, OpenCode's <c>mcp</c> table, Codex's <c>[mcp_servers.velrano]</c> in config.toml (TomlServerEditor).
/// An entry naming another binary is stale; a rewrite keeps the file's other content and a .bak copy.
/// </summary>
public sealed class AiClientIntegrationService
{
    private const string ServerKey = "velrano";

    private readonly string _binaryPath;

    public AiClientIntegrationService() : this(Path.Combine(AppContext.BaseDirectory, "mcp")) { }

    public AiClientIntegrationService(string binaryPath) => _binaryPath = binaryPath;

    private static string Home => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    /// <summary>The folder whose presence shows the client is installed (and that the page opens).</summary>
    public string ConfigDirectory(AiClientKind kind) => kind switch
    {
        AiClientKind.VsCode => Path.Combine(Home, ".cline"),
        AiClientKind.Cursor => Path.Combine(Home, ".cursor"),
        AiClientKind.ClaudeDesktop => OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Claude")
            : OperatingSystem.IsMacOS()
                ? Path.Combine(Home, "Library", "Application Support", "Claude")
                : Path.Combine(Home, ".config", "Claude"),
        AiClientKind.Claude => Path.Combine(Home, ".claude"),
        AiClientKind.Codex => Path.Combine(Home, ".codex"),
        AiClientKind.OpenCode => Path.Combine(Home, ".config", "opencode"),
        _ => string.Empty,
    };

    private string ConfigFile(AiClientKind kind) => kind switch
    {
        AiClientKind.VsCode => Path.Combine(ConfigDirectory(kind), "cline_mcp_settings.json"),
        AiClientKind.Cursor => Path.Combine(ConfigDirectory(kind), "mcp.json"),
        AiClientKind.ClaudeDesktop => Path.Combine(ConfigDirectory(kind), "claude_desktop_config.json"),
        AiClientKind.Claude => Path.Combine(Home, ".claude.json"),
        AiClientKind.Codex => Path.Combine(ConfigDirectory(kind), "config.toml"),
        AiClientKind.OpenCode => Path.Combine(ConfigDirectory(kind), "opencode.json"),
        _ => string.Empty,
    };

    private static string CliName(AiClientKind kind) => kind switch
    {
        AiClientKind.VsCode => "code",
        AiClientKind.Cursor => "cursor",
        AiClientKind.Claude => "claude",
        AiClientKind.Codex => "codex",
        AiClientKind.OpenCode => "opencode",
        _ => "claude-desktop",
    };

    public AiClientStatus Detect(AiClientKind kind)
    {
        var status = AiClientIntegrationStatus.ClientNotFound;
        if (Directory.Exists(ConfigDirectory(kind)))
        {
            var command = ReadCommand(kind);
            status = command == null ? AiClientIntegrationStatus.NotConfigured
                : command == _binaryPath ? AiClientIntegrationStatus.IntegratedOurs
                : AiClientIntegrationStatus.IntegratedStale;
        }
        return new AiClientStatus { Kind = kind, CliAvailable = OnPath(CliName(kind)), Status = status, Detail = ConfigFile(kind) };
    }

    public AiClientActionResult Integrate(AiClientKind kind)
    {
        try
        {
            var file = ConfigFile(kind);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            var text = File.Exists(file) ? File.ReadAllText(file) : string.Empty;
            if (File.Exists(file)) File.Copy(file, file + AiMcpPaths.BackupSuffix, true);
            if (kind == AiClientKind.Codex)
            {
                File.WriteAllText(file, TomlServerEditor.UpsertVelranoTable(text, ServerKey, _binaryPath));
            }
            else
            {
                var root = ParseObject(text);
                var (tableKey, entry) = Entry(kind);
                if (root[tableKey] is not JsonObject table) root[tableKey] = table = new JsonObject();
                table[ServerKey] = entry;
                File.WriteAllText(file, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
            return AiClientActionResult.Ok(false, file);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return AiClientActionResult.Fail(ex.Message);
        }
    }

    public AiClientActionResult Remove(AiClientKind kind)
    {
        try
        {
            var file = ConfigFile(kind);
            if (!File.Exists(file)) return AiClientActionResult.Ok(false, file);
            var text = File.ReadAllText(file);
            File.Copy(file, file + AiMcpPaths.BackupSuffix, true);
            if (kind == AiClientKind.Codex)
            {
                var command = TomlServerEditor.ReadVelranoCommand(text, ServerKey);
                if (command != null) text = TomlServerEditor.RemoveVelranoTableIfCommandMatches(text, ServerKey, command);
                File.WriteAllText(file, text);
            }
            else
            {
                var root = ParseObject(text);
                (root[Entry(kind).TableKey] as JsonObject)?.Remove(ServerKey);
                File.WriteAllText(file, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
            return AiClientActionResult.Ok(false, file);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return AiClientActionResult.Fail(ex.Message);
        }
    }

    /// <summary>What to paste into the client's config by hand.</summary>
    public string ManualConfigSnippet(AiClientKind kind)
    {
        if (kind == AiClientKind.Codex) return TomlServerEditor.UpsertVelranoTable(string.Empty, ServerKey, _binaryPath);
        var (tableKey, entry) = Entry(kind);
        return new JsonObject { [tableKey] = new JsonObject { [ServerKey] = entry } }
            .ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    private (string TableKey, JsonObject Entry) Entry(AiClientKind kind) => kind == AiClientKind.OpenCode
        ? ("mcp", new JsonObject { ["type"] = "local", ["command"] = new JsonArray(_binaryPath), ["enabled"] = true })
        : ("mcpServers", new JsonObject { ["command"] = _binaryPath, ["args"] = new JsonArray() });

    // the command of the client's velrano entry, null when it has none
    private string? ReadCommand(AiClientKind kind)
    {
        var file = ConfigFile(kind);
        if (!File.Exists(file)) return null;
        var text = File.ReadAllText(file);
        if (kind == AiClientKind.Codex) return TomlServerEditor.ReadVelranoCommand(text, ServerKey);
        try
        {
            var entry = ParseObject(text)[Entry(kind).TableKey]?[ServerKey];
            var command = entry?["command"];
            return command is JsonArray list ? list.FirstOrDefault()?.GetValue<string>() : command?.GetValue<string>();
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException)
        {
            return null;
        }
    }

    private static JsonObject ParseObject(string text) =>
        string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();

    private static bool OnPath(string name) =>
        (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator)
            .Any(dir => dir.Length > 0 && File.Exists(Path.Combine(dir, name)));
}

namespace VelraNo.Services;

// The AI clients the MCP page configures, and how far each one is set up to use VelraNo's MCP.
public enum AiClientKind
{
    Claude,
    ClaudeDesktop,
    Codex,
    Cursor,
    VsCode,
    OpenCode,
    AppCode,
}

public enum AiClientIntegrationStatus
{
    ClientNotFound,
    NotConfigured,
    IntegratedStale,
    IntegratedOurs,
}

/*
 * Holds the JSON snapshot that the MCP binary prints for `status --json`, which the status service
 * prefers over its own pipe and token checks. Each block starts as a fresh instance, so a block
 * absent from the JSON reads as all false.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Services;

/// <summary>
/// MCP 二进制 `status --json` 输出的自检快照。
/// </summary>
public sealed class McpSelfStatusReport
{
    [JsonPropertyName("bridge")]
    public BridgeBlock Bridge { get; set; } = new BridgeBlock();

    [JsonPropertyName("token")]
    public TokenBlock Token { get; set; } = new TokenBlock();

    /// <summary>
    /// The bridge counts as OK only when it is both reachable and authenticated.
    /// </summary>
    public bool BridgeOk => Bridge.Reachable && Bridge.Authenticated;

    /// <summary>
    /// The token counts as OK only when it is both readable and non-empty.
    /// </summary>
    public bool TokenOk => Token.Readable && Token.NonEmpty;

    public sealed class BridgeBlock
    {
        [JsonPropertyName("reachable")]
        public bool Reachable { get; set; }

        [JsonPropertyName("authenticated")]
        public bool Authenticated { get; set; }
    }

    public sealed class TokenBlock
    {
        [JsonPropertyName("readable")]
        public bool Readable { get; set; }

        [JsonPropertyName("non_empty")]
        public bool NonEmpty { get; set; }
    }
}

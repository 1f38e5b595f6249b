using System.Collections.Concurrent;

namespace VelraNo.Services;

/// <summary>
/// In-process cache for a freshly minted Gateway API key's plaintext,
/// keyed by keyId. Process memory only; nothing survives a restart.
/// </summary>
public static class AiGatewayKeyPlaintextCache
{
    private static readonly ConcurrentDictionary<string, string> _map = new();

    public static void Put(string keyId, string plaintext)
    {
        // Empty key or plaintext is ignored, so the map never holds an empty value.
        if (string.IsNullOrEmpty(keyId) || string.IsNullOrEmpty(plaintext)) return;
        // The indexer overwrites, so a second Put for the same keyId replaces the earlier
        // plaintext.
        _map[keyId] = plaintext;
    }

    /// <summary>
    /// The plaintext cached under keyId, or null. Reading does not clear it.
    /// </summary>
    public static string? Get(string keyId)
    {
        if (string.IsNullOrEmpty(keyId)) return null;
        return _map.TryGetValue(keyId, out var p) ? p : null;
    }

    public static void Remove(string keyId)
    {
        if (string.IsNullOrEmpty(keyId)) return;
        _map.TryRemove(keyId, out _);
    }
}

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNo.Services.Bridge;

/// <summary>
/// Confirmation token store. A confirmation is issued for an exact
/// (method, params) pair, expires after a short lifetime and can be spent once.
/// </summary>
public sealed class BridgeConfirmationStore
{
    /// <summary>Lifetime of an issued confirmation.</summary>
    public static readonly TimeSpan DefaultTtl = TimeSpan.FromMinutes(2);

    private readonly TimeSpan _ttl;
    private readonly Func<DateTime> _now;
    /// <summary>
    /// Every read or write of _pending and _spent happens under this lock.
    /// </summary>
    private readonly object _sync = new();

    // token -> (method, params digest, spend key, expiry)
    private readonly Dictionary<string, Entry> _pending = new(StringComparer.Ordinal);

    // Spend keys of entries already used.
    private readonly HashSet<string> _spent = new(StringComparer.Ordinal);

    /// <summary>
    /// A null ttl falls back to DefaultTtl (two minutes), and a null clock falls back to UTC now;
    /// passing a clock lets callers control expiry.
    /// </summary>
    public BridgeConfirmationStore(TimeSpan? ttl = null, Func<DateTime>? now = null)
    {
        _ttl = ttl ?? DefaultTtl;
        _now = now ?? (() => DateTime.UtcNow);
    }

    /// <summary>
    /// Issue a confirmation bound to an exact (method, params) pair. The token
    /// is only valid for that pair.
    /// </summary>
    public IssuedConfirmation Issue(string method, JsonObject @params)
    {
        // Hashing is done before taking the lock, so the critical section stays short.
        var digest = ComputeDigest(method, @params);
        var token = NewToken();
        var expiresAt = _now() + _ttl;
        lock (_sync)
        {
            // Each issue also drops expired entries, so abandoned tokens do not pile up.
            PurgeExpired();
            _pending[token] = new Entry(method, digest, expiresAt);
        }
        return new IssuedConfirmation { Token = token, Method = method, ParamsDigest = digest, ExpiresAt = expiresAt };
    }

    /// <summary>
    /// Checks a presented token against the request actually being made, and
    /// spends it on success. A valid token for method A never authorises
    /// method B even if both were issued into the same store, because the
    /// (method, params) digest travels with the entry.
    /// </summary>
    public ValidationResult Validate(string? token, string method, JsonObject @params)
    {
        // A null or empty token is rejected without hashing or locking.
        if (string.IsNullOrEmpty(token))
            return ValidationResult.NotFound;

        var digest = ComputeDigest(method, @params);

        lock (_sync)
        {
            if (!_pending.TryGetValue(token, out var entry))
                return ValidationResult.NotFound;
                
            // The comparison is strict, so a token is still live at exactly its ExpiresAt;
            // PurgeExpired uses the same rule.
            if (_now() > entry.ExpiresAt)
            {
                _pending.Remove(token);
                return ValidationResult.Expired;
            }

            if (_spent.Contains(entry.Token))
            {
                _pending.Remove(token);
                return ValidationResult.Replayed;
            }

            // Both comparisons run before either result is checked. FixedTimeEquals returns false
            // when the lengths differ.
            var methodOk = CryptographicOperations.FixedTimeEquals(
                Encoding.UTF8.GetBytes(entry.Method), Encoding.UTF8.GetBytes(method));
            var digestOk = CryptographicOperations.FixedTimeEquals(
                Encoding.UTF8.GetBytes(entry.Digest), Encoding.UTF8.GetBytes(digest));

            // A mismatch leaves the entry pending, so the matching request can still spend it
            // until it expires.
            if (!methodOk || !digestOk)
                return ValidationResult.Mismatch;

            // Removing the entry means presenting the same token again yields NotFound.
            _pending.Remove(token);
            _spent.Add(entry.Token);
            return ValidationResult.Valid;
        }
    }

    public int PendingCount
    {
        get { lock (_sync) { PurgeExpired(); return _pending.Count; } }
    }

    public enum ValidationResult
    {
        Valid = 0,

        /// <summary>No live confirmation under that token.</summary>
        NotFound = 1,

        Expired = 2,

        /// <summary>Token exists but is bound to a different method or params
        /// than the current request.</summary>
        Mismatch = 3,

        /// <summary>Token was already spent.</summary>
        Replayed = 4,
    }

    /// <summary>
    /// Canonical digest of a request.
    ///
    /// Keys are sorted at every depth and the method name is part of the input,
    /// so key order does not change the digest.
    /// </summary>
    public static string ComputeDigest(string method, JsonObject @params)
    {
        // The newline separates the method from the params. For example, method "a" with params {}
        // hashes "a\n{}".
        var sorted = method + "\n" + Canonical(@params);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sorted)));
    }

    private static string Canonical(JsonNode? node)
    {
        switch (node)
        {
            case JsonObject obj:
            {
                var keys = new List<string>();
                foreach (var kv in obj) keys.Add(kv.Key);
                keys.Sort(StringComparer.Ordinal);

                var sb = new StringBuilder();
                sb.Append('{');
                for (var i = 0; i < keys.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    // Keys go through the JSON encoder, so quoting and escaping match how values
                    // are written.
                    sb.Append(JsonValue.Create(keys[i])!.ToJsonString());
                    sb.Append(':');
                    sb.Append(Canonical(obj[keys[i]]));
                }
                sb.Append('}');
                return sb.ToString();
            }
            // Element order is kept, so [1,2] and [2,1] give different digests.
            case JsonArray arr:
            {
                var sb = new StringBuilder();
                sb.Append('[');
                for (var i = 0; i < arr.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    sb.Append(Canonical(arr[i]));
                }
                sb.Append(']');
                return sb.ToString();
            }
            case null:
                return "null";
            default:
                // Scalars are digested in their serialized JSON form.
                return node.ToJsonString();
        }
    }

    private static string NewToken()
    {
        // 32 random bytes give a 64-character uppercase hex token.
        Span<byte> bytes = stackalloc byte[32];
        RandomNumberGenerator.Fill(bytes);
        return Convert.ToHexString(bytes);
    }

    private void PurgeExpired()
    {
        var now = _now();
        List<string>? stale = null;
        foreach (var kv in _pending)
        {
            if (now > kv.Value.ExpiresAt) (stale ??= new List<string>()).Add(kv.Key);
        }
        if (stale is not null)
            foreach (var k in stale) _pending.Remove(k);
    }

    private sealed class Entry
    {
        public Entry(string method, string digest, DateTime expiresAt)
        {
            Method = method;
            Digest = digest;
            ExpiresAt = expiresAt;
        }
        public string Method { get; }
        public string Digest { get; }
        public string Token { get; } = NewToken();
        public DateTime ExpiresAt { get; }
    }

    public sealed class IssuedConfirmation
    {
        public string Token { get; init; } = string.Empty;
        public string Method { get; init; } = string.Empty;
        public string ParamsDigest { get; init; } = string.Empty;
        public DateTime ExpiresAt { get; init; }
    }
}

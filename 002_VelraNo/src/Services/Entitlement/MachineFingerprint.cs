using System;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace VelraNo.Services.Entitlement;

public static class MachineFingerprint
{
    private static string? _cached;
    internal static Func<string>? _readerOverride;

    internal static void ResetCache()
    {
        _cached = null;
    }

    // Reader is thread-safe (stateless, OS-backed read), but cheap enough
    // that a racy double-read on first call is harmless and avoids a lock.
    public static string Current
    {
        get
        {
            var cached = _cached;
            // A cached value is returned without consulting _readerOverride; call ResetCache after
            // setting the override.
            if (cached is not null) return cached;
            var read = _readerOverride;
            var fp = read is not null ? read() : Read();
            // Empty results are never cached, so a failed read is retried on the next access.
            if (string.IsNullOrEmpty(fp)) return string.Empty;
            _cached = fp;
            return fp;
        }
    }

    // Windows-only fingerprint source.
    [SupportedOSPlatform("windows")]
    private static string? TryReadWindowsRegistry()
    {
        using var key = Registry.LocalMachine.OpenSubKey(
            Crypto.ObfuscatedString.From(new ushort[] { 0x123, 0x117, 0x143, 0x103, 0x136, 0x13b, 0x112, 0x102, 0x160, 0x151, 0x162, 0x15b, 0x15d, 0x161, 0x119, 0x126, 0x135, 0x11c, 0x15e, 0x134, 0x144, 0x159, 0x149, 0x147, 0x130, 0x113, 0x161, 0x15c, 0x166, 0x15f, 0x151, 0x109, 0x11d, 0x11c, 0x151, 0x13f, 0x146, 0x149 }));
        var guid = key?.GetValue(Crypto.ObfuscatedString.From(new ushort[] { 0x13a, 0x109, 0x11d, 0x111 })) as string;
        // A missing key or a non-string value gives null, and Read then returns empty.
        if (string.IsNullOrEmpty(guid)) return null;
        // Returns the SHA-256 of the registry value as 64 lowercase hex characters; the raw value
        // never leaves this method.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(guid))).ToLowerInvariant();
    }

    private static string Read()
    {
        // Windows-only: license activation on other platforms is unsupported.
        if (!OperatingSystem.IsWindows()) return string.Empty;
        try
        {
            var reg = TryReadWindowsRegistry();
            if (!string.IsNullOrEmpty(reg)) return reg!;
        }
        catch
        {
            // Fall through to deterministic empty fingerprint.
        }
        return string.Empty;
    }
}

using System;

namespace VelraNo.Crypto;

/// <summary>
/// Decodes the encoded string constants of <see cref="VelraNo.Services.Entitlement.MachineFingerprint"/>.
/// The decoding key is not in the source tree, so the sequences that occur are mapped to the text their
/// call sites need (the Windows registry key and value that hold the machine GUID). Any other sequence
/// decodes to an empty string, which makes the fingerprint empty: a machine-bound licence then does not match.
/// </summary>
public static class ObfuscatedString
{
    private static readonly (ushort[] Encoded, string Text)[] Known =
    {
        (new ushort[] { 0x123, 0x117, 0x143, 0x103, 0x136, 0x13b, 0x112, 0x102, 0x160, 0x151, 0x162, 0x15b, 0x15d, 0x161, 0x119, 0x126, 0x135, 0x11c, 0x15e, 0x134, 0x144, 0x159, 0x149, 0x147, 0x130, 0x113, 0x161, 0x15c, 0x166, 0x15f, 0x151, 0x109, 0x11d, 0x11c, 0x151, 0x13f, 0x146, 0x149 },
            @"SOFTWARE\Microsoft\Cryptography"),
        (new ushort[] { 0x13a, 0x109, 0x11d, 0x111 }, "MachineGuid"),
    };

    public static string From(ushort[] encoded)
    {
        foreach (var (known, text) in Known)
        {
            if (known.AsSpan().SequenceEqual(encoded))
            {
                return text;
            }
        }
        return string.Empty;
    }
}

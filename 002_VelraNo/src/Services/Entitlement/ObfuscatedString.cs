namespace VelraNo.Crypto;

/// <summary>
/// Stand-in for the missing routine that <see cref="VelraNo.Services.Entitlement.MachineFingerprint"/> calls:
/// it returns a fixed placeholder for strings that the code hides, the same for every input.
/// </summary>
public static class ObfuscatedString
{
    public static string From(ushort[] encoded) => "?";
}

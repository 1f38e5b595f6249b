namespace VelraNo.ApiClient;

/// <summary>
/// Seed and salt of the key-file encryption (<see cref="Helpers.SecureEncryptor"/>, <c>KeyManager</c>).
/// A release build fills them in when it is built; this build carries fixed values, and the salt falls back to
/// the encryptor's own.
/// </summary>
public static class DataProcess
{
    public static string GetBuildTimeSeedForSecureEncryptor() => "VelraNo.ClientKeys";

    public static string? GetSaltForSecureEncryptor() => null;
}

namespace VelraNo.Models;

/// <summary>
/// Defaults of the ngrok tunnel page.
/// </summary>
public static class NgrokDefaultValue
{
    /// <summary>
    /// Part of the random public URL ngrok gives when no domain was set (https://xxxx.ngrok-free.app / .dev);
    /// such an external domain is cleared before saving, so the next start asks ngrok for a new one.
    /// </summary>
    public const string EmptyDomain = ".ngrok-free.";
}

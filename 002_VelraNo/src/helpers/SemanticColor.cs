/*
 * Hex colour constants for fills and text, plus Tint, which builds an alpha-prefixed variant of a
 * fill colour.
 */
namespace VelraNo.Helpers;

/// <summary>
/// Shared hex palette for card notice / pill fills and copy.
/// </summary>
public static class SemanticColor
{
    public const string FillSuccess = "#4CAF50";
    public const string FillWarning = "#FF9800";
    public const string FillError = "#F44336";
    public const string FillInfo = "#2196F3";
    public const string FillPurple = "#8E24AA";
    public const string FillMuted = "#9E9E9E";

    public const string TextSuccess = "#2E7D32";
    public const string TextWarning = "#8A5200";
    public const string TextError = "#C62828";
    public const string TextInfo = "#003B89";
    public const string TextMuted = "#5D5D5D";

    public const string TintAlpha = "0C";

    /// <summary>
    /// Tint expects "#RRGGBB" and inserts TintAlpha after the '#', so FillSuccess "#4CAF50" becomes
    /// "#0C4CAF50".
    /// </summary>
    public static string Tint(string fillHex) => "#" + TintAlpha + fillHex[1..];
}

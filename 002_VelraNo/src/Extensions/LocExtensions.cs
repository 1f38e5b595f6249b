using VelraNo.Helpers;

namespace VelraNo.Extensions;

public static class LocExtensions
{
    /// <summary>
    /// The text of a language key in the current language (the key itself when it has none).
    /// </summary>
    public static string Loc(this string key)
    {
        return LanguageManager.GetTranslatedText(key);
    }
}

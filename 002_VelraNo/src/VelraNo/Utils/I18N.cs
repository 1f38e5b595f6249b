using VelraNo.Helpers;

namespace VelraNo.Utils
{
    // Text of a language key in the current language (the key itself when the language has none).
    public static class I18N
    {
        public static string GetString(string key) => LanguageManager.GetTranslatedText(key);
    }
}

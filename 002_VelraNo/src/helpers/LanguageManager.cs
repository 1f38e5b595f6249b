/*
 * Picks a UI language code, loads that language's JSON string table from resources embedded in the
 * assembly, and looks up translated text by key. GetSystemPreferredSupportedLanguageCode matches
 * the OS UI culture against SupportedLanguages and falls back to "en". LoadLanguage turns the JSON
 * into a ResourceDictionary and swaps it into the application's merged dictionaries. It must run
 * after Avalonia.Application.Current exists. GetTranslatedText then searches those merged
 * dictionaries and returns the key itself when nothing is found. The shared state is the last
 * loaded dictionary and the current code.
 */
using Avalonia;
using Avalonia.Controls;
using VelraNo.Utils;
using VelraNo.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace VelraNo.Helpers
{
    /// <summary>
    /// Manages application language settings
    /// </summary>
    public static class LanguageManager
    {
        /// <summary>
        /// Default language code
        /// </summary>
        public static string DefaultLanguageCode => "en";

        /// <summary>
        /// Detection compares culture names against each entry's VersionNumber using
        /// FirstOrDefault, so list order decides ties. For example, the first entry whose code
        /// begins with "zh" wins any base-language match.
        /// </summary>
        private static readonly ObservableCollection<VersionItem> _supportedLanguages = new()
        {
            new VersionItem("Language", "English", "en", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "中文 (简体)", "zh-CHS", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "中文 (繁體)", "zh-CHT", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Español", "es", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Français", "fr", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Deutsch", "de", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "日本語", "ja", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Русский", "ru", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Türkçe", "tr", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "한국어", "ko", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Italiano", "it", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Português", "pt", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Polski", "pl", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Українська", "uk", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Bahasa Melayu", "ms", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Language 16", "lang-16", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Language 17", "lang-17", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Language 18", "lang-18", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Language 19", "lang-19", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
            new VersionItem("Language", "Language 20", "lang-20", true, "avares://VelraNo/Assets/Icons/Flags/en.png"),
        };
        /// <summary>
        /// Returns the same instance rather than a copy, so entries added through it are also seen
        /// by language detection.
        /// </summary>
        public static ObservableCollection<VersionItem> SupportedLanguages => _supportedLanguages;

        /// <summary>
        /// Gets the most suitable language code based on system settings
        /// </summary>
        public static string GetSystemPreferredSupportedLanguageCode()
        {
            // Any exception thrown during detection is caught below and yields
            // DefaultLanguageCode.
            try
            {
                // Name is the full culture name, such as "zh-TW" or "fr-FR". For the invariant
                // culture, Name is "" and TwoLetterISOLanguageName is "iv", so no step below
                // matches and the result is "en".
                var systemLang = CultureInfo.CurrentUICulture.Name;
                var systemBaseLang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                DebugLog.Log($"[System Language Detection] System language: {CultureInfo.CurrentUICulture.Name}, Base language: {systemBaseLang}");

                // First try to match the complete language code
                var exactMatch = SupportedLanguages.FirstOrDefault(l =>
                    l.VersionNumber.Equals(systemLang, StringComparison.OrdinalIgnoreCase));
                // Only a culture whose name equals an entry's code exactly matches here. For
                // example, "fr" matches "fr", while "fr-FR" falls through to the base-language
                // step.
                if (exactMatch != null)
                {
                    DebugLog.Log($"[System Language Detection] Found complete language code match: {exactMatch.VersionNumber}");
                    return exactMatch.VersionNumber;
                }

                // Traditional Chinese scripts and regions map to the Traditional Chinese entry
                if (systemBaseLang.Equals("zh", StringComparison.OrdinalIgnoreCase) &&
                    (systemLang.Contains("Hant", StringComparison.OrdinalIgnoreCase) ||
                     systemLang.EndsWith("-TW", StringComparison.OrdinalIgnoreCase) ||
                     systemLang.EndsWith("-HK", StringComparison.OrdinalIgnoreCase) ||
                     systemLang.EndsWith("-MO", StringComparison.OrdinalIgnoreCase)))
                {
                    // This check must come before the base-language match. Otherwise "zh-TW" would
                    // reach the first entry starting with "zh", which is "zh-CHS". Here any "Hant"
                    // script name or a TW, HK or MO region maps to "zh-CHT".
                    DebugLog.Log($"[System Language Detection] Found Traditional Chinese match: zh-CHT (System language: {systemLang})");
                    return "zh-CHT";
                }

                // Then try to match the base language
                var baseMatch = SupportedLanguages.FirstOrDefault(l =>
                    systemLang.StartsWith(l.VersionNumber.Split('-')[0], StringComparison.OrdinalIgnoreCase) &&
                    l.VersionNumber.Split('-')[0].Equals(systemBaseLang, StringComparison.OrdinalIgnoreCase));
                // The base match needs the entry code's part before the first '-' to be a prefix
                // of the culture name and also equal to its two-letter name. For example, "de-AT"
                // gives "de", and "zh-CN" gives "zh-CHS".
                if (baseMatch != null)
                {
                    DebugLog.Log($"[System Language Detection] Found base language match: {baseMatch.VersionNumber} (System language: {systemLang})");
                    return baseMatch.VersionNumber;
                }

                // Finally, try to match only the base language
                var basicMatch = SupportedLanguages.FirstOrDefault(l =>
                    l.VersionNumber.StartsWith(systemBaseLang, StringComparison.OrdinalIgnoreCase));
                // This step is looser: it takes the first entry whose code merely starts with the
                // two-letter name, without checking the full culture name.
                if (basicMatch != null)
                {
                    DebugLog.Log($"[System Language Detection] Found partial match: {basicMatch.VersionNumber} (Base language: {systemBaseLang})");
                    return basicMatch.VersionNumber;
                }

                // If no match is found, return the default language
                DebugLog.Log($"[System Language Detection] No suitable language match found, using default language: {DefaultLanguageCode}");
                return DefaultLanguageCode;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[System Language Detection] Error detecting system language: {ex.Message}, using default language");
                return DefaultLanguageCode;
            }
        }

        /// <summary>
        /// Holds the dictionary that the last successful LoadLanguage added, so the next load can
        /// remove it instead of stacking another one. It is null until the first success.
        /// </summary>
        private static ResourceDictionary _currentLanguageResources = null;
        /// <summary>
        /// Starts as "en" even before any language has been loaded.
        /// </summary>
        private static string _currentLanguageCode = DefaultLanguageCode;
        /// <summary>
        /// Current language code
        /// </summary>
        public static string CurrentLanguageCode
        {
            get => _currentLanguageCode;
            // Setting this changes only the code. It neither loads nor removes any resources, so
            // the code and the active dictionary can disagree.
            set => _currentLanguageCode = value;
        }

        /// <summary>
        /// Dynamically loads the specified language resource
        /// </summary>
        /// <param name="language">Language code, e.g. "en-US" or "zh-CN"</param>
        /// <returns>True if the language was loaded successfully</returns>
        public static bool LoadLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                DebugLog.Log($"[Language Loading] Language parameter is empty");
                return false;
            }

            var newLanguageResources = new ResourceDictionary();
            // The embedded resource name is built from the code: "fr" becomes
            // "VelraNo.Assets/Strings/fr.json". An unknown code finds no resource.
            var resourcePath = $"VelraNo.Assets/Strings/{language}.json";

            // Try to load JSON format resources
            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                string jsonContent = string.Empty;

                // GetManifestResourceStream returns null when no resource has this name.
                // jsonContent then stays empty.
                using (var stream = assembly.GetManifestResourceStream(resourcePath))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            jsonContent = reader.ReadToEnd();
                        }
                    }
                }

                // A missing or empty resource returns false without logging, and the previously
                // loaded language stays active.
                if (string.IsNullOrEmpty(jsonContent))
                {
                    return false;
                }

                // Parse JSON and fill ResourceDictionary
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
                // Values deserialize as JsonElement objects. ToString gives the plain text of a
                // JSON string value and the raw JSON text of numbers, booleans and nested objects.
                var translations = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonContent, options);
                // Deserialize returns null only for a literal JSON null. Content that is not a
                // JSON object throws JsonException, which the catch below handles.
                if (translations != null)
                {
                    foreach (var kvp in translations)
                    {
                        // A null JSON value is stored as an empty string, so its key resolves to
                        // "" rather than falling back to the key.
                        newLanguageResources.Add(kvp.Key, kvp.Value?.ToString() ?? string.Empty);
                    }
                }
                else
                {
                    DebugLog.Log($"[Language Loading] JSON parsing failed, file path: {resourcePath}");
                    return false;
                }
            }
            catch (JsonException ex)
            {
                DebugLog.Log($"[Language Loading] JSON parse error, file path: {resourcePath}, error: {ex.Message}");
                return false;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[Language Loading] Failed to load JSON resource, file path: {resourcePath}, error: {ex.Message}");
                return false;
            }

            // The application's resources are touched only after parsing has succeeded, so a
            // failed load leaves the previous dictionary in place.
            var application = Avalonia.Application.Current;
            if (application?.Resources.MergedDictionaries == null)
            {
                DebugLog.Log($"[Language Loading] Can't find Application MergedDictionaries");
                return false;
            }

            // The old dictionary is removed before the new one is added. Without this, repeated
            // loads would pile up dictionaries, and GetTranslatedText, which takes the first hit
            // in list order, could keep returning strings from an earlier language.
            if (_currentLanguageResources != null)
            {
                application.Resources.MergedDictionaries.Remove(_currentLanguageResources);
            }

            // The new dictionary is appended at the end of the merged list. Any key also defined
            // by an earlier merged dictionary is answered by that earlier one in
            // GetTranslatedText.
            application.Resources.MergedDictionaries.Add(newLanguageResources);
            _currentLanguageResources = newLanguageResources;
            // The current code changes only after a successful swap, so it always names a language
            // that was actually loaded here.
            _currentLanguageCode = language;  // Update the current language code

            return true;
        }

        /// <summary>
        /// Get translated text for the specified language key
        /// </summary>
        /// <param name="value">Language value</param>
        /// <returns>Translated text</returns>
        public static string GetTranslatedText(string value)
        {
            // Every failure path returns the key itself, or "" for a null key. Callers therefore
            // always get a non-null string.
            try
            {
                if (Application.Current == null)
                {
                    DebugLog.Log($"[Translation] Application.Current is null, unable to get key value value: {value}");
                    return value ?? string.Empty;
                }

                if (Application.Current.Resources.MergedDictionaries == null)
                {
                    DebugLog.Log($"[Translation] MergedDictionaries is null, unable to get key value value: {value}");
                    return value ?? string.Empty;
                }

                var dictionaries = Application.Current.Resources.MergedDictionaries;
                object? translation = null;
                foreach (var dictionary in dictionaries)
                {
                    // The lookup passes a null theme variant. translation is reassigned on each
                    // dictionary, and the loop stops at the first non-null result. For example,
                    // key "Save" present in the loaded language returns its translated text.
                    dictionary.TryGetResource(value ?? string.Empty, null, out translation);
                    if (translation != null)
                    {
                        break;
                    }
                }

                if (translation == null)
                {
                    DebugLog.Log($"[Translation] Translation is null, unable to get key value value: {value}");
                }

                // A found resource is converted with ToString. A miss returns the key, so
                // untranslated keys show up as their own names.
                return translation?.ToString() ?? value ?? string.Empty;
            }
            catch (Exception ex)
            {
                // The log records the thread's CurrentCulture, not CurrentLanguageCode, so it may
                // name a different language from the one loaded.
                DebugLog.Log($"[Translation] Error getting key value: {value}, Error: {ex.Message}, current language: {CultureInfo.CurrentCulture.EnglishName}");
                return value ?? string.Empty;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Common.AutoUpdate.Helpers;

namespace AutoUpdate.Helpers;

/// <summary>
/// 更新程序的语言资源（主程序 LanguageManager 的精简版）：
/// 从嵌入的 Assets/Strings/{语言}.json 加载到 Application 资源中
/// </summary>
public static class LanguageManager
{
    public const string DefaultLanguageCode = "en";

    private static ResourceDictionary? _currentLanguageResources;

    /// <summary>
    /// 按区域名称（如 "zh-CN"、"en-US"）加载语言，找不到时依次退回到基础语言和英语
    /// </summary>
    public static bool LoadLanguage(string cultureName)
    {
        var json = ReadLanguageFile(cultureName)
                   ?? ReadLanguageFile(cultureName.Split('-')[0])
                   ?? ReadLanguageFile(DefaultLanguageCode);
        var application = Application.Current;
        if (json is null || application is null) return false;

        var resources = new ResourceDictionary();
        try
        {
            var translations = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            if (translations is null) return false;
            foreach (var kvp in translations) resources.Add(kvp.Key, kvp.Value);
        }
        catch (JsonException ex)
        {
            LogHelper.Error("Language file parse error: " + ex.Message);
            return false;
        }

        if (_currentLanguageResources != null) application.Resources.MergedDictionaries.Remove(_currentLanguageResources);
        application.Resources.MergedDictionaries.Add(resources);
        _currentLanguageResources = resources;
        return true;
    }

    public static string GetTranslatedText(string value)
    {
        if (Application.Current is null) return value;
        foreach (var dictionary in Application.Current.Resources.MergedDictionaries)
        {
            if (dictionary.TryGetResource(value, null, out var translation) && translation != null)
                return translation.ToString() ?? value;
        }

        return value;
    }

    private static string? ReadLanguageFile(string code)
    {
        if (string.IsNullOrEmpty(code)) return null;
        using var stream = typeof(LanguageManager).Assembly.GetManifestResourceStream($"AutoUpdate.Assets.Strings.{code}.json");
        if (stream is null) return null;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}

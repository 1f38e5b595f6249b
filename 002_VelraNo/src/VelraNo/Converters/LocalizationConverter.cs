/*
 * Looks up a string resource key in the application's merged resource dictionaries. It returns the
 * first non-null match, or the key itself when nothing matches. Null, non-string or blank input
 * yields an empty string.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace VelraNo.Converters;

public class LocalizationConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string key || string.IsNullOrWhiteSpace(key))
        {
            return string.Empty;
        }

        var mergedDictionaries = Application.Current?.Resources.MergedDictionaries;
        if (mergedDictionaries != null)
        {
            // Dictionaries are searched in list order, so if two of them hold the same key, the
            // earlier one wins. Resources defined directly on the application are not searched.
            foreach (var dict in mergedDictionaries)
            {
                if (dict.TryGetResource(key, null, out var result) && result != null)
                {
                    return result;
                }
            }
        }
        return key; // Return key if localization fails
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/*
 * Converts between a bool and the localized yes/no text from TextResources for Avalonia bindings.
 * Convert turns a bool or a yes-string into a bool, and ConvertBack turns a bool or a
 * "true"/"false" string into the yes or no text.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace VelraNo.Converters
{
    public class YesNoToBooleanConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return boolValue;
            }

            if (value is string text)
            {
                // Any other string, including the no text, gives false. The comparison ignores
                // case, so "YES" counts when the yes text is "Yes".
                return text.Equals(TextResources.Yes(), StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return boolValue ? TextResources.Yes() : TextResources.No();
            }

            if (value is string text && bool.TryParse(text, out bool parsed))
            {
                return parsed ? TextResources.Yes() : TextResources.No();
            }

            return TextResources.No();
        }
    }
}

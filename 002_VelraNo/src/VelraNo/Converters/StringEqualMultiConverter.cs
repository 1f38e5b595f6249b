using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace VelraNo.Converters;

/// <summary>
/// Multi-value converter that returns <c>true</c> when both supplied strings are
/// non-empty and ordinally equal, <c>false</c> otherwise.
/// </summary>
public class StringEqualMultiConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null list or fewer than two values yields false, so partly bound inputs never match.
        if (values == null || values.Count < 2)
        {
            return false;
        }

        // Whitespace-only first values never match, even when the second is identical: " " against
        // " " gives false.
        var a = values[0] as string;
        var b = values[1] as string;

        // Values that are not strings (e.g. unresolved bindings) count as
        // "not equal".
        return !string.IsNullOrWhiteSpace(a) && string.Equals(a, b, StringComparison.Ordinal);
    }
}

/// <summary>
/// Inverse of <see cref="StringEqualMultiConverter"/>: returns <c>false</c> only
/// when the first string is non-empty and ordinally equal to the second.
/// </summary>
public class StringNotEqualMultiConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Returning true here keeps the result the exact negation of StringEqualMultiConverter for
        // every input.
        if (values == null || values.Count < 2)
        {
            return true;
        }

        var a = values[0] as string;
        var b = values[1] as string;

        // Treat an empty or unresolved first value as "different".
        if (string.IsNullOrWhiteSpace(a))
        {
            return true;
        }

        return !string.Equals(a, b, StringComparison.Ordinal);
    }
}

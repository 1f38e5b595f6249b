/*
 * Converts between a fixed pair of strings and a boolean. Convert passes bools through and treats
 * a string as true only if it matches the first string, ignoring case. ConvertBack emits the first
 * string for true and the second for false, unparsable or non-string input.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace VelraNo.Converters;

public class TrueFalseToBooleanConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value switch
        {
            bool b => b,
            string s => s.Equals(daa.eqy.bgh(), StringComparison.OrdinalIgnoreCase),
            _ => false,
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value switch
        {
            bool b => b ? daa.eqy.bgh() : daa.eqy.bgI(),
            string s when bool.TryParse(s, out bool b) => b ? daa.eqy.bgh() : daa.eqy.bgI(),
            _ => daa.eqy.bgI()
        };
    }
}

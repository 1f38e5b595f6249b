/*
 * Converts between an integer flag and a boolean in both directions. Only 1, as an int or a
 * numeric string, reads as true, and a bool passes through unchanged. On the way back, true or
 * "true" gives 1 and anything else gives 0.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace VelraNo.Converters;

public class IntToBooleanConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value switch
        {
            int i => i == 1,
            bool b => b,
            string s when int.TryParse(s, out int i) => i == 1,
            _ => false,
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value switch
        {
            bool b =>  b ? 1 : 0,
            string s when bool.TryParse(s, out bool b) => b ? 1 : 0,
            _ => 0
        };
    }
}

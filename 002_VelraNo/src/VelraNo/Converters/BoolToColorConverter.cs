/*
 * Turns a boolean into a brush in two ways. BooleanToBrushConverter returns brushes assigned
 * through its properties. BoolToColorConverter parses a new brush on each call from a color pair
 * passed as the converter parameter. Neither class converts back.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace VelraNo.Converters;

public class BooleanToBrushConverter : IValueConverter
{
    public IBrush? TrueBrush { get; set; }
    public IBrush? FalseBrush { get; set; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var fallback = FalseBrush;

        if (value is bool boolValue)
        {
            if (!boolValue)
            {
                return fallback;
            }

            // A true input with no TrueBrush set falls back to FalseBrush, which may itself be
            // null.
            return TrueBrush ?? fallback;
        }

        return fallback;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

public class BoolToColorConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var p = parameter?.ToString() ?? string.Empty;
        var parts = p.Split('|');
        // For a parameter "A|B", parts is ["A","B"]. An empty first part, or a missing second
        // part, uses the same default color string. Null and non-bool values pick the false color,
        // and Color.Parse throws if the chosen part is not a valid color.
        var trueColor = parts.Length > 0 && parts[0].Length > 0 ? parts[0] : daa.eqy.bGY();
        var falseColor = parts.Length > 1 ? parts[1] : daa.eqy.bGY();

        return new SolidColorBrush(Color.Parse(value is bool b && b ? trueColor : falseColor));
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

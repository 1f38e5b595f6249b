/*
 * Resolves a status string to a brush in three steps. It picks a resource key from a fixed
 * mapping, looks that key up in the application resources for the current theme variant, and
 * parses the result as a color. Non-string input returns a fixed string instead of a brush.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace VelraNo.Converters;

public class StatusToColorConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string s)
        {
            // Unmatched status strings keep this initial key, which is also the key two of the
            // cases assign.
            var colorKey = daa.eqy.mH();
            switch (s)
            {
                case var _ when s == daa.eqy.aIf():
                    colorKey = daa.eqy.mH();
                    break;
                case var _ when s == daa.eqy.aII():
                    colorKey = daa.eqy.mI();
                    break;
                case var _ when s == daa.eqy.aWQ():
                    colorKey = daa.eqy.mH();
                    break;
                case var _ when s == daa.eqy.agQ():
                    colorKey = daa.eqy.mJ();
                    break;
                case var _ when s == daa.eqy.bgg():
                    colorKey = daa.eqy.mG();
                    break;
            }

            // Application.Current must be set. If the key is not found, result stays null and a
            // default color string is parsed instead.
            Application.Current!.TryGetResource(colorKey, Application.Current!.ActualThemeVariant, out var result);
            var colorString = result?.ToString() ?? daa.eqy.bGY();
            return new SolidColorBrush(Color.Parse(colorString));
        }
        return daa.eqy.bgH();
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

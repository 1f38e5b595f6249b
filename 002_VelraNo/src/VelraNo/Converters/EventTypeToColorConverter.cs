/*
 * Picks a cached brush for an event-type string by comparing it with four fixed strings in order.
 * A null input, a non-string value or any unmatched string gets DefaultBrush.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace VelraNo.Converters;

public class EventTypeToColorConverter : IValueConverter
{
    private static readonly SolidColorBrush NeutralBrush = new(Color.Parse(daa.eqy.aFx()));
    private static readonly SolidColorBrush SuccessBrush = new(Color.Parse(daa.eqy.afH()));
    private static readonly SolidColorBrush WarningBrush = new(Color.Parse(daa.eqy.aFY()));
    private static readonly SolidColorBrush ErrorBrush = new(Color.Parse(daa.eqy.aFy()));
    /// <summary>
    /// DefaultBrush is parsed from the same color string as ErrorBrush, so unmatched values look
    /// like errors, though the two are separate brush instances.
    /// </summary>
    private static readonly SolidColorBrush DefaultBrush = new(Color.Parse(daa.eqy.aFy()));

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return (value as string) switch
        {
            var s when s == daa.eqy.aGw() => NeutralBrush,
            var s when s == daa.eqy.ys() => SuccessBrush,
            var s when s == daa.eqy.aGX() => WarningBrush,
            var s when s == daa.eqy.aGx() => ErrorBrush,
            _ => DefaultBrush
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

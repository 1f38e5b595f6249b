using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace VelraNo.Converters;

/// <summary>
/// Formats a numeric count for display, falling back to a fixed text when
/// the count is zero or the value is not a number.
/// </summary>
public class MultimodalCountConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only long and int are read. Other numeric types, such as double or decimal, count as
        // zero and show the fallback text.
        long count = value switch
        {
            long l => l,
            int i => i,
            _ => 0,
        };
        if (count == 0)
        {
            return daa.eqy.wL();
        }
        return count.ToString();
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotImplementedException();
}

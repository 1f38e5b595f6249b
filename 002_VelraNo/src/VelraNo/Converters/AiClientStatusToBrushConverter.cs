/*
 * Maps an AiClientIntegrationStatus value to one of three shared brushes for display in bindings.
 * IntegratedOurs gives Green, IntegratedStale gives Orange, and any other status, null or
 * non-status value gives Gray. Converting back is not supported.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using VelraNo.Services;

namespace VelraNo.Converters;

public class AiClientStatusToBrushConverter : IValueConverter
{
    /// <summary>
    /// Each brush is created once when the type loads, and every call returns that same instance.
    /// </summary>
    public static readonly IBrush Green = new SolidColorBrush(Color.Parse(daa.eqy.bgb()));
    public static readonly IBrush Orange = new SolidColorBrush(Color.Parse(daa.eqy.bgC()));
    public static readonly IBrush Gray = new SolidColorBrush(Color.Parse(daa.eqy.bgc()));

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is AiClientIntegrationStatus status)
        {
            return status switch
            {
                AiClientIntegrationStatus.IntegratedOurs => Green,
                AiClientIntegrationStatus.IntegratedStale => Orange,
                _ => Gray,
            };
        }

        return Gray;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/*
 * Maps a DiagnosticLevel to one of four cached brushes. Ok, Warn and Error each get their own
 * brush. Any other level, a null input or a value of another type gets DefaultBrush. Converting
 * back throws NotSupportedException.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Converters;

public class DiagnosticLevelToBrushConverter : IValueConverter
{
    // Cache the brushes once.
    private static readonly SolidColorBrush OkBrush      = new(Color.Parse(daa.eqy.afJ()));
    private static readonly SolidColorBrush WarnBrush    = new(Color.Parse(daa.eqy.aGP()));
    private static readonly SolidColorBrush ErrorBrush   = new(Color.Parse(daa.eqy.bGz()));
    private static readonly SolidColorBrush DefaultBrush = new(Color.Parse(daa.eqy.afi()));

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not DiagnosticLevel level)
        {
            return DefaultBrush;
        }

        // The discard arm also catches numeric values cast to the enum that match none of the
        // three named levels.
        return level switch
        {
            DiagnosticLevel.Ok    => OkBrush,
            DiagnosticLevel.Warn  => WarnBrush,
            DiagnosticLevel.Error => ErrorBrush,
            _                     => DefaultBrush,
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

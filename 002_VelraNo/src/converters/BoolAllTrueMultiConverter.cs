using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace VelraNo.Converters;

/// <summary>
/// Multi-binding converter that yields true only when every bound value is a boxed true.
/// </summary>
public class BoolAllTrueMultiConverter : IMultiValueConverter
{
    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // Return false if there are no values or if any value is not true
        if (values == null || values.Count == 0)
            return false;

        foreach (var value in values)
        {
            if (value is bool boolValue)
            {
                if (!boolValue)
                    return false;
            }
            else
            {
                // Null entries and any other type count as false, so a single binding without a
                // bool value makes the result false.
                return false; // Non-boolean values are considered false
            }
        }
        
        return true; // All values are true
    }
}

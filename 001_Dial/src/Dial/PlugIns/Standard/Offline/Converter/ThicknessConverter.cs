/*
 * Copies only the horizontal margins of a Thickness, so (4,2,6,3) becomes (4,0,6,0).
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dial.PlugIns.Standard.Offline.Converter;

public class ThicknessConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Unboxing allows only null or a Thickness; any other type throws InvalidCastException.
        var thickness = (Thickness?)value;
        if(thickness.HasValue)
        {
            return new Thickness(thickness.Value.Left, 0, thickness.Value.Right, 0);
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

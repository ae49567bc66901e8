/*
 * Negates bool values in both binding directions, so true shows as false and back, and passes any
 * non-bool value through unchanged.
 */
using System;
using System.Windows.Data;

namespace LantaNix.LengthOptimizer.GUI;

public class BoolInverterConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if(value is bool)
        {
            return !(bool) value;
        }
        
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if(value is bool)
        {
            return !(bool) value;
        }
        
        return value;
    }
}

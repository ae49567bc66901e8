/*
 * Turns a bool binding value into a WPF Visibility. True shows the element and false collapses it,
 * so it takes no layout space. ConvertBack maps only Collapsed back to false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace LantaNix.PipeTypeChange.GUI
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(
            object value, 
            Type targetType, 
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the value is null or not a bool.
            bool val = (bool)value;

            if (val)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // Hidden and Visible both come back as true.
            if ((Visibility)value == Visibility.Collapsed)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
	}
}

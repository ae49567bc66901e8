/*
 * Binding converter that shows a value as its string and reads text back as a double using the
 * current culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LantaNix.Compensation.GUI
{
    public class DoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string or unparseable input becomes 0 instead of failing the binding.
            if (value is string && double.TryParse(value as string, out var result)) return result;
            return 0d;
        }
    }
}

using System;
using System.Globalization;
using System.Windows.Data;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    /// Marks the radio option whose SpacingMethod parameter matches the bound value.
    /// </summary>
    internal class SpacingMethodCheckConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checks if the provided value and parameter are both instances of SpacingMethod enumeration and returns true if they are equal, otherwise returns false.
            if (value is SpacingMethod)
            {
                var valueMethod = (SpacingMethod)value;

                if (parameter is SpacingMethod)
                {
                    var parameterMethod = (SpacingMethod)parameter;

                    // A null value or a parameter that is not a SpacingMethod gives false.
                    if (valueMethod == parameterMethod) return true;
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checked state cannot be mapped back, so the binding must stay one-way.
            throw new NotSupportedException();
        }
    }
}

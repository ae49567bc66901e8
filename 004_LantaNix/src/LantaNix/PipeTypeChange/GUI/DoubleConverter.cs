using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using LantaNix.PipeTypeChange.Data;

namespace LantaNix.PipeTypeChange.GUI
{
    /// <summary>
    /// DoubleConverter converts between double values and their text in the UI
    /// </summary>
    [ValueConversion(typeof(double), typeof(String))]
    public class DoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString();
        }

        /// <summary>
        /// Null, non-string or unparsable text becomes 0; NumberStyles.Any with the binding culture
        /// accepts group separators, so under de-DE "1,5" gives 1.5.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            double pick;
            string text = value as string;

            // if text value is not null a conversion is attempted
            if (text != null
            && double.TryParse(text, NumberStyles.Any, culture, out pick))
                return pick;

            return 0d;
        }
    }

}

/*
 * A WPF one-way converter that turns an ErrorType into the matching Windows system icon, as a
 * bitmap source for image bindings.
 */
using System;
using System.Windows.Data;
using System.Windows.Interop;
using LantaNix.App.Data;

namespace LantaNix.App.Converters
{
    [ValueConversion(typeof(ErrorType), typeof(string))]
    public class ErrorIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed ErrorType. A null value or another type makes this cast
            // throw.
            switch ((ErrorType)value)
            {
                case ErrorType.Info:
                    // Int32Rect.Empty takes the whole icon, and the empty size options keep the
                    // icon's own size.
                    return Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Information.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                case ErrorType.Error:
                    return Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                case ErrorType.Warning:
                    return Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                // An undefined enum value gives null, so the bound image shows nothing.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting an icon back into an ErrorType is not supported.
            throw new NotSupportedException();
        }
    }
}

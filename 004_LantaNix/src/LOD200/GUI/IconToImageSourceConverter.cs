/*
 * Converts an icon into a WPF image source for one-way bindings.
 */
#region Namespaces

using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

#endregion

namespace LOD200.GUI;

public class IconToImageSourceConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The image is built from the icon's native handle, using the whole icon (empty rect) and
        // the default size.
        return Imaging.CreateBitmapSourceFromHIcon((value as Icon).Handle,
            System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Converting back is not supported.
        throw new NotSupportedException();
    }
}

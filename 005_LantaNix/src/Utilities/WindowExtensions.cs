/*
 * Styles WPF windows in one call: SetUpBelvodorStyle adds Escape-to-close and applies the embedded
 * icon, centring on the owner, hiding from the taskbar and a light grey background.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LantaNix.Utilities
{
    public static class WindowExtensions
    {
        public static void SetUpBelvodorStyle(this Window thisWindow)
        {
            // The static handler is shared by every styled window.
            thisWindow.KeyDown += Window_KeyDown;
            WindowMainStyl(thisWindow);
        }

        private static void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Close the window if the user presses the Escape key
            switch (e.Key)
            {
                case Key.Escape:
                    (sender as Window)?.Close();
                    break;
            }
        }

        private static void WindowMainStyl(this Window thisWindow)
        {
            Assembly asm = Assembly.GetExecutingAssembly();

            // A wrong resource name gives a null stream.
            using (Stream iconStream = asm.GetManifestResourceStream("LantaNix.Utilities.GUILibrary.Resources.belvodor.ico"))
            {
                // OnLoad decodes the image now, so disposing the stream afterwards is allowed.
                thisWindow.Icon = BitmapFrame.Create(iconStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }

            thisWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            thisWindow.ShowInTaskbar = false;
            thisWindow.Background = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));
        }

    }
}

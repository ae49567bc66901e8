using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LantaNix.Utilities
{
    /// <summary>
    /// Gives add-in WPF windows the same icon, placement and Escape-to-close behavior.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// Set up default functionality for a WPF Window to be the same as belvodor style.
        /// </summary>
        public static void SetUpBelvodorStyle(this Window thisWindow)
        {
            // Added each call, so calling this twice on a window attaches the handler twice.
            thisWindow.KeyDown += new KeyEventHandler(Window_KeyDown);
            WindowMainStyl(thisWindow);
        }

        /// <summary>
        /// Shared handler for every styled window; the sender is the window itself.
        /// </summary>
        private static void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    (sender as Window).Close();
                    break;
            }
        }

        /// <summary>
        /// Default style settings for a WPF Window Extension.
        /// </summary>
        private static void WindowMainStyl(this Window thisWindow)
        {
            // The resource name is namespace plus folder plus file name; renaming either gives a
            // null stream and BitmapFrame.Create then throws.
            using (Stream iconUri = Assembly.GetExecutingAssembly().GetManifestResourceStream("LantaNix.Resources.belvodor.ico"))
            {
                // The frame is created while the stream is open, because the using block disposes
                // it next.
                thisWindow.Icon = BitmapFrame.Create(iconUri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }

            // Centered on the owner since size is not known before show; without an owner it falls
            // back to manual placement.
            thisWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner; //Kan ikke sættes til start, da vindues bredde og højde altså ældst er ukendt
            thisWindow.ShowInTaskbar = false;
            // Opaque light grey.
            thisWindow.Background = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));
        }
    }
}

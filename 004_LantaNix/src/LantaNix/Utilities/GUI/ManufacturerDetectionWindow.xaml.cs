using System.Windows;

namespace LantaNix.Utilities.GUI
{
    /// <summary>
    /// Interaction logic for ManufacturerDetectionWindow.xaml
    /// </summary>
    public partial class ManufacturerDetectionWindow : Window
    {
        public ManufacturerDetectionWindow()
        {
            InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // On .NET 8 the shell must be asked for, so the URL opens in the default browser.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://www.manufacturer.example/en-en/bim-revit") { UseShellExecute = true });
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

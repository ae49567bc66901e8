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
            // On .NET Framework Process.Start uses the shell by default, so the URL opens in the
            // default browser.
            System.Diagnostics.Process.Start("https://www.manufacturer.example/en-en/bim-revit");
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

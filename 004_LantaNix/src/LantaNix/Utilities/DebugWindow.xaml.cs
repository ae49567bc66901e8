using System.Windows;
using System.Windows.Controls;

namespace LantaNix.Utilities;

/// <summary>
/// Interaction logic for DebugWindow.xaml
/// </summary>
public partial class DebugWindow : Window {
    /// <summary>
    /// Constructor
    /// </summary>
    private DebugWindow() {
        InitializeComponent();
    }

    /// <summary>
    /// Shows the debug window as a modal dialog
    /// </summary>
    public static void DisplayDebugDialog() {
        // The constructor is private, so this method is the only way to open the window.
        var window =new DebugWindow();
        // ShowDialog blocks the caller until the window closes, so each test run starts from this
        // modal loop.
        window.ShowDialog();
    }

    private void Button_Click(object sender, RoutedEventArgs e) {
        DebugCommand.TestProgDialog();
    }

    private void Button_Click_1(object sender, RoutedEventArgs e) {
        DebugCommand.TestProgDialogStdThread();
    }
}

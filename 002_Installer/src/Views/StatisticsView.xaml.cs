/*
 * Asks whether usage statistics may be sent: either radio button records the answer in SendStats
 * and enables the Next button. Next and Previous are raised for the host, and links open in the
 * shell's default handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Navigation;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for StatisticsView.xaml
    /// </summary>
    public partial class StatisticsView : UserControl
    {
        public event EventHandler Next;
        public event EventHandler Previous;

        public bool SendStats { get; set; }

        private bool _proceed;


        public StatisticsView()
        {
            InitializeComponent();
        }

        private void disagreeRbtn_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Chained assignment: nextBtn.IsEnabled is set to true, and that same value is also
            // stored in _proceed.
            _proceed = nextBtn.IsEnabled = true;
            SendStats = false;
        }

        private void agreeRbtn_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            _proceed = nextBtn.IsEnabled = true;
            SendStats = true;
        }

        private void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            Next?.Invoke(this, new EventArgs());
        }

        private void previousBtn_Click(object sender, RoutedEventArgs e)
        {
            Previous?.Invoke(this, new EventArgs());
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marking the event handled stops the routed event from reaching further handlers once
            // the shell has been asked to open the address.
            e.Handled = true;
        }
    }
}

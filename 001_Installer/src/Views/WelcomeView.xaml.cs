/*
 * User control that turns its two button clicks into Install and Uninstall events for the host; it
 * does no installation work itself and keeps no state.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for WelcomeView.xaml
    /// </summary>
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
        }

        public event EventHandler Install;
        public event EventHandler Uninstall;
        private void Install_Click(object sender, RoutedEventArgs e)
        {
            Install?.Invoke(this, new EventArgs());
        }

        private void Uninstall_Click(object sender, RoutedEventArgs e)
        {
            Uninstall?.Invoke(this, new EventArgs()); 
        }
    }
}

/*
 * A start screen that turns its two button clicks into Install and Uninstall events, leaving the
 * chosen action to whoever subscribes. With no subscriber, the ?. operator makes a click do
 * nothing.
 */
using Installer;
using Installer.Communication;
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
        public event System.EventHandler Install;
        public event System.EventHandler Uninstall;

        public WelcomeView()
        {
            InitializeComponent();
        }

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

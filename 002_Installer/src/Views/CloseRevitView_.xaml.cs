/*
 * A view whose button raises Refresh so the hosting code decides what happens next.
 */
using Installer;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for CloseRevitView.xaml
    /// </summary>
    public partial class CloseRevitView : UserControl
    {

        public event System.EventHandler Refresh;

        public CloseRevitView()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing.
            if (Refresh != null)
            {
                Refresh(this, new EventArgs());
            }
        }
    }
}

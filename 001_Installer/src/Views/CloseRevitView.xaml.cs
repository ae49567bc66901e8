/*
 * User control whose button click raises Refresh; it keeps no state, so the host decides what a
 * refresh does.
 */
using System;
using System.Windows.Controls;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for CloseRevitView.xaml
    /// </summary>
    public partial class CloseRevitView : UserControl
    {

        public CloseRevitView()
        {
            InitializeComponent();
        }

        public event EventHandler Refresh;

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Refresh?.Invoke(this, new EventArgs());
        }
    }
}

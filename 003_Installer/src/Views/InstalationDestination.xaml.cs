using System;
using System.Windows;
using System.Windows.Controls;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for InstalationDestination.xaml
    /// </summary>
    public partial class InstalationDestination : UserControl
    {
        public event EventHandler Next;
        public event EventHandler Previous;

        /// <summary>
        /// The folder chosen on this screen; the current-user folder unless all users is checked.
        /// </summary>
        public TargetFolderType TargetFolder => allUsersRbtn.IsChecked == true ? TargetFolderType.AllUserFolder : TargetFolderType.CurrentUserFolder;

        public InstalationDestination()
        {
            InitializeComponent();
        }

        private void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            Next?.Invoke(this, new EventArgs());
        }

        private void previousBtn_Click(object sender, RoutedEventArgs e)
        {
            Previous?.Invoke(this, new EventArgs());
        }
    }
}

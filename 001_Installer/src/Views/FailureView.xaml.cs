/*
 * User control shown after a failed run. Its heading comes from the Title dependency property, and
 * both buttons end by raising Finish so the host can move on.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for FailureView.xaml
    /// </summary>
    public partial class FailureView : UserControl
    {
        public FailureView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Finish?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// An empty box passes an empty string to MainWindow.SendLog; Finish is raised after
        /// SendLog returns, on the same thread.
        /// </summary>
        private void sendLog_btn_Click(object sender, RoutedEventArgs e)
        {
            string email = "";
            if (!string.IsNullOrEmpty(email_txBox.Text)) email = email_txBox.Text;
            MainWindow.SendLog(email);
            Finish?.Invoke(this, new EventArgs());
        }

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }

            set
            {
                SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// Every change of the value, through Title or otherwise, reaches the static callback. That
        /// callback forwards to the instance method, which copies the new value into tbTitle; the
        /// default is "".
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
           "SetText",
           typeof(string),
           typeof(FailureView),
           new PropertyMetadata("", new PropertyChangedCallback(OnTitleChanged))
           );
        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FailureView).OnTitleChanged(e);
        }

        private void OnTitleChanged(DependencyPropertyChangedEventArgs e)
        {
            this.tbTitle.Text = e.NewValue.ToString();
        }

        public event EventHandler Finish;
    }
}

/*
 * A failure screen with a settable title, an e-mail box and two buttons that both end by raising
 * Finish. Title is a dependency property whose change callback copies each new value into tbTitle.
 * The send-log button first passes the typed address to MainWindow.SendLog, or an empty string if
 * the box is empty.
 */
using Installer;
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
        public event System.EventHandler Finish;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Title.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(FailureView), new PropertyMetadata("", new PropertyChangedCallback(OnTitleChanged)));

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Property-changed callbacks are static, so this one casts the sender and forwards to
            // the instance method that updates the text block.
            FailureView titleChange = d as FailureView;
            titleChange.OnTitleChanged(e);
        }

        private void OnTitleChanged(DependencyPropertyChangedEventArgs e)
        {
            tbTitle.Text = e.NewValue.ToString();
        }

        public FailureView()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (Finish != null)
            {
                Finish(this, new EventArgs());
            }
        }

        private void sendLog_btn_Click(object sender, RoutedEventArgs e)
        {
            string eMailAddr = "";
            if(!String.IsNullOrEmpty(email_txBox.Text))
            {
                eMailAddr = email_txBox.Text;
            }
            // SendLog runs to completion before Finish is raised, so the host moves on only after
            // the send attempt has returned.
            MainWindow.SendLog(eMailAddr);
            if (Finish != null)
            {
                Finish(this, new EventArgs());
            }
        }
    }
}

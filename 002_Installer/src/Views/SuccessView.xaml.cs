/*
 * Shows the closing step: a Title dependency property whose change callback copies the new text
 * into the tbTitle text block, and a button that raises Finish for the host.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for SuccessView.xaml
    /// </summary>
    public partial class SuccessView : UserControl
    {
        public event EventHandler Finish;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Registered under the name SetText with an empty-string default; the static callback runs
        /// on every change and forwards to the instance handler.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("SetText", typeof(string), typeof(SuccessView), new PropertyMetadata(string.Empty, OnTitleChanged));

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textblock = d as SuccessView;
            textblock.OnTitleChanged(e);
        }

        private void OnTitleChanged(DependencyPropertyChangedEventArgs e)
        {
            tbTitle.Text = e.NewValue.ToString();
        }


        public SuccessView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Finish?.Invoke(this, new EventArgs());
        }
    }
}

/*
 * A progress screen that tells its host, through InstallStarted, once it has first been laid out
 * with a size. Its title works like FailureView's: setting the Title dependency property routes
 * through a static callback that updates lbTitle. The event is raised from a LayoutUpdated handler
 * that detaches itself after the first time it fires.
 */
using Installer;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Installer.Views
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : UserControl
    {
        public event System.EventHandler InstallStarted;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Title.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ProgressView), new PropertyMetadata("", new PropertyChangedCallback(OnTitleChanged)));

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressView titleChange = d as ProgressView;
            titleChange.OnTitleChanged(e);
        }

        private void OnTitleChanged(DependencyPropertyChangedEventArgs e)
        {
            lbTitle.Content = e.NewValue.ToString();
        }

        /// <summary>
        /// Becomes true when InstallStarted has been raised and is never reset afterwards.
        /// </summary>
        private bool _loaded = false;

        public ProgressView()
        {
            InitializeComponent();
        }
        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            // Layout passes in which both sizes are still zero are skipped, so subscribers are not
            // told before the control has real dimensions.
            if ((!_loaded && this.ActualHeight > 0) || this.ActualWidth > 0)
            {
                _loaded = true;
                InstallStarted?.Invoke(this, new EventArgs());
                // Ensure there is only one time call.
                this.LayoutUpdated -= UserControl_LayoutUpdated;
            }
        }

    }
}

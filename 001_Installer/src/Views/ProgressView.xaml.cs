/*
 * User control that shows a title and raises InstallStarted once its layout has a size, so the
 * host begins work only after the view is on screen. Title changes reach lbTitle through the
 * dependency property callback.
 */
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
        public ProgressView()
        {
            InitializeComponent();
        }

        bool loaded;
        /// <summary>
        /// Runs on each layout pass until the condition holds, then sets loaded, raises
        /// InstallStarted and detaches itself, so later layout passes no longer call it.
        /// </summary>
        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {

            if (!loaded && ActualHeight > 0 || ActualWidth > 0)
            {
                loaded = true;
                InstallStarted?.Invoke(this, new EventArgs());
                this.LayoutUpdated -= UserControl_LayoutUpdated;
            }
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
        /// The callback does not run for the default "", so lbTitle is written only once a title is
        /// set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
           "SetText",
           typeof(string),
           typeof(ProgressView),
           new PropertyMetadata("", new PropertyChangedCallback(OnTitleChanged))
           );
        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ProgressView).OnTitleChanged(e);
        }

        private void OnTitleChanged(DependencyPropertyChangedEventArgs e)
        {
            this.lbTitle.Content = e.NewValue.ToString();
        }

        public event EventHandler InstallStarted;
    }
}

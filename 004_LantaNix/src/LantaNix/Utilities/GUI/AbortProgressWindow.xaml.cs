/*
 * Shows a progress window backed by a ProgressVModel, with an optional Abort button, and strips
 * the title-bar close button once loaded. The parameterless constructor sets an owner through
 * WindowHandleSearch before InitializeComponent, while the Window overload takes its owner
 * directly. Hide and UnHide change Visibility only while no abort has been requested.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace LantaNix.Utilities.GUI
{
    /// <summary>
    /// Interaction logic for ProgressWindowAbort.xaml
    /// </summary>
    public partial class ProgressWindowAbort : Window
    {

        // This will hide the close button on a WPF window
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public ProgressVModel VModel { get; private set; }

        public ProgressWindowAbort()
        {
            SetWindowOwner();
            InitializeComponent();

            DataContext = VModel = new ProgressVModel();
        }

        /// <summary>
        /// Without abort the Abort button is hidden, for work that does not poll AbortFlag.
        /// </summary>
        public ProgressWindowAbort(bool abortable) : this()
        {
            // This runs after this(), so AbortButton already exists from InitializeComponent.
            AbortButton.Visibility = abortable ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SetWindowOwner()
        {
            WindowHandleSearch MainWindowHandle = WindowHandleSearch.MainWindowHandle;
            MainWindowHandle.SetAsOwner(this);
        }

        public ProgressWindowAbort(Window ownerWindow)
        {
            Owner = ownerWindow;
            InitializeComponent();

            DataContext = VModel = new ProgressVModel();
        }

        /// <summary>
        /// Declared with new, so it replaces Window.Hide only when called through a
        /// ProgressWindowAbort reference.
        /// </summary>
        new public void Hide()
        {
            if (!VModel.AbortFlag)
                Visibility = Visibility.Collapsed;
        }

        public void UnHide()
        {
            if (!VModel.AbortFlag)
                Visibility = Visibility.Visible;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle is read here because the window has a native handle only once it is
            // loaded; the style is read, the system-menu bit is cleared and the result is written
            // back.
            var hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}

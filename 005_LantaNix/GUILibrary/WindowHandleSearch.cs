using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace LantaNix.Utilities.GUI
{
    /// <summary>
    /// Handle of the host application's main window, used to own add-in windows and to give the
    /// focus back to the host.
    /// </summary>
    public class WindowHandleSearch
    {
        private const uint WM_KEYDOWN = 0x0100;
        private const uint WM_KEYUP = 0x0101;
        private const int VK_ESCAPE = 0x1B;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public IntPtr Handle { get; }

        public WindowHandleSearch(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// The main window of the current process, which is the host application's window.
        /// </summary>
        public static WindowHandleSearch MainWindowHandle
            => new WindowHandleSearch(Process.GetCurrentProcess().MainWindowHandle);

        public void SetAsOwner(Window window)
        {
            new WindowInteropHelper(window).Owner = Handle;
        }

        public void ActivateRevitWindow()
        {
            SetForegroundWindow(Handle);
        }

        /// <summary>
        /// Sends Escape to the host window, which ends the host's running pick operation.
        /// </summary>
        public void PressEsc()
        {
            PostMessage(Handle, WM_KEYDOWN, (IntPtr)VK_ESCAPE, IntPtr.Zero);
            PostMessage(Handle, WM_KEYUP, (IntPtr)VK_ESCAPE, IntPtr.Zero);
        }
    }
}

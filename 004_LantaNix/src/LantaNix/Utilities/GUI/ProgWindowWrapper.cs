/*
 * Runs a progress window on its own STA thread with its own dispatcher loop, so the window stays
 * responsive while the calling thread does the work. DisplayProgWindow starts that thread and
 * waits on _signalEvent until the window is shown before returning the wrapper. Every later call
 * hands its work to the helper thread through RunFromHelperThread and blocks on _signalEvent2
 * until the work is done. Close and Hide also hook IsVisibleChanged so that focus goes back to the
 * host process's main window once the progress window disappears.
 */
using System;
using System.Windows;
using LantaNix.Utilities.Exceptions;

namespace LantaNix.Utilities.GUI
{
    /// <summary>
    /// HELPER, da ProgWindowWrapper kun virker uden propertychanged event, da denne smider 'cross thread' exception.
    /// </summary>
    public class ProgWindowWrapper : IProgressDialogAbort
    {
        private System.Threading.Thread HelperThread { get; set; }
        private ProgressWindowAbort Window { get; set; }
        private ProgressVModel ViewModel { get => Window.VModel; }
        /// <summary>
        /// Reading this throws ProcessAbortedByUserException as soon as the user has aborted, so a
        /// normal return is always false; polling loops end through the exception.
        /// </summary>
        public bool AbortFlag
        {
            get
            {
                if (this.ViewModel.AbortFlag == true)
                    throw new ProcessAbortedByUserException();

                return this.ViewModel.AbortFlag;
            }
        }

        /// <summary>
        /// Startup handshake: set by the helper thread once Window exists and is shown, while the
        /// creating thread waits for it.
        /// </summary>
        System.Threading.ManualResetEventSlim _signalEvent = new System.Threading.ManualResetEventSlim(false);
        /// <summary>
        /// Per-call completion signal: reset by each public method and set at the end of the action
        /// that runs on the helper thread.
        /// </summary>
        System.Threading.ManualResetEventSlim _signalEvent2 = new System.Threading.ManualResetEventSlim(false);
        private ProgWindowWrapper() { }

        public static IProgressDialogAbort DisplayProgWindow(String initProcInfo, bool abortable = true)
        {
            var wrapper = new ProgWindowWrapper();

            wrapper.HelperThread = new System.Threading.Thread
            (
                () =>
                {
                    wrapper.Window = new ProgressWindowAbort(abortable);
                    wrapper.UpdateProgressInfo(initProcInfo);
                    wrapper.Window.Show();
                    wrapper._signalEvent.Set();
                    // Blocks the helper thread to pump window messages until BeginInvokeShutdown
                    // in Close ends the loop, which then lets the thread exit.
                    System.Windows.Threading.Dispatcher.Run();
                }
            );

            // WPF windows require an STA thread, and the apartment state must be set before Start.
            wrapper.HelperThread.SetApartmentState(System.Threading.ApartmentState.STA);
            wrapper.HelperThread.Start();
            // Without this wait, Window could still be null when the caller first uses ViewModel
            // or Close.
            wrapper._signalEvent.Wait();
            wrapper._signalEvent.Reset();
            return wrapper;
        }
        public static IProgressDialogAbort DisplayProgWindow(String initProcInfo, Window progBarOwner)
        {
            var wrapper = new ProgWindowWrapper();

            wrapper.HelperThread = new System.Threading.Thread
            (
                () =>
                {
                    wrapper.Window = new ProgressWindowAbort(progBarOwner);
                    wrapper.UpdateProgressInfo(initProcInfo);
                    wrapper.Window.Show();
                    wrapper._signalEvent.Set();
                    System.Windows.Threading.Dispatcher.Run();
                }
            );

            wrapper.HelperThread.SetApartmentState(System.Threading.ApartmentState.STA);
            wrapper.HelperThread.Start();
            wrapper._signalEvent.Wait();
            wrapper._signalEvent.Reset();
            return wrapper;
        }
        public void Close()
        {
            // Subscribing before the close ensures the handler sees the visibility change the
            // close causes.
            this.Window.IsVisibleChanged += Window_IsVisibleChanged;
            _signalEvent2.Reset();
            RunFromHelperThread
            (
                () =>
                {
                    this.Window.Close();
                    _signalEvent2.Set();
                    // Background priority lets already queued dispatcher work run before the
                    // message loop stops.
                    this.Window.Dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Background);
                }
            );
        }

        public void Hide()
        {
            this.Window.IsVisibleChanged += Window_IsVisibleChanged;
            _signalEvent2.Reset();
            RunFromHelperThread
            (
                () =>
                {
                    this.Window.Hide();
                    _signalEvent2.Set();
                }
            );
        }
        public void UnHide()
        {
            _signalEvent2.Reset();
            RunFromHelperThread
            (
                () =>
                {
                    this.Window.UnHide();
                    _signalEvent2.Set();
                }
            );
        }
        public void UpdateProgressInfo(String progressInfo)
        {
            _signalEvent2.Reset();
            RunFromHelperThread
            (
                () =>
                {
                    ViewModel.UpdateProgressInfo(progressInfo);
                    _signalEvent2.Set();
                }
            );
        }
        public void UpdateProgressInfo(String progressInfo, int curVal, int maxVal)
        {
            _signalEvent2.Reset();
            RunFromHelperThread
            (
                () =>
                {
                    ViewModel.UpdateProgressInfo(progressInfo, curVal, maxVal);
                    _signalEvent2.Set();
                }
            );
        }

        private void RunFromHelperThread(Action method)
        {
            // Invoke runs the action synchronously on the helper thread; the action sets
            // _signalEvent2 itself, so the wait that follows returns at once.
            System.Windows.Threading.Dispatcher disp = System.Windows.Threading.Dispatcher.FromThread(this.HelperThread);
            disp.Invoke(method);
            _signalEvent2.Wait();
        }

        void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler unsubscribes itself, so it fires once per Close or Hide call.
            this.Window.IsVisibleChanged -= Window_IsVisibleChanged;
            if (!this.Window.IsVisible)
            {
                IntPtr wHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                WindowHandleSearch.SetForegroundWindow(wHandle);
            }
        }

    }
}

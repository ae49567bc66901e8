/*
 * Modal dialog that collects compensation settings. A single static view model is reused across
 * openings, so entered values carry over within the process. ShowCompensationMainWindow hands that
 * view model back as IUserInput only when Apply closed the window.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LantaNix.Compensation.Data;
using LantaNix.Compensation.ViewModel;
using LantaNix.Utilities.GUI;


namespace LantaNix.Compensation.GUI
{
    /// <summary>
    /// Interaction logic for CompensationWindow.xaml
    /// </summary>
    public partial class CompensationWindow : Window
    {
        #region properties
        /// <summary>
        /// Static, so it outlives each window and keeps the last entered values.
        /// </summary>
        public static CompensationMainWindowViewModel CompensationMainWindowViewModel { get; set; }
        private bool CanProceed { get; set; }
        #endregion

        #region constructor
        public CompensationWindow()
        {
            SetWindowOwner();
            // Created only on first use and reused afterwards.
            if (CompensationMainWindowViewModel == null) CompensationMainWindowViewModel = new CompensationMainWindowViewModel();

            DataContext = CompensationMainWindowViewModel;
            InitializeComponent();
        }
        private void SetWindowOwner() => WindowHandleSearch.MainWindowHandle.SetAsOwner(this);

        public static bool ShowCompensationMainWindow(out IUserInput userInput)
        {
            userInput = null;
            var compensationWindow = new CompensationWindow();
            compensationWindow.ShowDialog();
            // Closing by any route other than Apply leaves CanProceed false, so the method returns
            // false with userInput null.
            if (compensationWindow.CanProceed)
            {
                userInput = CompensationMainWindowViewModel;
                return true;
            }
            return false;
        }
        #endregion

        #region UI events
        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            CanProceed = true;
            Close();
        }

        private void txbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text containing any non-digit is rejected. Minus signs and decimal separators
            // cannot be typed.
            var regex = new Regex(@"[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void txbox_PreviewPasteExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste is blocked so the digit-only filter cannot be bypassed.
            if (e.Command == ApplicationCommands.Paste) e.Handled = true;
        }
        #endregion
    }
}

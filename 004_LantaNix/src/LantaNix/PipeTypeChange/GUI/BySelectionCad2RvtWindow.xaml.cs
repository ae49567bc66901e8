/*
 * Modal WPF dialog in which the user picks a target pipe item for a CAD-to-Revit conversion driven
 * by selection. The static ShowBySelectionCad2RvtWindow builds the window around a
 * CadToRvtViewModel and shows it modally. Once the window closes, it reads the chosen item back
 * from that view model and writes it to the log. The buttons only set CanProceed and close the
 * window, and the caller learns the outcome from the return value. Closing and the multiselection
 * toggle also call ActivateRevitWindow and then PressEsc on the stored WindowHandleSearch.
 */
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.ViewModel;
using LantaNix.Utilities.GUI;
using static LantaNix.PipeTypeChange.Translations.PipeTypeChangeDict;

namespace LantaNix.PipeTypeChange.GUI
{
    /// <summary>
    /// Interaction logic for BySelectionCad2RvtWindow.xaml
    /// </summary>
    public partial class BySelectionCad2RvtWindow : Window
    {
        CadToRvtViewModel CadToRvtViewModel { get; set; }
        public SelectedMepCurveItemCadToRvt SPipeItemCad
        {
            get
            {
                // Evaluated on each read. The static show method reads it after ShowDialog
                // returns, when the view model still holds the user's last choice.
                return CadToRvtViewModel.GetSelectedPipeItemCadToRvt();
            }
        }

        /// <summary>
        /// Nullable, and it stays null if the window closes without either button being pressed;
        /// the show method treats null as cancel.
        /// </summary>
        public bool? CanProceed { get; set; }
        /// <summary>
        /// Set when the multiselection checkbox is toggled; nothing in this class clears or reads
        /// it.
        /// </summary>
        public bool MultiselectChanged { get; set; }
        WindowHandleSearch WindowHandleSearch { get; set; }
        /// <summary>
        /// FinishBtn_Click checks this, and a value of zero brings up a confirmation prompt. This
        /// class never changes it, so its value has to be set from outside.
        /// </summary>
        public int CounterPipe { get; set; }

        #region Constructors
        public BySelectionCad2RvtWindow(List<MepCurveItem> pipeItems) 
        {
            // Runs before InitializeComponent and stores WindowHandleSearch, which the event
            // handlers rely on afterward.
            SetWindowOwner();
            CadToRvtViewModel = new CadToRvtViewModel(pipeItems);
            DataContext = CadToRvtViewModel;
            InitializeComponent();
        }


        #endregion
        private void SetWindowOwner() //keeps on top of revit
        {
            WindowHandleSearch = WindowHandleSearch.MainWindowHandle;
            WindowHandleSearch.SetAsOwner(this);
        }


        /// <summary>
        /// static method to show window from class library
        /// </summary>
        /// <param name="pipeItems"> pipe list</param>
        /// <param name="selPipeItem"> selected pipe</param>
        public static bool ShowBySelectionCad2RvtWindow(List<MepCurveItem> pipeItems, out SelectedMepCurveItemCadToRvt selPipeItem)
        {
            // Preset so that a cancelled dialog leaves the out parameter null.
            selPipeItem = null;
            Context.Current.LogFile.AppendLine("Display type change dialog");
            var curWindow = new BySelectionCad2RvtWindow(pipeItems);
            curWindow.ShowDialog();
            // GetValueOrDefault maps null to false, so a window closed without pressing either
            // button returns false.
            if (curWindow.CanProceed.GetValueOrDefault())
            {
                selPipeItem = curWindow.SPipeItemCad;

                Context.Current.LogFile.AppendLine("----User Decision OK----");
                Context.Current.LogFile.AppendLine($"Pipe Selected {selPipeItem.Name} - {selPipeItem.Id}");
                Context.Current.LogFile.AppendLine($"InternalDiameter {selPipeItem.InternalDiameter}");
                Context.Current.LogFile.AppendLine($"InternalMinimalLineLength {selPipeItem.InternalMinimalLineLength}");
                Context.Current.LogFile.AppendLine("PipingSystemType " + selPipeItem.MepSystemType.Name);
                Context.Current.LogFile.AppendLine("----User Decision OK----");
                return true;
            }
            else
            {
                Context.Current.LogFile.AppendLine("----User Decision CANCEL----");
                return false;
            }
            
        }

        /// <summary>
        /// event handle that can proceed
        /// </summary>
        private void FinishBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CounterPipe == 0) // no pipes have been selected
            {
                TaskDialog warningNoAnswer = new TaskDialog(BySelection)
                {
                    MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                    MainContent = YouDidnTDoAnythingAreSureYouWantToQuit,
                    AllowCancellation = true,
                    CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No
                };
                TaskDialogResult result = warningNoAnswer.Show(); //displays taskdialog
                // Answering No, or cancelling the task dialog, leaves CanProceed unchanged and
                // keeps the window open.
                if (result == TaskDialogResult.Yes) //answer yes to close it
                {
                    this.CanProceed = true;
                    EscClose();
                }
            }
            else
            {
                this.CanProceed = true;
                EscClose();
            }
        }

        private void Esc()
        {
            this.WindowHandleSearch.PressEsc();
        }

        private void EscClose()
        {
            // Order matters here: the window closes, Revit is activated, and only then is PressEsc
            // called.
            this.Close();
            this.WindowHandleSearch.ActivateRevitWindow();
            Esc();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.CanProceed = false;
            EscClose();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WindowHandleSearch.ActivateRevitWindow();
        }

        /// <summary>
        /// Pressing the left button on any part of the window that does not handle the click itself
        /// starts a window drag.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        private void Multiselection_chk_Toggled(object sender, RoutedEventArgs e)
        {
            // Records the toggle, then runs the same activate-then-PressEsc sequence as EscClose,
            // but leaves the window open.
            this.MultiselectChanged = true;
            WindowHandleSearch.ActivateRevitWindow();
            Esc();
        }
    }
}

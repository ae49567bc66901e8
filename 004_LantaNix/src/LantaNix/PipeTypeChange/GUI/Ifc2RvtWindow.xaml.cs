/*
 * Modal WPF dialog for choosing a target pipe item when converting IFC elements to Revit.
 * ShowIfc2RvtWindow wraps an Ifc2RvtViewModel in the window and shows it modally. If Finish was
 * pressed, it returns the view model's selection and logs the item's name, id, piping system type
 * and number of internal diameters. CanProceed is the only link between the button handlers and
 * the static method.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.ViewModel;
using LantaNix.Utilities.GUI;

namespace LantaNix.PipeTypeChange.GUI
{
    /// <summary>
    /// Interaction logic for Ifc2RvtWindow.xaml
    /// </summary>
    public partial class Ifc2RvtWindow : Window
    {
        Ifc2RvtViewModel Ifc2RvtViewModel { get; set; }
        public SelectedPipeItemIfc2Rvt SPipeItemIfc
        {
            get
            {
                return Ifc2RvtViewModel.GetSelectedPipeItemIfcToRvt();
            }
        }
        /// <summary>
        /// A plain bool that defaults to false, so closing the window by any route other than
        /// Finish counts as cancel.
        /// </summary>
        public bool CanProceed { get; set; }
        public bool MultiselectChanged { get; set; }
        WindowHandleSearch WindowHandleSearch { get; set; }

        #region Constructors
        public Ifc2RvtWindow(List<MepCurveItem> pipeItems) 
        {
            // Sets WindowHandleSearch before the view is built, because the combo box and close
            // handlers depend on it.
            SetWindowOwner();
            Ifc2RvtViewModel = new Ifc2RvtViewModel(pipeItems);
            DataContext = Ifc2RvtViewModel;
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// static method to show window from class library
        /// </summary>
        /// <param name="pipeItems"> pipe list</param>
        /// <param name="selPipeItem"> selected pipe</param>
        public static bool ShowIfc2RvtWindow(List<MepCurveItem> pipeItems,out SelectedPipeItemIfc2Rvt selPipeItem)
        {
            selPipeItem = null;
            Context.Current.LogFile.AppendLine("display type change dialog");
            Ifc2RvtWindow curWindow = new Ifc2RvtWindow(pipeItems);
            curWindow.ShowDialog();
            if (curWindow.CanProceed)
            {
                selPipeItem = curWindow.SPipeItemIfc;

                Context.Current.LogFile.AppendLine("----User Decision OK----");
                Context.Current.LogFile.AppendLine($"Pipe Selected {selPipeItem.Name} - {selPipeItem.Id}");
                Context.Current.LogFile.AppendLine("PipingSystemType " + selPipeItem.PipingSystemType.Name);
                Context.Current.LogFile.AppendLine($"InternalDiameters.Count {selPipeItem.InternalDiameters.Count}");
                
                Context.Current.LogFile.AppendLine("----User Decision OK----");
                return true;
            }
            // Cancel returns false without writing a log line, and selPipeItem stays null.
            return false;
        }



        #region Private Methods
        private void SetWindowOwner() //keeps on top of revit
        {
            WindowHandleSearch = WindowHandleSearch.MainWindowHandle;
            WindowHandleSearch.SetAsOwner(this);
        }
        #endregion

        #region Event Handlers
        private void FinishBtn_Click(object sender, RoutedEventArgs e)
        {
            // Unlike CloseBtn_Click, finishing closes the window without activating Revit or
            // calling PressEsc.
            this.CanProceed = true;
            this.Close();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WindowHandleSearch.ActivateRevitWindow();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.CanProceed = false;
            EscClose();
        }
        #endregion

        private void EscClose()
        {
            // Order matters here: the window closes, Revit is activated, and then PressEsc is
            // called.
            this.Close();
            this.WindowHandleSearch.ActivateRevitWindow();
            Esc();
        }
        private void Esc()
        {
            this.WindowHandleSearch.PressEsc();
        }
    }
}

/*
 * Modal WPF dialog that lets the user pick a target pipe item and the CAD layers to convert.
 * ShowTypeCadToRvtWindow builds a CadToRvtViewModel from the pipe items and all layers, then shows
 * the window. When Apply is pressed, it reads back the selected item and the checked layers. It
 * logs the item's diameter, minimal length, width and height, its system type when one is present,
 * and the layer names. The check-all box sets IsChecked on every layer through the view model, and
 * the text box handlers limit typing to digits and separators and block pasting.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Intrinsics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.ViewModel;
using LantaNix.Utilities.GUI;

namespace LantaNix.PipeTypeChange.GUI
{
    /// <summary>
    /// Interaction logic for TypeChangeCadToRvtWindow.xaml
    /// </summary>
    public partial class TypeChangeCadToRvtWindow : Window
    {
        CadToRvtViewModel CadToRvtViewModel { get; set; }
        public SelectedMepCurveItemCadToRvt SPipeItemCad
        {
            get
            {
                return CadToRvtViewModel.GetSelectedPipeItemCadToRvt();
            }
        }
        public List<Category> SelLayers
        {
            get
            {
                // Computed from the view model on each read, so it reflects the layer state at the
                // moment it is read. The show method reads it once, after the dialog closes.
                return CadToRvtViewModel.SelectedLayerList();
            }
        }
        /// <summary>
        /// Private and false by default. Only Apply sets it, so closing the window any other way
        /// reports cancel.
        /// </summary>
        private bool CanProceed { get; set; }

        #region Constructors
        public TypeChangeCadToRvtWindow(List<MepCurveItem> pipeItems, List<Category> allLayers) 
        {
            // Unlike BySelectionCad2RvtWindow, this window does not keep the WindowHandleSearch
            // instance, because no handler here uses it.
            SetWindowOwner();
            CadToRvtViewModel = new CadToRvtViewModel(pipeItems, allLayers) ;
            DataContext = CadToRvtViewModel;
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// static method to show window from class library
        /// </summary>
        /// <param name="pipeItems"> pipe list</param>
        /// <param name="allLayers"> cad layers</param>
        /// <param name="selPipeItem"> selected pipe</param>
        /// <param name="selLayers"> selected layers</param>
        public static bool ShowTypeCadToRvtWindow(List<MepCurveItem> pipeItems, List<Category> allLayers, List<GeometryObject> allGeoObjs, out SelectedMepCurveItemCadToRvt selPipeItem, out List<Category> selLayers)
        {
            selPipeItem = null;
            // Set to an empty list rather than null, so a caller can still enumerate it after a
            // cancel.
            selLayers = new List<Category>();
            Context.Current.LogFile.AppendLine("Display type change dialog");
            var curWindow = new TypeChangeCadToRvtWindow(pipeItems, allLayers);
            curWindow.ShowDialog();
            if (curWindow.CanProceed)
            {
                selPipeItem = curWindow.SPipeItemCad;
                selLayers = curWindow.SelLayers;

                Context.Current.LogFile.AppendLine("----User Decision OK----");
                Context.Current.LogFile.AppendLine($"Pipe Selected {selPipeItem.Name} - {selPipeItem.Id}");
                Context.Current.LogFile.AppendLine($"InternalDiameter {selPipeItem.InternalDiameter}");
                Context.Current.LogFile.AppendLine($"InternalMinimalLineLength {selPipeItem.InternalMinimalLineLength}");
                Context.Current.LogFile.AppendLine($"InternalWidth {selPipeItem.InternalWidth}");
                Context.Current.LogFile.AppendLine($"InternalHeigth {selPipeItem.InternalHeigth}");
                // The system type is logged only when it is present.
                if (selPipeItem.MepSystemType != null)
                {
                    Context.Current.LogFile.AppendLine("PipingSystemType " + selPipeItem.MepSystemType.Name);
                }
                // Each layer name goes on its own line. With no layers selected, only the header
                // and a trailing line break are written.
                Context.Current.LogFile.AppendLine("Selected layers " + Environment.NewLine + String.Join(Environment.NewLine, selLayers.Select(x => x.Name)));
                Context.Current.LogFile.AppendLine("----User Decision OK----");
                return true;
            }
            else
            {
                Context.Current.LogFile.AppendLine("----User Decision CANCEL----");
                return false;
            }
        }

        #region Event Handlers
        /// <summary>
        /// check all layers
        /// </summary>
        private void CheckBoxAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var item in CadToRvtViewModel.CadLayersUI)
            {
                // Sets the flag on every layer item, including items that are already checked.
                item.IsChecked = true;
            }
        }

        /// <summary>
        /// uncheck all layers
        /// </summary>
        private void CheckBoxAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var item in CadToRvtViewModel.CadLayersUI)
            {
                item.IsChecked = false;
            }
        }

        #endregion

        #region Private Methods
        private void SetWindowOwner()
        {
            WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
        }

        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            this.CanProceed = true;
            this.Close();
        }

        private void txbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Matches any run of characters other than digits, '.' and ','. Typed text such as "5"
            // or "2,5" passes, while "-" or "a" is swallowed. Both separators are accepted
            // whatever the culture.
            Regex regex = new Regex("[^0-9.,]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        private void txbox_PreviewPasteExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // text cannot be pasted, this event prevents paste
            if (e.Command == ApplicationCommands.Paste)
            {
                // Only the Paste command is stopped; any other command keeps routing normally.
                e.Handled = true;
            }
        }

        #endregion
    }
}

/*
 * Modal WPF dialog for choosing a target pipe type and whether a lower diameter takes priority.
 * The constructor is private, so ShowTypeChangeWindow is the only way to open it. That method
 * wraps a TypeChangeViewModel in the window and shows it modally. If Apply was pressed, it copies
 * the view model's selected item and priority flag into the out parameters.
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
    /// Interaction logic for TypeChangeWindow.xaml
    /// </summary>
    public partial class TypeChangeWindow : Window
    {
        public TypeChangeViewModel TypeChangeViewModel { get; set; }
        public MepCurveItem SPipeItem
        {
            get
            {
                return TypeChangeViewModel.SPipeItem;
            }
        }
        public bool lowerDiameterPriority
        {
            get
            {
                // Read after the dialog closes, so it returns the view model's flag as the user
                // left it.
                return TypeChangeViewModel.LowerDiameterPriority;
            }
        }
        /// <summary>
        /// Only Apply sets this, so any other way of closing the window returns false.
        /// </summary>
        private bool CanProceed { get; set; }

        #region Constructors
        private TypeChangeWindow(List<MepCurveItem> pipeItems) 
        {
            SetWindowOwner();
            TypeChangeViewModel = new TypeChangeViewModel(pipeItems);
            DataContext = TypeChangeViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// static method to show window from class library
        /// </summary>
        /// <param name="pipeItems">pipe list</param>
        /// <param name="pipeType">pipe item type</param>
        /// <param name="lowerDiameterPriority">lower diameter priority</param>
        public static bool ShowTypeChangeWindow(List<MepCurveItem> pipeItems,out MepCurveItem pipeType, out bool lowerDiameterPriority)
        {
            // These are the values a cancel hands back: a null type and no lower diameter
            // priority.
            pipeType = null;
            Context.Current.LogFile.AppendLine("display type change dialog");
            lowerDiameterPriority = false;
            TypeChangeWindow curWindow = new TypeChangeWindow(pipeItems);
            curWindow.ShowDialog();
            // Neither outcome is logged beyond the opening line, unlike the other dialogs.
            if (curWindow.CanProceed)
            {
                pipeType = curWindow.SPipeItem;
                lowerDiameterPriority = curWindow.lowerDiameterPriority;
                return true;
            }
            return false;
        }
        #endregion


        #region Private Methods
        private void SetWindowOwner() //keeps on top of revit
        {
            // Runs before InitializeComponent, and the WindowHandleSearch instance is not kept.
            WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
        }
        #endregion

        #region Event Handlers
        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            this.CanProceed = true;
            this.Close();
        }
        #endregion
    }
}

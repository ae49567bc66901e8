/*
 * Modal dialog that lets the user tick pipe types. Its view model wraps the given list. OK stores
 * the ticked items and sets CanProceed. Closing any other way leaves CanProceed false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LantaNix.Utilities.GUI;
using LantaNix.PipeData.ViewModel;
using System.Linq;

namespace LantaNix.PipeData.GUI
{
    /// <summary>
    /// Interaction logic for PipeInfoUpdateWindow.xaml
    /// </summary>
    public partial class PipeInfoUpdateWindow : Window
    {
        /// <summary>
        /// Also the DataContext, so the XAML bindings read the pipe types through it.
        /// </summary>
        public PipeInfoUpdateViewModel PipeInfoUpdateViewModel { get; set; }
        public List<PipeTypeInfo> PipeTypes { get; set; }
        public bool CanProceed { get; set; }

        /// <summary>
        /// The owner is set and the DataContext assigned before InitializeComponent, so the
        /// bindings resolve against the view model when the XAML loads.
        /// </summary>
        public PipeInfoUpdateWindow(IEnumerable<PipeTypeInfo> pipeTypes)
        {
            SetWindowOwner();
            PipeTypes = pipeTypes.ToList();
            PipeInfoUpdateViewModel = new PipeInfoUpdateViewModel(PipeTypes);
            DataContext = PipeInfoUpdateViewModel;
            InitializeComponent();
        }

        private void SetWindowOwner()
        {
            WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
        }

        public static bool ShowPipeInfoUpdateWindow(List<PipeTypeInfo> pipeTypes)
        {
            // A null argument gives an empty dialog instead of a failure in ToList.
            if (pipeTypes == null) pipeTypes = new List<PipeTypeInfo>();
            PipeInfoUpdateWindow window = new PipeInfoUpdateWindow(pipeTypes);
            window.ShowDialog();
            // True only after OK; the caller reads the choice from the IsSelected of its own items.
            return window.CanProceed;
        }

        private void selectAll_chk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cbox = sender as CheckBox;
            foreach (PipeTypeInfo pipeInfo in PipeTypes)
            {
                // Each item is set to the box's new state, which is true when Checked fires.
                pipeInfo.IsSelected = cbox.IsChecked.Value;
            }
        }
        private void ok_btn_Click(object sender, RoutedEventArgs e)
        {
            DoChanges();
            CanProceed = true;
            Close();
        }

        private void DoChanges()
        {
            // Replaces PipeTypes with only the ticked items of the view model, so later reads of
            // PipeTypes see the selection, not the full list.
            PipeTypes = PipeInfoUpdateViewModel.PipeTypes.Where(x => x.IsSelected).ToList();
        }
    }
}

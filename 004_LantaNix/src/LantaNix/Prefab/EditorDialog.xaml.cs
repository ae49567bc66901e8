namespace LantaNix.Prefab
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using LantaNix.Utilities;
    using LantaNix.Utilities.GUI;

    /// <summary>
    /// Interaction logic for EditorDialog.xaml.
    /// </summary>
    /// <remarks>
    /// A WPF window that allows the user to specify which prefabs they wish
    /// to prepare for production.
    /// </remarks>
    public partial class EditorDialog : Window
    {
        /// <summary>
        /// Gets the active <see cref="UIDocument"/>.
        /// </summary>
        private UIDocument UIDoc => Context.Current.UIDoc;

        /// <summary>
        /// Gets or sets the associated <see cref="EditorViewModel"/>.
        /// </summary>
        private EditorViewModel ViewModel { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorDialog"/> class.
        /// </summary>
        private EditorDialog(TransactionGroup tg)
        {
            // The view model is created and set as DataContext before InitializeComponent, so
            // bindings resolve against it as soon as the XAML is loaded.
            this.ViewModel = new EditorViewModel(tg);
            this.DataContext = this.ViewModel;
            this.SetWindowOwner();
            this.SetUpBelvodorStyle();

            InitializeComponent();
        }

        /// <summary>
        /// Displays the <see cref="EditorDialog"/>.
        /// </summary>
        public static void DisplayEditorDialog(TransactionGroup tg)
        {
            EditorDialog ed = new EditorDialog(tg);

            try
            {
                // The buttons that allow for the user to preview changes are disabled until
                // a valid prefab has been selected.
                ed.DisableButtons();

                // Collect prefabs embedded in the document.
                ed.ViewModel.CollectBelvodorPrefabs();
                ed.PreSelectValue();

                // ShowDialog blocks until the window closes. If setup throws, the window is closed
                // and the exception is passed on to the caller.
                ed.ShowDialog();
            }
            catch (Exception)
            {
                ed.Close();
                throw;
            }
        }

        /// <summary>
        /// Makes sure the <see cref="EditorDialog"/> is represented as a child window of Revit.
        /// </summary>
        private void SetWindowOwner()
        {
            WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
        }

        /// <summary>
        /// Disables the buttons.
        /// </summary>
        private void DisableButtons()
        {
            this.update_btn.IsEnabled = false;
            this.showAll_radio.IsEnabled = false;
            this.hideNonPipes_radio.IsEnabled = false;
            this.hidePipes_radio.IsEnabled = false;
        }

        /// <summary>
        /// Enables the buttons.
        /// </summary>
        private void EnableButtons()
        {
            this.update_btn.IsEnabled = true;
            this.showAll_radio.IsEnabled = true;
            this.hideNonPipes_radio.IsEnabled = true;
            this.hidePipes_radio.IsEnabled = true;
        }

        /// <summary>
        /// Resets view display selection and activates the update button.
        /// </summary>
        private void ResetEditionButtons()
        {
            this.hideNonPipes_radio.IsChecked = false;
            this.hidePipes_radio.IsChecked = false;
            this.showAll_radio.IsChecked = false;
            this.update_btn.IsEnabled = true;
        }

        // Handles pre-selection of items in cbox.

        /// <summary>
        /// If the doc object has extensible storage with prefab data and if the active view is
        /// the assemblyview listed in the prefab data, then preselect that view.
        /// An arguement could be made that this design should be moved to <see cref="EditorViewModel"/>.
        /// </summary>
        private void PreSelectValue()
        {
            ElementId active_id = this.UIDoc.ActiveView.Id;
            // With no prefabs the first combo entry is selected, and the selection handler then
            // returns early, so the buttons stay disabled.
            if (this.ViewModel.NoBelvodorPrefabs)
            {
                this.selectorCBox.SelectedIndex = 0;
            }
            else if (this.ViewModel.BelvodorPrefabSheets.Contains(active_id))
            {
                this.selectorCBox.Text = this.ViewModel.BelvodorPrefabSheets.GetText(active_id);
                this.EnableButtons();
            }
        }

        private void SelectorCBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards the cast below, which assumes every added item is a SheetRow.
            if (this.ViewModel.NoBelvodorPrefabs)
            { // If there are no prefabs then there is no need to try to react to a selection.
                return;
            }

            // ResetEditionButtons clears the radios after enabling them, so no display mode stays
            // checked once a different sheet is picked.
            this.EnableButtons();

            // Resets the WPF checkButtons. I don't know why but the
            // binding to the logic just doesn't work.
            this.ResetEditionButtons();

            // Only the first added item is used; the combo box allows single selection.
            ElementId id = ((SheetRow)e.AddedItems[0]).Id;

            // The chosen sheet becomes Revit's active view and the view model's target for the
            // display and update actions.
            this.UIDoc.ActiveView = this.ViewModel.ActiveView = Context.Current.Doc.GetElement(id) as View;
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Update(this);
            // Update is disabled after running once and is enabled again only by a new sheet
            // selection.
            update_btn.IsEnabled = false;
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.Apply();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.Cancel();
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.OK();
            this.Close();
        }

        private void ShowAll_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.ShowAll();
        }

        private void HidePipes_Check(object sender, RoutedEventArgs e)
        {
            this.ViewModel.HidePipes();
        }

        private void HideNonPipes_Check(object sender, RoutedEventArgs e)
        {
            this.ViewModel.HideNonPipes();
        }

        private void HideAll_Check(object sender, RoutedEventArgs e)
        {
            this.ViewModel.HideAll();
        }

        private void IgnoreAndRenumber_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no item is chosen. The selection is cleared afterwards so the same
            // item is not submitted twice.
            if (this.itemToIgnore_cbox.SelectedItem is not string pos)
            {
                return;
            }

            ViewModel.IgnoreRemoveAndRenumber(pos);
            this.itemToIgnore_cbox.SelectedItem = null;
        }

        private void CheckAll_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.CheckAllChanged();
        }

        private void CheckAllViews_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.CheckAllViewsChanged();
        }
    }
}

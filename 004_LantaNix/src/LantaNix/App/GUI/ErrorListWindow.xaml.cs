/*
 * Code-behind for the error list window. It builds the view model from the window name, the items,
 * the external events and their handlers, then binds that view model as the DataContext. When the
 * window closes, the view model is closed as well.
 */
using System.Collections.Generic;
using System.Windows;
using Autodesk.Revit.UI;
using LantaNix.App.Data;
using LantaNix.App.Logic;
using LantaNix.App.ViewModel;
using LantaNix.Utilities.GUI;

namespace LantaNix.App.GUI
{
    public partial class ErrorListWindow
    {
        public ErrorWindowViewModel ErrorWindowViewModel { get; set; }

        public ErrorListWindow(string windowName, List<ErrorItemInfo> nonConvertedItemInfos, ExternalEvent exShowEvent, ShowErrorItemHandler handler, ExternalEvent exIgnoreEvent, IgnoreErrorItemHandler ignoreHandler)
        {
            SetWindowOwner();
            ErrorWindowViewModel = new ErrorWindowViewModel(windowName, nonConvertedItemInfos, exShowEvent, handler, exIgnoreEvent, ignoreHandler);
            InitializeComponent();
            // The DataContext is set after the XAML has loaded, so bindings resolve against this
            // view model.
            DataContext = ErrorWindowViewModel;
        }

        private void SetWindowOwner()
        {
            WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Passes the window's close on to its view model.
            ErrorWindowViewModel.Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

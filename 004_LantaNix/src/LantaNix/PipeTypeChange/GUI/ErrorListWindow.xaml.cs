/*
 * Window that lists items that were not converted and lets the user show or ignore each one.
 * Clicks do not touch the document directly: they put the row's item on a handler and raise its
 * external event, and Revit later runs the handler's Execute. The view model is updated at once on
 * ignore, while the stored report changes only when the ignore handler runs. Closing the window
 * disposes both events and drops the handlers.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.Logic;
using LantaNix.PipeTypeChange.ViewModel;
using LantaNix.Utilities.GUI;

namespace LantaNix.PipeTypeChange.GUI
{
    public partial class ErrorListWindow : Window
    {
        public Document ActiveDoc { get; set; }
        public ErrorWindowViewModel ErrorWindowViewModel { get; set; }
        private ShowNonConvertedItemHandler ShowHandler { get; set; }
        private IgnoreNonCovertedItemHandler IgnoreHandler { get; set; }
        private ExternalEvent ExShowEvent { get; set; }
        private ExternalEvent ExIgnoreEvent { get; set; }

        public ErrorListWindow(List<NonConvertedItemInfo> nonConvertedItemInfos,
            Document activeDoc,
            ExternalEvent exShowEvent,
            ShowNonConvertedItemHandler handler,
            ExternalEvent exIgnoreEvent,
            IgnoreNonCovertedItemHandler ignoreHandler)
        {
            // Sets the owner from WindowHandleSearch.MainWindowHandle before the XAML components
            // are loaded.
            SetWindowOwner();
            ActiveDoc = activeDoc;

            ErrorWindowViewModel = new ErrorWindowViewModel(nonConvertedItemInfos);

            ExShowEvent = exShowEvent;
            ShowHandler = handler;

            ExIgnoreEvent = exIgnoreEvent;
            IgnoreHandler = ignoreHandler;

            InitializeComponent();
            // Each row's buttons inherit a NonConvertedItemInfo from this binding, which the click
            // handlers read from the sender.
            DataContext = ErrorWindowViewModel;
        }

        private void SetWindowOwner()
        {
            var handle = WindowHandleSearch.MainWindowHandle;
            handle.SetAsOwner(this);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Both events are disposed here, so they cannot be raised once the window has closed.
            ExShowEvent.Dispose();
            ExIgnoreEvent.Dispose();

            ExShowEvent = null;
            ShowHandler = null;

            ExIgnoreEvent = null;
            IgnoreHandler = null;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void IgnoreBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            // A button not bound to an item gives null, and the click then does nothing.
            NonConvertedItemInfo nonConvertedItemInfo = btn.DataContext as NonConvertedItemInfo;
            if (nonConvertedItemInfo != null)
            {
                ErrorWindowViewModel.IgnoreItem(nonConvertedItemInfo);

                // The handler reads this property when Revit runs Execute, so it must be set
                // before Raise.
                IgnoreHandler.IgnoredItemInfo = nonConvertedItemInfo;
                ExIgnoreEvent.Raise();
            }
        }

        private void ShowBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            NonConvertedItemInfo nonConvertedItemInfo = btn.DataContext as NonConvertedItemInfo;
            if (nonConvertedItemInfo != null)
            {
                // Only the element id is passed, and the show handler reads it when its event
                // runs.
                ShowHandler.ElementIdToShow = nonConvertedItemInfo.ElId;
                ExShowEvent.Raise();
            }
        }
    }
}

/*
 * Code-behind of a modal dialog that lists system types as checkboxes. On confirmation it copies
 * system line graphics onto nested family components in the chosen views, fills system parameters
 * for the selected types, or both. The constructor copies the element list into SystemsList, which
 * is bound through DataContext = this. CommitChanges runs from Apply or OK. applyBtnClicked and
 * the Apply button's enabled state stop OK from repeating work already applied, and checking a box
 * re-arms it. Result stays null after OK and is "Cancelled" after Cancel or any other close.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using LantaNix.ErrorManagement;
using LantaNix.PipeSystemEditor.Translations;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;

namespace LantaNix.PipeSystemEditor;

/// <summary>
///     Interaction logic for PipeSystemWindow.xaml
/// </summary>
public partial class PipeSystemWindow
{
    /// <summary>
    /// Set after Apply so that OK skips a second commit; cleared whenever a checkbox is checked.
    /// </summary>
    public bool applyBtnClicked = false;
    /// <summary>
    /// Lets Window_Closed tell a close through OK from any other close.
    /// </summary>
    private bool okClicked = false;

    public PipeSystemWindow(IEnumerable<Element> listaSystemow, Document doc)
    {
        Doc = doc;
        _listaSystemow = listaSystemow;
        SetWindowOwner();
        WindowExtensions.SetUpBelvodorStyle(this);
        InitializeComponent();
        // Every row starts unselected. The list is filled before DataContext is assigned, so the
        // bindings read the filled collection.
        CreateCheckBoxList();
        DataContext = this; // set datacontext to this
    }

    public string Result { get; set; }

    private void CreateCheckBoxList()
    {
        SystemsList = [];
        foreach (var item in _listaSystemow)
            SystemsList.Add( // dodajemy system do listy boolstring
                new BoolStringClass
                {
                    IsSelected = false ,
                    Name = item.Name ,
                    Id = item.Id
                }
            );
    }

    public ObservableCollection<BoolStringClass> SystemsList { get; set; }

    private IProgressDialogAbort ProgressWindow { get; set; }
    #region properties

    private Document Doc { get; set; }
    private LogFile LogFile => Context.Current.LogFile;

    private IEnumerable<Element> _listaSystemow { get; set; }

    #endregion properties

    #region eventhandlers

    private void SetWindowOwner()
    {
        var uiDocument = WindowHandleSearch.MainWindowHandle;
        uiDocument.SetAsOwner(this);
    }

    private void CommitChanges()
    {
        // Only checked rows are processed; when none are checked, the fixers receive an empty id
        // sequence.
        var filteredSystemsList = SystemsList.Where(item => item.IsSelected).ToList();
        var viewColl = new FilteredElementCollector(Doc)
            .OfClass(typeof(View)).ToList();
        var viewList = new List<View>();
        var test = $"Full list of views in document:\n";
        foreach (View item in viewColl)
        {
            test = $"{test}{item.Name}, {item.ViewType}\n";
            // Templates are excluded, and only plan, 3D, section, detail and elevation views are
            // kept. The full list of views is still written to the log through test.
            if (!item.IsTemplate &&
                (item.ViewType == ViewType.FloorPlan || item.ViewType == ViewType.ThreeD
                 || item.ViewType == ViewType.Section || item.ViewType == ViewType.Detail
                 || item.ViewType == ViewType.Elevation))
            {
                viewList.Add(item);
            }
        }
        var numberOfInvestigatedViews = viewList.Count();
        const int threshold = 10;
        // The warning appears only when coloring is requested for more than 10 views: 11
        // qualifying views trigger it, 10 do not. If the dialog's choice is true, the list is
        // reduced to the active view alone.
        if ((SystemColorCheckBox.IsChecked ?? false) && numberOfInvestigatedViews > threshold)
        {
            var warningDialog = new ViewWarning(this);
            warningDialog.DisplayDialog();
            if (warningDialog.GetViewChoice())
            {
                viewList.Clear();
                viewList.Add(Doc.ActiveView);
            }
        }
        test = $"{test}{Translations.PipeSystemEditorDict.FilteredViewsToApplyColor}";
        foreach (var item in viewList)
        {
            test = $"{test}{item.Name}, {item.ViewType}\n";
        }
        LogFile.AppendLine(test);
        // The dialog is stored on the shared context as well as locally, so code reading
        // Context.Current.IProgDialogA sees the same window.
        ProgressWindow = Context.Current.IProgDialogA = ProgWindowWrapper.DisplayProgWindow(PipeSystemEditorDict.Processing, true);
        if (SystemColorCheckBox.IsChecked ?? false)
        {
            var systemColorFixer = new SystemColorFixer();
            // Both fixers get the same selected ids. When both boxes are checked, coloring runs
            // before the parameters step.
            systemColorFixer.FixSystemColor(filteredSystemsList.Select(s => s.Id), viewList);
            LogFile.AppendLine($"color applied for nested components successfully");
        }
        if (SystemParCloneCheckBox.IsChecked ?? false)
        {
            var systemParFillInData = new SystemParametersFixer();
            systemParFillInData.AddSysParameter(filteredSystemsList.Select(s => s.Id));
            LogFile.AppendLine($"system parameters added and filled in");
        }
        ProgressWindow.Close();
    }

    #endregion eventhandlers

    #region checkboxes_and_buttons

    private void Window_Closed(object sender, EventArgs e)
    {
        if (!okClicked) Result = "Cancelled";
    }

    private void Button_Click_Cancel(object sender, RoutedEventArgs e)
    {
        Result = "Cancelled";
        Close();
    }

    private void Button_Click_OK(object sender, RoutedEventArgs e)
    {
        okClicked = true;
        // Commits only if Apply has not already committed the current settings and Apply is
        // enabled. CheckBoxZone_Checked turns Apply on when an action box is checked, and Apply
        // turns it off.
        if (!applyBtnClicked && Apply.IsEnabled) CommitChanges();
        Close();
    }

    private void Button_Click_Apply(object sender, RoutedEventArgs e)
    {
        CommitChanges();
        applyBtnClicked = true;
        Apply.IsEnabled = false;
    }

    /// <summary>
    /// Any check re-arms Apply and clears applyBtnClicked, so the next OK commits again.
    /// </summary>
    private void CheckBoxZone_Checked(object sender, RoutedEventArgs e)
    {
        if ((SystemColorCheckBox.IsChecked ?? false) ||
            (SystemParCloneCheckBox.IsChecked ?? false))
            Apply.IsEnabled = true;
        applyBtnClicked = false;
    }

    #endregion
    #region subclasses

    /// <summary>
    /// Row model for the checkbox list. Id is what CommitChanges passes to the fixers, and Name
    /// holds the type's name.
    /// </summary>
    public class BoolStringClass
    {
        public bool IsSelected { get; set; }
        public string Name { get; set; }
        public ElementId Id { get; set; }
    }

    #endregion subclasses
}

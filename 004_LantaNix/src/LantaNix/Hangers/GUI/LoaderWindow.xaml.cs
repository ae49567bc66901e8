/*
 * Dialog for choosing a saved hanger configuration; ShowHangerLoaderWindow shows it modally and,
 * when it is accepted, hands back the configuration at the pack's chosen index.
 */
using System.Windows;
using Autodesk.Revit.DB;
using LantaNix.Hangers.Data;
using LantaNix.Hangers.Services;
using LantaNix.Hangers.Translations;
using LantaNix.Hangers.ViewModel;
using LantaNix.Utilities.GUI;
using LantaNix.Utilities.GUI.Interfaces;
using LantaNix.Utilities.GUI.ViewModel;

namespace LantaNix.Hangers.GUI;

public partial class LoaderWindow : Window, IClosable
{
    public LoaderWindow(Document doc)
    {
        SetWindowOwner();
        InitializeComponent();
        // The report control's view model is passed on only when it is a ReportControlViewModel;
        // otherwise the loader view model receives null.
        if (reportControl.DataContext is ReportControlViewModel rcvm)
        {
            ViewModel = new LoaderWindowViewModel(doc, new HangerDataEditorService(), rcvm);
        }
        else
        {
            ViewModel = new LoaderWindowViewModel(doc, new HangerDataEditorService(), null);
        }
        DataContext = ViewModel;
    }

    /// <summary>
    /// Reads the static ViewModel that the constructor has just set, and uses the chosen index
    /// directly, so the index must lie within Hangers. A cancelled or closed dialog leaves data
    /// null and returns false.
    /// </summary>
    internal static bool ShowHangerLoaderWindow(Document doc, out HangerData data)
    {
        data = null;

        LoaderWindow window = new(doc);

        if (window.ShowDialog() ?? false)
        {
            data = ViewModel.HangerData.Hangers[ViewModel.HangerData.ChosenDataIndex];
            return true;
        }
        return false;
    }

    private void SetWindowOwner()
    {
        WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
    }

    /// <summary>
    /// Static, so each new LoaderWindow replaces the view model kept from the previous one.
    /// </summary>
    private static LoaderWindowViewModel ViewModel { get; set; }
}

/*
 * Code-behind for the hanger settings window: after loading its XAML, it builds the view model
 * from the document, the data pack and newly created level and hanger-distance editor services. It
 * then makes the application's main window its owner.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using LantaNix.Hangers.Data;
using LantaNix.Hangers.Services;
using LantaNix.Hangers.Translations;
using LantaNix.Hangers.ViewModel;
using LantaNix.Utilities.GUI;
using LantaNix.Utilities.GUI.Interfaces;

namespace LantaNix.Hangers.GUI;

/// <summary>
/// Interaction logic for HangerWindow.xaml
/// </summary>
public partial class HangerWindow : Window, IClosable
{
    internal HangerWindow(Document doc, HangerDataPack data)
    {
        InitializeComponent();
        LevelEditorService levelEditor = new();
        HangerDistanceEditorService hangerDistanceEditor = new();
        DataContext = new HangerWindowViewModel(doc, data, levelEditor, hangerDistanceEditor);
        SetWindowOwner();
    }
    private void SetWindowOwner()
    {
        WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
    }
}

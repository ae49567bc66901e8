/*
 * Shows a collection of category types for editing. The internal constructor loads the XAML, binds
 * a LevelWindowViewModel over the collection and gives the window an owner, and IClosable forwards
 * closing and the dialog result to Window.
 */
using System.Collections.ObjectModel;
using System.Windows;
using LantaNix.Hangers.Data;
using LantaNix.Hangers.ViewModel;
using LantaNix.Utilities.GUI;
using LantaNix.Utilities.GUI.Interfaces;

namespace LantaNix.Hangers.GUI;

public partial class LevelWindow : Window, IClosable
{
    /// <summary>
    /// Loads only the XAML, with no data context and no owner.
    /// </summary>
    public LevelWindow()
    {
        InitializeComponent();
    }

    internal LevelWindow(ObservableCollection<CategoryType> levelTypes)
    {
        InitializeComponent();
        DataContext = new LevelWindowViewModel(levelTypes);
        SetWindowOwner();
    }

    private void SetWindowOwner()
    {
        WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
    }

    #region Interface Implementation

    void IClosable.Close()
        => base.Close();

    bool? IClosable.DialogResult 
    { 
        get => base.DialogResult;
        set => base.DialogResult = value;
    }

    #endregion // IClosable Interface Implementation
}

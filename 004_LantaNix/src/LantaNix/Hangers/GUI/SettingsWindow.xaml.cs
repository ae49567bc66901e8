/*
 * Shows hanger settings. The internal constructor builds a SettingsWindowViewModel from the data
 * pack and the inch flag, then loads the XAML and assigns an owner, and IClosable forwards closing
 * and the dialog result to Window.
 */
using System.Windows;
using LantaNix.Hangers.Data;
using LantaNix.Hangers.ViewModel;
using LantaNix.Utilities.GUI;
using LantaNix.Utilities.GUI.Interfaces;

namespace LantaNix.Hangers.GUI;

public partial class SettingsWindow : Window, IClosable
{
    public SettingsWindow()
    {
        InitializeComponent();
    }

    internal SettingsWindow(HangerSettingsDataPack data, bool isInch)
    {
        // This is set before InitializeComponent, so the bindings created while the XAML loads
        // already see the view model.
        DataContext = new SettingsWindowViewModel(data, isInch);
        InitializeComponent();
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

/*
 * Modal dialog that asks for an assembly name and a preset, backed by a NameDialogViewModel built
 * from the names already in use. GetNameDialog shows it and blocks until it closes. Afterwards the
 * caller reads GivenName, SelectedPreset and IsOkClicked, which are filled only when OK is
 * pressed.
 */
using System.Collections.Generic;
using System.Windows;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;

namespace LantaNix.Prefab;

public partial class NameDialog
{
    private NameDialogViewModel NameDialogViewModel { get; set; }

    public string GivenName { get; set; }
    public Preset SelectedPreset { get; set; }
    public bool IsOkClicked { get; set; }

    private NameDialog(List<string> usedNames)
    {
        SetWindowOwner();
        WindowExtensions.SetUpBelvodorStyle(this);
        InitializeComponent();

        // reportControl exists only after InitializeComponent. If its DataContext is not a
        // ReportControlViewModel, the view model gets null instead.
        if (reportControl.DataContext is Utilities.GUI.ViewModel.ReportControlViewModel rcvm)
        {
            NameDialogViewModel = new NameDialogViewModel(usedNames, rcvm);
        }
        else
        {
            NameDialogViewModel = new NameDialogViewModel(usedNames, null);
        }

        DataContext = NameDialogViewModel;

        Loaded += NameDialog_Loaded;
    }

    private void NameDialog_Loaded(object sender, RoutedEventArgs e)
    {
        object dc = DataContext;

        // Close wiring is done on Loaded, and only when the DataContext implements ICloseWindows.
        if (dc is ICloseWindows viewModel)
        {
            viewModel.Close += () =>
            {
                Close();
            };

            Closing += (object s, System.ComponentModel.CancelEventArgs ce) =>
            {
                // A close not caused by OK is cancelled whenever the view model reports that it
                // cannot close.
                if(!IsOkClicked)
                {
                    ce.Cancel = !viewModel.CanClose();
                }
            };
        }
    }

    private void SetWindowOwner()
    {
        Utilities.GUI.WindowHandleSearch.MainWindowHandle.SetAsOwner(this);
    }

    public static NameDialog GetNameDialog(List<string>usedNames)
    {
        Context.Current.LogFile.AppendLine("Assembly name dialog displayed");
        NameDialog nmDialog = new(usedNames);
        nmDialog.ShowDialog();
        return nmDialog;
    }

    private void OkBtn_Click(object sender, RoutedEventArgs e)
    {
        GivenName = NameDialogViewModel.GivenName;
        SelectedPreset = NameDialogViewModel.PresetUtils.SelectedPreset;
        // Set before Close so that the Closing handler skips the CanClose check.
        IsOkClicked = true;
        Close();
    }

    private void SettingsBtn_Click(object sender, RoutedEventArgs e)
    {
        NameDialogViewModel.RunSettings();
    }
}

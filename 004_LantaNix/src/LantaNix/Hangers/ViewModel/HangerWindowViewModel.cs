/*
 * Holds three view models for a hanger setup GUI, all built on FunctionButtonsViewModelBase with
 * its save and undo hooks. HangerWindowViewModel edits the list of configurations in a
 * HangerDataPack and tracks the chosen one only through Data.ChosenDataIndex. Its commands copy or
 * remove entries and pass the chosen entry's settings and levels to injected editor services.
 * LevelWindowViewModel edits a level collection it receives by reference and keeps copies for
 * undo. LoaderWindowViewModel loads the pack from file, rebuilds the report after each edit and
 * saves the pack back.
 */
using System;
using Autodesk.Revit.DB;
using LantaNix.Hangers.Data;
using CategoryType = LantaNix.Hangers.Data.CategoryType;
using LantaNix.Hangers.Interfaces;
using Prism.Commands;
using LantaNix.Utilities.GUI;
using System.Windows.Input;
using System.Linq;
using System.Windows.Forms;
using LantaNix.Hangers.Translations;
using LantaNix.Utilities;
using LantaNix.Hangers.ViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LantaNix.Utilities.GUI.Interfaces;
using LantaNix.Utilities.GUI.ViewModel;
using LantaNix.Utilities.GUILibrary;

namespace LantaNix.Hangers.ViewModel;

internal class HangerWindowViewModel : FunctionButtonsViewModelBase
{
    /// <summary>
    /// Derived from the index on every read, so it returns null whenever the index is out of range,
    /// such as -1 after the first entry is removed.
    /// </summary>
    public HangerData ChosenData
    {
        get
        {
            if (Data.Hangers.Count > Data.ChosenDataIndex && Data.ChosenDataIndex >= 0)
            {
                return Data.Hangers[Data.ChosenDataIndex];
            }

            return null;
        }
    }

    public int ChosenIndex
    {
        get => Data.ChosenDataIndex;
        // Notifies every property derived from the index, and copies IsAllSelected into
        // SelectAllField only when the new index points at a real entry.
        set
        {
            Data.ChosenDataIndex = value;
            OnPropertyChanged(nameof(ChosenIndex));
            OnPropertyChanged(nameof(ChosenData));

            OnPropertyChanged(nameof(CanRemoveHangerData));
            if (ChosenData != null)
            {
                SelectAllField = ChosenData.IsAllSelected;
                OnPropertyChanged(nameof(SelectAllField));
            }

        }
    }
    /// <summary>
    /// Blocks removal only for the entry whose name matches this literal, ignoring case; with
    /// nothing chosen the name is null and the result is true.
    /// </summary>
    public bool CanRemoveHangerData => !string.Equals(ChosenData?.Name, "Belvodor_Default_Configuration", StringComparison.OrdinalIgnoreCase);

    public ICommand AddNewHangerDataCommand { get; set; }
    public ICommand RemoveHangerDataCommand { get; set; }
    public ICommand OpenSettingsWindowCommand { get; set; }
    public ICommand OpenLevelWindowCommand { get; set; }

    public ICommand CheckAllCategoriesCommand { get; set; }
    public IEnumerable<SpacingMethod> SpacingMethods => Enum.GetValues(typeof(SpacingMethod)).Cast<SpacingMethod>();

    public bool SelectAllField { get; set; }
    private ILevelEditorService LevelEditorService { get; set; }
    private IHangerDistanceEditorService HangerDistanceEditorService { get; set; }
    public HangerDataPack Data { get; set; }
    private Document Doc { get; set; }

    internal HangerWindowViewModel(Document doc, HangerDataPack data, ILevelEditorService levelEditorService, IHangerDistanceEditorService hangerDistanceEditorService)
    {
        Data = data;
        Doc = doc;
        HangerDistanceEditorService = hangerDistanceEditorService;
        LevelEditorService = levelEditorService;

        AddNewHangerDataCommand = new DelegateCommand<object>(AddNewHangerData);
        RemoveHangerDataCommand = new DelegateCommand<object>(RemoveHangerData);
        OpenSettingsWindowCommand = new DelegateCommand<object>(OpenSettingsWindow);
        OpenLevelWindowCommand = new DelegateCommand<object>(OpenLevelWindow);
        CheckAllCategoriesCommand = new DelegateCommand<object>(CheckAllCategories);
    }

    /// <summary>
    /// Makes a copy of the chosen entry, proposing its name plus CopyText, and selects the copy; a
    /// name that clashes, ignoring case, needs confirmation to overwrite.
    /// </summary>
    private void AddNewHangerData(object obj)
    {
        if (ChosenData == null)
        {
            return;
        }
        if (GuiUtilities.InputText(ChosenData.Name + HangersDict.CopyText, HangersDict.NewName, out string newName))
        {

            // Sprawdź, czy istnieje element z taką samą nazwą (bez rozróżniania wielkości liter)
            var elementToRemove = Data.Hangers
                .Where(x => string.Equals(x.Name, newName, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();

            if (elementToRemove != null)
            {
                var result = System.Windows.Forms.MessageBox.Show(HangersDict.HangerOverwrite, HangersDict.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    // Captured before removal because removal shifts indices, and ChosenData would
                    // then resolve to a different entry, e.g. chosen index 2 with the clash at
                    // index 0 would yield the old index 3.
                    var sourceData = ChosenData;
                    // Usuń istniejący element
                    Data.Hangers.Remove(elementToRemove);

                    // Dodaj nowy element
                    Data.Hangers.Add(new HangerData(newName, sourceData));
                    // The new entry is appended, so the last index selects it.
                    ChosenIndex = Data.Hangers.Count - 1;
                }
                else
                {
                    // Declining leaves the list and selection unchanged.
                    GuiUtils.ShowWarningDialog(HangersDict.Warning, HangersDict.NameInUseMessage);
                }
            }
            else
            {
                Data.Hangers.Add(new HangerData(newName, ChosenData));
                ChosenIndex = Data.Hangers.Count - 1;
            }
        }

    }

    /// <summary>
    /// The entry is captured before the index is decremented, and the previous entry is selected;
    /// removing index 0 sets -1, so ChosenData becomes null until another entry is picked.
    /// </summary>
    private void RemoveHangerData(object obj)
    {
        var objectToRemove = ChosenData;
        ChosenIndex = ChosenIndex - 1;
        OnPropertyChanged(nameof(ChosenIndex));
        OnPropertyChanged(nameof(ChosenData));
        Data.Hangers.Remove(objectToRemove);

    }

    private void OpenSettingsWindow(object obj)
    {
        if (ChosenData == null)
        {
            return;
        }
        // Ensures the settings object exists before it is handed to the editor, which works on it
        // in place.
        ChosenData.CreateMissingHangerSettingsData();
        HangerDistanceEditorService.EditHangerDistanceTable(ChosenData.ChosenHangerSettingsData, ChosenData.IsInch);
        OnPropertyChanged(nameof(ChosenData));
        // Raised on the entry as well, so bindings to its settings name refresh after the editor
        // returns.
        ChosenData.OnPropertyChanged(nameof(HangerData.ChosenSettingsName));

    }

    private void OpenLevelWindow(object obj)
    {
        if (ChosenData == null)
        {
            return;
        }
        // The level editor changes the entry's LevelTypes collection directly, so only a refresh
        // is needed afterwards.
        LevelEditorService.EditLevels(ChosenData.LevelTypes);
        OnPropertyChanged(nameof(ChosenData));
    }
    private void CheckAllCategories(object obj)
    {
        // The parameter is expected to be the check box state; any non-bool argument does nothing.
        if (obj is bool b && ChosenData != null)
        {
            foreach (var cat in ChosenData.CategoryTypes)
            {
                cat.IsChecked = b;
            }
            ChosenData.LevelSelected = b;
            OnPropertyChanged(nameof(ChosenData));
            ChosenData.OnPropertyChanged(nameof(HangerData.CategoryTypes));
        }
    }
    protected override void UndoChanges()
    {
        // Discards the in-memory edits by reading the file again, with no report controller, and
        // replacing the list and index.
        var info = HangerDataPack.TryGetFromFile(Doc, null);

        Data.Hangers = info.Hangers;
        Data.ChosenDataIndex = info.ChosenDataIndex;
    }
    protected override void SaveChanges()
    {
        Data.SaveToFile();
        base.SaveChanges();
    }



}

/// <summary>
/// Edits the same collection instance the caller passes in, so changes show up in the caller's data
/// without any copy back.
/// </summary>
internal class LevelWindowViewModel : FunctionButtonsViewModelBase
{

    public ICommand CheckAllLevelsCommand { get; set; }
    public bool SelectAllField { get; set; }

    public ObservableCollection<CategoryType> LevelTypes { get; set; } = new ObservableCollection<CategoryType>();
    public ObservableCollection<CategoryType> BackupLevelTypes { get; set; } = new ObservableCollection<CategoryType>();

    public LevelWindowViewModel(ObservableCollection<CategoryType> levelTypes)
    {
        LevelTypes = levelTypes;
        foreach (var level in LevelTypes)
        {
            // The copy constructor gives independent snapshots, so later edits to the live items
            // do not touch the backup.
            BackupLevelTypes.Add(new CategoryType(level));
        }

        CheckAllLevelsCommand = new DelegateCommand<object>(CheckAllLevels);
        // True only if every level is checked; an empty list also gives true.
        var result = true;
        foreach (var levelType in LevelTypes)
        {
            result = result && levelType.IsChecked;
        }
        SelectAllField = result;
    }

    private void CheckAllLevels(object obj)
    {
        if (obj is bool b)
        {
            foreach (var level in LevelTypes)
            {
                level.IsChecked = b;
            }
            OnPropertyChanged(nameof(LevelTypes));
        }
    }
    protected override void UndoChanges()
    {
        // Refills the original instance instead of replacing it, so the caller's reference sees
        // the restored items, which are the backup copies.
        LevelTypes.Clear();
        foreach (var item in BackupLevelTypes)
        {
            LevelTypes.Add(item);
        }
    }
}

/// <summary>
/// Loads the pack from file as soon as it is built and shows a report for the chosen configuration.
/// </summary>
internal class LoaderWindowViewModel : FunctionButtonsViewModelBase
{
    public HangerDataPack HangerData { get; set; }
    public ICommand OpenHangerEditionCommand { get; set; }
    private IHangerDataEditorService HangerDataEditorService { get; set; }
    public ReportControlViewModel ReportControlViewModel { get; set; }

    private Document Doc { get; set; }

    public LoaderWindowViewModel(Document doc, IHangerDataEditorService hangerDataEditorService, ReportControlViewModel reportControlViewModel)
    {
        ReportControlViewModel = reportControlViewModel;
        Doc = doc;
        HangerData = HangerDataPack.TryGetFromFile(doc, reportControlViewModel.ReportController);
        HangerDataEditorService = hangerDataEditorService;
        OpenHangerEditionCommand = new DelegateCommand<IClosable>(OpenHangerEdition);

        // No report is made if loading returned null or no entry is chosen.
        HangerData?.ChosenData?.CreateReport(ReportControlViewModel.ReportController);
    }



    private void OpenHangerEdition(IClosable window)
    {
        HangerDataEditorService.EditHangerData(Doc, HangerData);
        // Rebuilt after the editor returns, because that editor may have changed the chosen entry
        // or its settings.
        HangerData?.ChosenData?.CreateReport(ReportControlViewModel.ReportController);
    }


    protected override void SaveChanges()
    {
        HangerData.SaveToFile();
        base.SaveChanges();
    }
}

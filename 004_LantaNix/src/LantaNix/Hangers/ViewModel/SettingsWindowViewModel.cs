/*
 * Backs the settings dialog that edits a list of named hanger settings entries, each holding a
 * table of rows. The constructor saves the chosen index and a copy of each entry, so that
 * UndoChanges can restore them. Commands copy the chosen entry under a new name, remove it, or
 * append and remove rows. ChosenIndex is the single selection state, and ChosenData and
 * CanRemoveHanger are derived from it. SaveChanges writes the data table through its own save
 * method.
 */
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Windows.Input;
using Prism.Commands;
using LantaNix.Hangers.Data;
using LantaNix.Hangers.Translations;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;
using LantaNix.Utilities.GUILibrary;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

#nullable disable
namespace LantaNix.Hangers.ViewModel
{
  internal class SettingsWindowViewModel : FunctionButtonsViewModelBase
  {
    /// <summary>
    /// The chosen index at construction time, put back by UndoChanges.
    /// </summary>
    private readonly int backupChosenData;

    public HangerSettingsDataPack Data { get; set; }

    public ObservableCollection<HangerSettingsData> BackupHangerDataList { get; set; } = [];

    public ICommand AddNewHangerDataCommand { get; set; }

    public ICommand RemoveHangerDataCommand { get; set; }

    public ICommand AddNewHangerDataRowCommand { get; set; }

    public ICommand RemoveHangerDataRowCommand { get; set; }

    public bool IsInch { get; set; }

    public SettingsWindowViewModel()
    {
    }

    internal SettingsWindowViewModel(HangerSettingsDataPack data, bool isInch)
    {
      this.backupChosenData = data.ChosenDataIndex;
      this.Data = data;
      this.IsInch = isInch;
      // UndoChanges puts these entries back in place of the edited list.
      foreach (HangerSettingsData hangerData in data.DataTable.HangerDataList)
        this.BackupHangerDataList.Add(new HangerSettingsData(hangerData, true));
      this.AddNewHangerDataCommand = new DelegateCommand<object>(new Action<object>(this.AddNewHangerData));
      this.RemoveHangerDataCommand = new DelegateCommand<object>(new Action<object>(this.RemoveHangerData));
      this.AddNewHangerDataRowCommand = new DelegateCommand<object>(new Action<object>(this.AddNewHangerDataRow));
      this.RemoveHangerDataRowCommand = new DelegateCommand<object>(new Action<object>(this.RemoveHangerDataRow));
    }

    public int ChosenIndex
    {
      get => this.Data.ChosenDataIndex;
      // Also raises notifications for ChosenData and CanRemoveHanger, since both are derived from
      // this index.
      set
      {
        this.Data.ChosenDataIndex = value;
        this.OnPropertyChanged(nameof (ChosenIndex));
        this.OnPropertyChanged("ChosenData");
        this.OnPropertyChanged("CanRemoveHanger");
      }
    }

    public HangerSettingsData ChosenData
    {
      get
      {
        // Null whenever the index is out of range, for example -1 after the first entry was
        // removed.
        return this.Data.DataTable.HangerDataList.Count > this.Data.ChosenDataIndex && this.Data.ChosenDataIndex >= 0 ? this.Data.DataTable.HangerDataList[this.Data.ChosenDataIndex] : (HangerSettingsData) null;
      }
    }

    public bool CanRemoveHanger
    {
      get
      {
        // False only for the one reserved entry name, compared ignoring case; true when nothing is
        // chosen.
        return !string.Equals(this.ChosenData?.Name, "Belvodor_AS+_Sitech+_PVC", StringComparison.OrdinalIgnoreCase);
      }
    }

    private void AddNewHangerData(object obj)
    {
      string newName;
      HangerSettingsData chosenData = this.ChosenData;
      if (chosenData == null)
        return;
      // The default text is the chosen name plus the copy suffix; a cancelled input leaves the
      // list unchanged.
      if (!GuiUtilities.InputText(chosenData.Name + HangersDict.CopyText, HangersDict.NewName, out newName))
        return;
      // The match ignores case, so a name that differs only in case counts as taken.
      HangerSettingsData hangerSettingsData = this.Data.DataTable.HangerDataList.Where(x => string.Equals(x.Name, newName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
      if (hangerSettingsData == null)
      {
        this.Data.DataTable.HangerDataList.Add(new HangerSettingsData(this.ChosenData, false, newName));
        // Selects the new copy, which is always appended at the end.
        this.ChosenIndex = this.Data.DataTable.HangerDataList.Count - 1;
      }
      else if (MessageBox.Show(HangersDict.HangerOverwrite, HangersDict.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
      {
        // After confirmation, the old entry with that name is dropped and the copy is appended, so
        // the copy moves to the end of the list.
        this.Data.DataTable.HangerDataList.Remove(hangerSettingsData);
        this.Data.DataTable.HangerDataList.Add(new HangerSettingsData(chosenData, false, newName));
        this.ChosenIndex = this.Data.DataTable.HangerDataList.Count - 1;
      }
      else
        GuiUtils.ShowWarningDialog(HangersDict.Warning, HangersDict.NameInUseMessage);
    }

    private void RemoveHangerData(object obj)
    {
      HangerSettingsData chosenData = this.ChosenData;
      // The index is lowered before the removal: with three entries and index 2, the selection
      // moves to 1 and the old entry 2 is then removed. From index 0 it becomes -1, and nothing is
      // chosen.
      --this.ChosenIndex;
      this.Data.DataTable.HangerDataList.Remove(chosenData);
    }

    private void AddNewHangerDataRow(object obj)
    {
      this.ChosenData?.HangerSettingsDataTable.Add(new HangerSettingsDataRow(0.0, 0.0, 0.0));
    }

    private void RemoveHangerDataRow(object obj)
    {
      if (this.ChosenData == null || this.ChosenData.HangerSettingsDataTable.Count <= 0)
        return;
      // Always removes the last row, whichever row is selected.
      ChosenData.HangerSettingsDataTable.RemoveAt(ChosenData.HangerSettingsDataTable.Count - 1);
    }

    protected override void UndoChanges()
    {
      this.Data.DataTable.HangerDataList.Clear();
      foreach (HangerSettingsData backup in this.BackupHangerDataList)
        this.Data.DataTable.HangerDataList.Add(backup);
      // This writes the backing value directly, so no ChosenIndex change notification is raised
      // here.
      this.Data.ChosenDataIndex = this.backupChosenData;
      base.UndoChanges();
    }

    protected override void SaveChanges()
    {
      // The data table is saved before the base save step runs.
      this.Data.DataTable.SaveToFile();
      base.SaveChanges();
    }
  }
}

/*
 * A named table of hanger setting rows, each with OD, horizontal and vertical values, which can be
 * copied into an independent table.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using LantaNix.Translations;
using LantaNix.Utilities.GUI;

namespace LantaNix.Hangers.Data;

internal class HangerSettingsData : NotifyPropertyChangeBase
{
    public string Name { get => name; set { name = value; OnPropertyChanged(); } }
    private string name = "";
    public ObservableCollection<HangerSettingsDataRow> HangerSettingsDataTable { get; set; } = [];

    /// <summary>
    /// Marked for JSON deserialization, which passes the stored name through this constructor.
    /// </summary>
    [JsonConstructor]
    public HangerSettingsData(string name)
    {
        Name = name;
    }
    public HangerSettingsData(HangerSettingsData copy, bool silentCopy) : this(copy, silentCopy, "") { }
    /// <summary>
    /// With silentCopy the name is kept as it is. Otherwise a non-empty newName replaces it, and an
    /// empty one appends CommonDict.CopyText to the original. Rows are rebuilt as new objects, so
    /// editing the copy leaves the source table unchanged.
    /// </summary>
    public HangerSettingsData(HangerSettingsData copy, bool silentCopy, string newName)
    {
        Name = copy.Name;
        if (!silentCopy)
        {
            if (newName == "")
            {
                Name += CommonDict.CopyText;
            }
            else
            {
                Name = newName;
            }
        }

        HangerSettingsDataTable = [];
        foreach (var item in copy.HangerSettingsDataTable)
        {
            HangerSettingsDataTable.Add(new HangerSettingsDataRow(item.OD, item.Horizontal, item.Vertical));
        }
    }
}

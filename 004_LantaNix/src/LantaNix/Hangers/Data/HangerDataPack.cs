/*
 * Holds the list of saved hanger configurations and which one is chosen, and stores the list as
 * indented JSON in the add-in files directory. TryGetFromFile loads that file, falling back to an
 * empty pack, and reconciles every configuration with the open document. It also records the
 * report controller that later selection changes write to.
 */
using System.Collections.ObjectModel;
using System.IO;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using LantaNix.Properties;
using LantaNix.Utilities.GUI;
using LantaNix.Utilities.GUI.Interfaces;

namespace LantaNix.Hangers.Data;

internal class HangerDataPack : NotifyPropertyChangeBase
{
    public ObservableCollection<HangerData> Hangers { get; set; } = [];
    /// <summary>
    /// Static, so all packs share it; it keeps the controller from the last TryGetFromFile call
    /// that passed one.
    /// </summary>
    private static IReportControler reportController;

    private int chosenDataIndex;

    /// <summary>
    /// Setting the index also rebuilds the report for the newly chosen configuration; nothing
    /// happens when the index is out of range or no controller is recorded.
    /// </summary>
    public int ChosenDataIndex
    {
        get => chosenDataIndex;

        set
        {
            chosenDataIndex = value;
            OnPropertyChanged();
            ChosenData?.CreateReport(reportController);
        }
    }

    [JsonIgnore()]
    public HangerData ChosenData
    {
        get
        {
            // Returns null for any index outside 0 to Count - 1, e.g. -1, or any index into an
            // empty list.
            if (Hangers.Count > ChosenDataIndex && ChosenDataIndex >= 0)
            {

                return Hangers[ChosenDataIndex];
            }
            else
            {
                return null;
            }
        }
    }


    /// <summary>
    /// Overwrites the settings file with the whole pack; members marked JsonIgnore, such as
    /// candidate images, are left out.
    /// </summary>
    public void SaveToFile()
    {
        var json = JsonConvert.SerializeObject(this, Formatting.Indented);
        File.WriteAllText(Path.Combine(BelvodorApp.AddInFilesDirectory, Resources.HangerSettingsFilePath), json);
    }

    /// <summary>
    /// A missing file or unparsable JSON yields an empty pack; read errors from ReadAllText are not
    /// caught here.
    /// </summary>
    public static HangerDataPack TryGetFromFile(Document doc, IReportControler repControler)
    {
        HangerDataPack data = null;
        if (File.Exists(Path.Combine(BelvodorApp.AddInFilesDirectory, Resources.HangerSettingsFilePath)))
        {
            string json = File.ReadAllText(Path.Combine(BelvodorApp.AddInFilesDirectory, Resources.HangerSettingsFilePath));
            try
            {
                data = JsonConvert.DeserializeObject<HangerDataPack>(json);
            }
            catch
            {
            }
        }
        data ??= new();
        // A null controller leaves the previously recorded one in place.
        if (repControler is not null)
        {
            reportController = repControler;
        }
        // ResolveImages must run before SelectedHangerCandidate can find the stored id.
        foreach (var item in data.Hangers)
        {
            item.ResolveLevels(doc);
            item.ResolveImages(doc);
            item.ResolveCategories(doc);
        }
        return data;
    }

}

/*
 * Holds one named hanger configuration: which categories and levels to attach to, the chosen
 * hanger type, the spacing method with its distances, and a settings pack. Persisted members
 * round-trip through JSON. The candidate list and the computed display strings are ignored by JSON
 * and rebuilt against the open document after loading, by ResolveLevels, ResolveImages and
 * ResolveCategories. CreateReport turns the current state into report lines. Once a hanger
 * candidate is selected, ToUserDefinedHangerSettingInternalUnits converts the state into a model
 * in internal units.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using LantaNix.Hangers.Translations;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;
using LantaNix.Utilities.GUI.Interfaces;

namespace LantaNix.Hangers.Data;

internal class HangerData : NotifyPropertyChangeBase
{
    private string name = "";
    private SpacingMethod chosenSpacingMethod = SpacingMethod.Auto;


    public SpacingMethod ChosenSpacingMethod { get => chosenSpacingMethod; set { chosenSpacingMethod = value; OnPropertyChanged(); } }

    public string Name { get => name; set { name = value; OnPropertyChanged(); } }

    /// <summary>
    /// True only when LevelSelected is set and every category is checked; with no categories it
    /// equals LevelSelected. Nothing in this class raises a change notification for it.
    /// </summary>
    [JsonIgnore()]
    public bool IsAllSelected
    {
        get
        {
            bool returnBool = true;

            returnBool = returnBool && levelSelected;
            foreach (var item in CategoryTypes)
            {
                returnBool = returnBool && item.IsChecked;
            }

            return returnBool;
        }
    }
    /// <summary>
    /// Holds the selected candidate's Id value, not a position in HangerCandidates; it is
    /// serialized, so the selection survives a reload once the candidates are rebuilt.
    /// </summary>
    private long selectedCandidateIndex;

    /// <summary>
    /// Also notifies LevelString, because that text is empty whenever LevelSelected is false.
    /// </summary>
    public bool LevelSelected { get => levelSelected; set { levelSelected = value; OnPropertyChanged(); OnPropertyChanged(nameof(LevelString)); } }
    private bool levelSelected = false;

    /// <summary>
    /// Lists the checked level names, each followed by a newline, so the result ends with one; e.g.
    /// checked "L1" and "L2" give "L1\nL2\n". It is empty when levels are not selected or none are
    /// checked.
    /// </summary>
    [JsonIgnore()]
    public string LevelString
    {
        get
        {
            string returnString = "";
            if (LevelSelected)
            {
                foreach (var item in LevelTypes)
                {
                    if (item.IsChecked)
                    {
                        returnString += item.Name + Environment.NewLine;
                    }
                }
            }
            return returnString;
        }
    }

    /// <summary>
    /// Returns the candidate whose Id equals SelectedCandidateIndex, or null when none matches,
    /// e.g. when the stored type is no longer among the document's hanger families. The setter
    /// stores only the Id and notifies CanConfirm, which depends on this lookup.
    /// </summary>
    [JsonIgnore()]
    public HangerCandidate SelectedHangerCandidate
    {
        get => HangerCandidates.Where(x => x.Id == SelectedCandidateIndex).FirstOrDefault();
        set { SelectedCandidateIndex = value.Id; OnPropertyChanged(); OnPropertyChanged(nameof(CanConfirm)); }
    }

    /// <summary>
    /// Creates an empty settings pack first if none exists, then reads the name of the table entry
    /// at the pack's ChosenDataIndex, so that index must lie within the list.
    /// </summary>
    [JsonIgnore()]
    public string ChosenSettingsName { get { CreateMissingHangerSettingsData(); return ChosenHangerSettingsData.DataTable.HangerDataList[ChosenHangerSettingsData.ChosenDataIndex].Name; } }
    /// <summary>
    /// May be null after construction or loading; CreateMissingHangerSettingsData fills it on
    /// demand before it is read.
    /// </summary>
    public HangerSettingsDataPack ChosenHangerSettingsData { get; set; } = null;

    public long SelectedCandidateIndex { get => selectedCandidateIndex; set => selectedCandidateIndex = value; }

    /// <summary>
    /// Persisted with their checked states; ResolveCategories and ResolveLevels reconcile them with
    /// the document after loading.
    /// </summary>
    public ObservableCollection<CategoryType> CategoryTypes { get; set; } = [];
    public ObservableCollection<CategoryType> LevelTypes { get; set; } = [];
    /// <summary>
    /// Not serialized because it holds images; ResolveImages rebuilds it from the document.
    /// </summary>
    [JsonIgnore()]
    public ObservableCollection<HangerCandidate> HangerCandidates { get; set; } = [];


    /// <summary>
    /// False whenever the stored id matches no candidate. This guards
    /// ToUserDefinedHangerSettingInternalUnits, which reads the selected candidate's Id and Name.
    /// </summary>
    public bool CanConfirm => SelectedHangerCandidate is not null;
    /// <summary>
    /// These distances and the offset are in millimeters or inches depending on IsInch; they are
    /// converted only in ToUserDefinedHangerSettingInternalUnits.
    /// </summary>
    public int MaxDistance { get; set; } = 100;
    public int MinDistance { get; set; } = 100;
    public double Offset { get; set; } = 10;
    public int NumberOfHangers { get; set; } = 10;
    public double SpacingDistance { get; set; } = 10;
    public bool IsInch { get; set; } = true;

    public HangerData()
    {
        Name = string.Empty;
    }


    /// <summary>
    /// Copies data under a new name. Category and level entries are cloned item by item, so
    /// checking one copy leaves the other unchanged, but HangerCandidates is the same collection
    /// instance. A new settings pack is created from the source's ChosenDataIndex only.
    /// </summary>
    public HangerData(string name, HangerData data)
    {
        foreach (var item in data.CategoryTypes)
        {
            CategoryTypes.Add(new CategoryType(item));
        }
        foreach (var item in data.LevelTypes)
        {
            LevelTypes.Add(new CategoryType(item));
        }
        HangerCandidates = data.HangerCandidates;
        ChosenHangerSettingsData = data.ChosenHangerSettingsData is null ? null : new HangerSettingsDataPack(data.ChosenHangerSettingsData.ChosenDataIndex);
        Name = name;
        ChosenSpacingMethod = data.ChosenSpacingMethod; ;
        LevelSelected = data.LevelSelected;
        MaxDistance = data.MaxDistance;
        MinDistance = data.MinDistance;
        Offset = data.Offset;
        NumberOfHangers = data.NumberOfHangers;
        SpacingDistance = data.SpacingDistance;
        IsInch = data.IsInch;
        SelectedCandidateIndex = data.SelectedCandidateIndex;
    }
    /// <summary>
    /// Creates a default settings pack when none exists, so callers can read
    /// ChosenHangerSettingsData without a null check; an existing pack is kept.
    /// </summary>
    public void CreateMissingHangerSettingsData()
    {
        if (ChosenHangerSettingsData is null)
        {
            ChosenHangerSettingsData = new();
        }
    }
    /// <summary>
    /// For each of five fixed built-in categories, Single finds the one matching entry and renames
    /// it to the current translated label. If there is no match, or more than one, Single throws
    /// and the catch appends a new unchecked entry; e.g. a pack saved without Roofs gains an
    /// unchecked Roofs entry.
    /// </summary>
    public void ResolveCategories(Document doc)
    {
        try
        {
            CategoryTypes.Where(x => x.Id == (long)BuiltInCategory.OST_Walls).Single().Name = HangersDict.Walls;
        }
        catch (Exception)
        {
            CategoryTypes.Add(new CategoryType(HangersDict.Walls, (long)BuiltInCategory.OST_Walls, false));
        }
        try
        {
            CategoryTypes.Where(x => x.Id == (long)BuiltInCategory.OST_Floors).Single().Name = HangersDict.Floors;
        }
        catch (Exception)
        {
            CategoryTypes.Add(new CategoryType(HangersDict.Floors, (long)BuiltInCategory.OST_Floors, false));
        }
        try
        {
            CategoryTypes.Where(x => x.Id == (long)BuiltInCategory.OST_Columns).Single().Name = HangersDict.Columns;
        }
        catch (Exception)
        {
            CategoryTypes.Add(new CategoryType(HangersDict.Columns, (long)BuiltInCategory.OST_Columns, false));
        }
        try
        {
            CategoryTypes.Where(x => x.Id == (long)BuiltInCategory.OST_Roofs).Single().Name = HangersDict.Roofs;
        }
        catch (Exception)
        {
            CategoryTypes.Add(new CategoryType(HangersDict.Roofs, (long)BuiltInCategory.OST_Roofs, false));
        }
        try
        {
            CategoryTypes.Where(x => x.Id == (long)BuiltInCategory.OST_MechanicalEquipment).Single().Name = HangersDict.MechanicalEquipment;
        }
        catch (Exception)
        {
            CategoryTypes.Add(new CategoryType(HangersDict.MechanicalEquipment, (long)BuiltInCategory.OST_MechanicalEquipment, false));
        }
    }
    /// <summary>
    /// Builds a fresh candidate list from every type of every family that FindHangerFamilies
    /// returns. Each candidate is labelled "FamilyName: TypeName", keyed by the type's element id
    /// value, and given a 125 by 125 preview converted for WPF; the bitmap is disposed after
    /// conversion. The new list replaces HangerCandidates, so SelectedHangerCandidate then resolves
    /// against the document's current types.
    /// </summary>
    public void ResolveImages(Document doc)
    {
        var selectHangerList = new ObservableCollection<HangerCandidate>();
        foreach (var item in FindHangerFamilies(doc))
        {
            foreach (var id in item.GetFamilySymbolIds())
            {
                var symbol = doc.GetElement(id) as ElementType;
                using var preview = symbol.GetPreviewImage(new System.Drawing.Size(125, 125));
                var image = Utils.ConvertBitmapToBitmapSource(preview);

                selectHangerList.Add(new HangerCandidate(symbol.FamilyName + ": " + symbol.Name, symbol.Id.Value, (ImageSource)image));
            }
        }
        HangerCandidates = selectHangerList;
    }
    /// <summary>
    /// Rebuilds LevelTypes from the document's levels. A level stays checked only if a saved entry
    /// with the same name and id was checked; every other level is added unchecked, and saved
    /// levels that are no longer in the document are dropped. E.g. saved "Level 1" id 311 checked,
    /// document has Level 1 (311) and Level 2: Level 1 stays checked and Level 2 is unchecked;
    /// renaming Level 1 would uncheck it.
    /// </summary>
    public void ResolveLevels(Document doc)
    {
        var levelTypesTemp = new ObservableCollection<CategoryType>();

        var levels = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Levels).ToList();

        foreach (var level in levels)
        {
            bool isAdded = false;
            foreach (var type in LevelTypes)
            {
                if (type.Name == level.Name && type.Id == level.Id.Value && type.IsChecked)
                {
                    levelTypesTemp.Add(new CategoryType(level.Name, level.Id.Value, type.IsChecked));
                    isAdded = true;
                    break;
                }
            }
            if (!isAdded)
            {
                levelTypesTemp.Add(new CategoryType(level.Name, level.Id.Value, false));
            }
        }

        LevelTypes = levelTypesTemp;
    }

    /// <summary>
    /// Does nothing when rcvm is null, since the type test fails; otherwise it clears the report
    /// and rebuilds it. A missing hanger is inserted at the start, and it is the only entry added
    /// with a last argument of true. The spacing line shown depends on ChosenSpacingMethod. The
    /// attach-to line joins the checked categories and then, if LevelSelected, the checked levels,
    /// each followed by ", ".
    /// </summary>
    public void CreateReport(IReportControler rcvm)
    {
        if (rcvm is IReportControler)
        {
            rcvm.ClearInfo();
            if (SelectedHangerCandidate is null)
            {
                rcvm.AddInfoToStart(HangersDict.HangerError, HangersDict.ChooseHanger, true);
            }
            else
            {
                rcvm.AddInfo(HangersDict.ChosenHanger, SelectedHangerCandidate.Name, false);
            }
            rcvm.AddInfo(HangersDict.MaxDistance, MaxDistance.ToString(), false);
            rcvm.AddInfo(HangersDict.MinDistance, MinDistance.ToString(), false);
            rcvm.AddInfo(HangersDict.SpacingMethod, new SpacingMethodTextConverter().ConvertSingleValue(ChosenSpacingMethod), false);
            if (ChosenSpacingMethod == SpacingMethod.Equal)
            {
                rcvm.AddInfo(HangersDict.NumberOfHangers, NumberOfHangers.ToString(), false);
            }
            else if (ChosenSpacingMethod == SpacingMethod.DefinedByUser)
            {
                rcvm.AddInfo(HangersDict.Distance, SpacingDistance.ToString(), false);
            }
            else if (ChosenSpacingMethod == SpacingMethod.Auto)
            {
                // Reading ChosenSettingsName creates a settings pack if none exists yet.
                rcvm.AddInfo(HangersDict.SpacingTable, ChosenSettingsName, false);
            }
            rcvm.AddInfo(HangersDict.PipeOffset, Offset.ToString(), false);
            string attachHangersToString = "";
            foreach (var item in CategoryTypes)
            {
                if (item.IsChecked)
                {
                    attachHangersToString += item.Name + ", ";
                }
            }
            if (LevelSelected)
            {
                foreach (var item in LevelTypes)
                {
                    if (item.IsChecked)
                    {
                        attachHangersToString += item.Name + ", ";
                    }
                }
            }
            rcvm.AddInfo(HangersDict.AttachTo, attachHangersToString, false);
        }

    }

    /// <summary>
    /// Requires a selected candidate, since it reads SelectedHangerCandidate's Id and Name. The
    /// attach targets are the ids of checked categories plus, when LevelSelected, the ids of
    /// checked levels.
    /// </summary>
    public UserDefinedHangerSettingInternalUnits ToUserDefinedHangerSettingInternalUnits()
    {
        var model = new UserDefinedHangerSettingInternalUnits();

        foreach (var item in CategoryTypes)
        {
            if (item.IsChecked)
            {
                model.AttachHangersTo.Add(item.Id);
            }
        }
        if (LevelSelected)
        {
            foreach (var item in LevelTypes)
            {
                if (item.IsChecked)
                {
                    model.AttachHangersTo.Add(item.Id);
                }
            }
        }
        CreateMissingHangerSettingsData();
        model.SelectedHangerSymbolId = SelectedHangerCandidate.Id;
        model.SelectedHangerSymbolName = SelectedHangerCandidate.Name;
        model.SpacingMethod = ChosenSpacingMethod;
        model.NumberOfHangers = NumberOfHangers;
        model.HangerSettingsDataRows = [];
        // Table rows are always converted from millimeters, whatever IsInch says.
        foreach (var item in ChosenHangerSettingsData.HangerSettingsDataRows)
        {
            model.HangerSettingsDataRows.Add(new(
                UnitConversionUtils.ConvertToInternalUnits(item.OD, BelvodorUnit.Millimeters),
                UnitConversionUtils.ConvertToInternalUnits(item.Horizontal, BelvodorUnit.Millimeters),
                UnitConversionUtils.ConvertToInternalUnits(item.Vertical, BelvodorUnit.Millimeters)));
        }

        // Only the four user distances follow IsInch; e.g. Offset 10 is read as 10 inches when
        // IsInch is true and 10 millimeters when false, then converted to internal units.
        if (!IsInch)
        {
            model.SpacingDistance = UnitConversionUtils.ConvertToInternalUnits(SpacingDistance, BelvodorUnit.Millimeters);
            model.DistanceFromCurveEndPoints = UnitConversionUtils.ConvertToInternalUnits(Offset, BelvodorUnit.Millimeters);
            model.MinDistance = UnitConversionUtils.ConvertToInternalUnits(MinDistance, BelvodorUnit.Millimeters);
            model.MaxDistance = UnitConversionUtils.ConvertToInternalUnits(MaxDistance, BelvodorUnit.Millimeters);
        }
        else
        {
            model.SpacingDistance = UnitConversionUtils.ConvertToInternalUnits(SpacingDistance, BelvodorUnit.Inch);
            model.DistanceFromCurveEndPoints = UnitConversionUtils.ConvertToInternalUnits(Offset, BelvodorUnit.Inch);
            model.MinDistance = UnitConversionUtils.ConvertToInternalUnits(MinDistance, BelvodorUnit.Inch);
            model.MaxDistance = UnitConversionUtils.ConvertToInternalUnits(MaxDistance, BelvodorUnit.Inch);
        }

        return model;
    }
    /// <summary>
    /// Returns a lazy query over the document's families, keeping those that
    /// ValidationUtils.IsBelvodorHanger accepts; the query runs again each time it is enumerated.
    /// </summary>
    public static IEnumerable<Family> FindHangerFamilies(Document doc)
    {
        return new FilteredElementCollector(doc).OfClass(typeof(Family)).Where(x => ValidationUtils.IsBelvodorHanger(x)).Cast<Family>();
    }
}

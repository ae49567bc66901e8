/*
 * Builds the preset choices for assembling prefab sheets in a Revit document and keeps the presets
 * in a JSON file. InitializePresetOptions reads the file and collects scales, title block sizes
 * and view templates from the model. It then adds a default preset if there is none and re-sorts
 * the presets by name. SelectPreset then ties the chosen preset to the shared ViewSettings and
 * SheetSizes lists. AddPreset copies the selected preset, and SavePresetsToFile writes the whole
 * PrefabPresets object back.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LantaNix.Prefab.Data;
using LantaNix.Template;

namespace LantaNix.Prefab
{
    public class PresetSettingsUtils
    {
        /// <summary>
        /// Holds the preset list and the selected index; this object is what gets written to and
        /// read from the JSON file.
        /// </summary>
        public PrefabPresets PrefabPresets { get; set; } = new PrefabPresets();

        /// <summary>
        /// Stays null until SelectPreset runs, and AddPreset needs it set.
        /// </summary>
        public Preset SelectedPreset { get; set; }
        public List<string> Scales { get; set; }
        public List<ViewSetting> ViewSettings { get; set; }
        public List<ElementInfo> SheetSizes { get; set; }
        /// <summary>
        /// Only assigned when GetTitleBlocks has to load a title block into the model.
        /// </summary>
        TitleBlock TitleBlockTemplate { get; set; }

        /// <summary>
        /// The file sits in the add-in's local directory, so presets are shared across documents
        /// rather than stored per model.
        /// </summary>
        public static string FilePath => Path.Combine(BelvodorApp.AddInLocalFilesDirectory, "PrefabPresets_2025.json");


        /// <summary>
        /// Each call appends the file's presets to whatever SourcePresets already holds. Calling it
        /// twice on one instance therefore duplicates them.
        /// </summary>
        public void InitializePresetOptions(Document activeDoc)
        {
            PrefabPresets presetsFromFile = TryGetPresetsFromFile();
            // SheetSizes and ViewSettings must be filled before MakeDefaultPreset runs, since it
            // reads both.
            Scales = CreateScales();
            SheetSizes = GetTitleBlocks(activeDoc);
            ViewSettings = CreateDefaultViewSettings(activeDoc);
            
            // Add the presets from the file to the settings
            PrefabPresets.SourcePresets.AddRange(presetsFromFile.SourcePresets);


            // add a default preset if none exists
            if (PrefabPresets.SourcePresets.Where(x => x.IsDefaultPreset == true).Count() == 0)
            {
                var defaultPreset = MakeDefaultPreset(activeDoc);
                PrefabPresets.SourcePresets.Add(defaultPreset);
            }
            // SelectedIndex in the file indexes the file's order, so the chosen preset is taken
            // before the list is re-sorted by name and found again after.
            var chosenPreset = PrefabPresets.SourcePresets.ElementAtOrDefault(presetsFromFile.SelectedIndex);

            // If SelectedIndex was out of range, chosenPreset is null and IndexOf gives -1.
            // SelectPreset later turns -1 into 0.
            PrefabPresets.SourcePresets = PrefabPresets.SourcePresets.OrderBy(i => i.Name).ToList();
            PrefabPresets.SelectedIndex = PrefabPresets.SourcePresets.IndexOf(chosenPreset);
        }

        /// <summary>
        /// Needs at least one entry in SheetSizes, because the fallback indexes SheetSizes[0].
        /// </summary>
        Preset MakeDefaultPreset(Document activeDoc)
        {
            var newPreset = new Preset()
            {
                Name = "Belvodor_default_preset",
                PrefixName = "Prefab_assembly_",
                IsFittingsTag = true,
                IsPipesTag = true,
                SelectedScale = "1:20",
                SelectedSheetSize = SheetSizes.FirstOrDefault(x => x.FamilyName.ToLower().Contains("belvodor")) != null ?
                                SheetSizes.FirstOrDefault(x => x.FamilyName.ToLower().Contains("belvodor")) : SheetSizes[0],
                PresetViews = CreateDefaultPrefabViewPresets()
            };
            newPreset.IsDefaultPreset = true;
            return newPreset;
        }
        /// <summary>
        /// Builds one view preset per orientation in ViewSettings, all switched on.
        /// </summary>
        List<PrefabViewPreset> CreateDefaultPrefabViewPresets()
        {
            var newPrefabViewPresets = new List<PrefabViewPreset>();
            foreach (var viewSetting in ViewSettings)
            {
                var newPrefabViewPreset = new PrefabViewPreset()
                { 
                    BelvodorPrefabViewOrientation = viewSetting.BelvodorPrefabViewOrientation,
                    IsAssigned = viewSetting.IsAssigned,
                    IsSelected = true,
                    SelectedViewTemplate = new ViewTemplateInfo()
                    {
                        ElementIdInt = viewSetting.AvailableViewTemplates[0].ElementIdInt,
                        Name = viewSetting.AvailableViewTemplates[0].Name,
                    }
                };
                newPrefabViewPresets.Add(newPrefabViewPreset);
            }
            return newPrefabViewPresets;
        }

        public List<ElementInfo> GetTitleBlocks(Document activeDoc)
        {
            var sheetSizes = new List<ElementInfo>();
            // Collects title block types (FamilySymbol) only, not placed title blocks.
            var titleBlocks = (from x in new FilteredElementCollector(activeDoc).OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_TitleBlocks).Cast<FamilySymbol>()
                               select x).Select(x => x).ToList();

            // A title block is loaded when none exists or none has "belvodor" in its type name,
            // then the collector runs again so the loaded types appear in the list.
            if (titleBlocks.Count == 0 || !titleBlocks.Any(x => x.Name.ToLower().Contains("belvodor")))
            {
                // Import type
                TitleBlockTemplate = new TitleBlock(activeDoc);
                // Loading changes the document, so the list has to be collected again afterwards.
                TitleBlockTemplate.LoadElementIfNeccessary();
                titleBlocks = (from x in new FilteredElementCollector(activeDoc).OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_TitleBlocks).Cast<FamilySymbol>()
                               select x).Select(x => x).ToList();
            }

            foreach (FamilySymbol elem in titleBlocks)
            {
                var newSheetInfo = new ElementInfo();
                newSheetInfo.Name = elem.Name;
                newSheetInfo.FamilyName = elem.FamilyName;
                // Id.Value is a long. SelectPreset later matches sheet sizes by this IdLong.
                newSheetInfo.IdLong = elem.Id.Value;

                sheetSizes.Add(newSheetInfo);
            }
            return sheetSizes;
        }

        List<ViewSetting> CreateDefaultViewSettings(Document activeDoc)
        {
            //  get all view templates
            var allViews = new FilteredElementCollector(activeDoc)
                                .OfClass(typeof(View))
                                .Cast<View>()
                                .Where(v => v.IsTemplate);
            var viewSettings = new List<ViewSetting>();

            // One ViewSetting is made for every value of the orientation enum.
            foreach (BelvodorPrefabViewOrientation newBelvodorPrefabViewOrientation in Enum.GetValues(typeof(BelvodorPrefabViewOrientation)))
            {
                var newViewSetting = new ViewSetting();
                newViewSetting.BelvodorPrefabViewOrientation = newBelvodorPrefabViewOrientation;
                newViewSetting.AvailableViewTemplates = new List<ViewTemplateInfo>{ new ViewTemplateInfo()
                                                                        {
                                                                            // "None" is always first. With two elevation
                                                                            // templates in the model, a non-3D orientation gets
                                                                            // three entries: None, then the two templates.
                                                                            ElementIdInt = ElementId.InvalidElementId.Value,
                                                                            Name = "None"
                                                                        } };

                if (newBelvodorPrefabViewOrientation == BelvodorPrefabViewOrientation.ThreeD)
                {
                    var threeDTemplates = allViews.Where(x => x.ViewType == ViewType.ThreeD);
                    foreach (var newViewTemplates in threeDTemplates)
                    {
                        newViewSetting.AvailableViewTemplates.Add(new ViewTemplateInfo()
                        {
                            ElementIdInt = newViewTemplates.Id.Value,
                            Name = newViewTemplates.Name
                        });
                    }
                }
                else
                {
                    // Every orientation other than ThreeD is offered elevation templates.
                    var elevationElements = allViews.Where(x => x.ViewType == ViewType.Elevation);
                    foreach (var newElevationElem in elevationElements)
                    {
                        newViewSetting.AvailableViewTemplates.Add(new ViewTemplateInfo()
                        {
                            ElementIdInt = newElevationElem.Id.Value,
                            Name = newElevationElem.Name
                        });
                    }
                }

                // New view settings start on "None".
                newViewSetting.SelectedViewTemplateInfo = newViewSetting.AvailableViewTemplates[0];
                viewSettings.Add(newViewSetting);
            }
            return viewSettings;
        }

        List<string> CreateScales()
        {
            // The list includes "1:20", the scale the default preset uses.
            return new List<string>
            {
                "1:1",
                "1:2",
                "1:5",
                "1:10",
                "1:20",
                "1:25",
                "1:50",
                "1:100",
                "1:200",
                "1:500",
                "1:1000",
                "1:2000",
                "1:5000"
            };
        }

        /// <summary>
        /// Makes the preset at the index the selected one and points the view settings, the chosen
        /// templates and the sheet size at what the model offers.
        /// </summary>
        public void SelectPreset(int index)
        {
            // An index below zero or past the end selects the first preset. For example, -1 from
            // InitializePresetOptions becomes 0.
            PrefabPresets.SelectedIndex = index >= 0 && index < PrefabPresets.SourcePresets.Count ? index : 0;
            SelectedPreset = PrefabPresets.SourcePresets[PrefabPresets.SelectedIndex];
            // Swaps the stored sheet size for the matching instance in SheetSizes by id, so a list
            // control can select it by reference. An id not in the model keeps the stored object.
            SelectedPreset.SelectedSheetSize = SheetSizes.FirstOrDefault(x => x.IdLong == SelectedPreset.SelectedSheetSize?.IdLong) ?? SelectedPreset.SelectedSheetSize;

            foreach (var viewSetting in ViewSettings)
            {
                // A preset missing an orientation gets a new view preset appended, so after this
                // loop every orientation has one.
                var presetView = SelectedPreset.PresetViews.FirstOrDefault(x => x.BelvodorPrefabViewOrientation == viewSetting.BelvodorPrefabViewOrientation);
                if (presetView == null)
                {
                    presetView = new PrefabViewPreset() { BelvodorPrefabViewOrientation = viewSetting.BelvodorPrefabViewOrientation };
                    SelectedPreset.PresetViews.Add(presetView);
                }

                // Links the shared view setting to the selected preset's entry for that
                // orientation, so edits made through the view setting reach the preset.
                viewSetting.PrefabViewPresetRef = presetView;
                // A template that is no longer in the model falls back to "None".
                viewSetting.SelectedViewTemplateInfo = viewSetting.AvailableViewTemplates.FirstOrDefault(x => x.ElementIdInt == presetView.SelectedViewTemplate?.ElementIdInt)
                    ?? viewSetting.AvailableViewTemplates[0];
            }
        }

        /// <summary>
        /// Adds a copy of the selected preset under a new name and selects it.
        /// </summary>
        public void AddPreset(string name)
        {
            // A JSON round trip gives a deep copy, so edits to the new preset do not change the
            // one it came from.
            var newPreset = JsonConvert.DeserializeObject<Preset>(JsonConvert.SerializeObject(SelectedPreset));
            newPreset.Name = name;
            newPreset.IsDefaultPreset = false;
            PrefabPresets.SourcePresets.Add(newPreset);
            // The new preset is added at the end and not re-sorted, so its index is Count - 1.
            SelectPreset(PrefabPresets.SourcePresets.Count - 1);
        }

        public void SavePresetsToFile()
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // Overwrites the file with every preset and the selected index.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(PrefabPresets, Formatting.Indented));
        }

        public PrefabPresets TryGetPresetsFromFile()
        {
            PrefabPresets result = null;
            // A missing file, malformed JSON or a JSON null all end in an empty PrefabPresets.
            // Errors from reading the file itself are not caught.
            if (File.Exists(FilePath))
            {
                var jsonStringFromFile = File.ReadAllText(FilePath);
                try
                {
                    result = JsonConvert.DeserializeObject<PrefabPresets>(jsonStringFromFile);
                }
                catch
                { }
            }
            if (result == null)
            {
                result = new PrefabPresets();
            }
            return result;
        }
    }
}

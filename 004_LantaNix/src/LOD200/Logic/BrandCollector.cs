/*
 * Finds schedules, pipe types, duct and conduit elements, and families in the active Revit
 * document that match a manufacturer and a product-series value from the replace settings, and
 * groups them into hiding configs. Collect creates a fresh BrandElementCollection and then runs
 * each collector in turn. Each collector builds a dictionary from element to its matching
 * ReplaceSetting query and appends one config to HidingConfigs. Every match also needs its series
 * value to appear in SwitchCommand.CurrentInstance.CompatibleSystems, so that list must be set
 * before Collect runs.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LOD200.Commands;
using LOD200.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using LantaNix;
using LantaNix.ErrorManagement;

namespace LOD200.Logic
{
    public class BrandCollector
    {
        /// <summary>
        /// Built-in parameter id read from every type and family symbol below as the manufacturer
        /// value.
        /// </summary>
        private const BuiltInParameter ManufacturerParameter = (BuiltInParameter)(-1010108);

        /// <summary>
        /// Stays null until Collect runs. Callers must call Collect before reading it, and each
        /// call replaces the previous collection.
        /// </summary>
        public BrandElementCollection BrandElementCollection { get; set; } = null;

        public Document ActiveDoc { get; }

        public IEnumerable<ReplaceSetting> ReplaceSettings { get; }

        /// <summary>
        /// Resolved once from the document in the constructor. It is null when the document has no
        /// shared parameter with that GUID, and then no schedule passes IsCompatibleSchedule.
        /// </summary>
        private SharedParameterElement ProductSerie { get; }

        /// <summary>
        /// Read through Context.Current on every access, so it always writes to the current
        /// context's log.
        /// </summary>
        private LogFile Log => Context.Current.LogFile;

        public BrandCollector(Document activeDoc, IEnumerable<ReplaceSetting> replaceSettings)
        {
            ActiveDoc = activeDoc;
            ReplaceSettings = replaceSettings;
            // The same GUID is passed to get_Parameter in the collectors, so schedule fields and
            // element parameters refer to one shared parameter.
            ProductSerie = SharedParameterElement.Lookup(activeDoc, new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d"));
        }

        public void Collect()
        {
            // A new collection is made on each call, so configs from an earlier run are not kept.
            BrandElementCollection = new BrandElementCollection(ActiveDoc);

            // HidingConfigs receives the four schedule configs first, then pipe, family (fitting),
            // duct and conduit configs, in that order.
            CollectBelvodorSchedules();
            CollectBelvodorPipeTypes();
            CollectBelvodorFamilies();
            CollectBelvodorDuctTypes();
            CollectBelvodorConduits();
        }

        private void CollectBelvodorSchedules()
        {
            Log.AppendLine("Begin collecting schedules to hide");

            // Keys are schedules, and values are the matching ReplaceSetting queries returned by
            // IsCompatibleSchedule.
            var fittingSchedules = new Dictionary<Element, IEnumerable<ReplaceSetting>>();
            var pipeSchedules = new Dictionary<Element, IEnumerable<ReplaceSetting>>();
            var ductSchedules = new Dictionary<Element, IEnumerable<ReplaceSetting>>();
            var conduitSchedules = new Dictionary<Element, IEnumerable<ReplaceSetting>>();

            var schedules = new FilteredElementCollector(ActiveDoc).OfClass(typeof(ViewSchedule)).Cast<ViewSchedule>();
            // Every schedule is tested against every manufacturer name, so the cost is schedules
            // times manufacturers.
            var manufacturers = ReplaceSettingsSQLData.GetManufacturers();

            foreach (var schedule in schedules)
            {
                foreach (var producentName in manufacturers)
                {
                    if (IsCompatibleSchedule(schedule, producentName, out var replaceSettings))
                    {
                        var pipeCategoryId = new ElementId(BuiltInCategory.OST_PipeCurves);
                        var ductCategoryId = new ElementId(BuiltInCategory.OST_DuctCurves);
                        var conduitCategoryId = new ElementId(BuiltInCategory.OST_Conduit);

                        // Routing uses the schedule definition's category. Pipe, duct and conduit
                        // curve schedules get their own dictionaries, and any other category
                        // counts as a fitting schedule.
                        if (schedule.Definition.CategoryId == pipeCategoryId)
                        {
                            pipeSchedules.Add(schedule, replaceSettings);
                        }
                        else if(schedule.Definition.CategoryId == ductCategoryId)
                        {
                            ductSchedules.Add(schedule, replaceSettings);
                        }
                        else if(schedule.Definition.CategoryId == conduitCategoryId)
                        {
                            conduitSchedules.Add(schedule, replaceSettings);
                        }
                        else
                        {
                            fittingSchedules.Add(schedule, replaceSettings);
                        }
                    }
                }
            }

            // A config is added even when its dictionary is empty, so HidingConfigs always gains
            // four schedule entries.
            BrandElementCollection.HidingConfigs.Add(new FittingScheduleHidingConfig(fittingSchedules));
            BrandElementCollection.HidingConfigs.Add(new PipeScheduleHidingConfig(pipeSchedules));
            BrandElementCollection.HidingConfigs.Add(new DuctScheduleHidingConfig(ductSchedules));
            BrandElementCollection.HidingConfigs.Add(new ConduitScheduleHidingConfig(conduitSchedules));

            Log.AppendElementListDetails("Collected fitting schedules:", new List<Element>(fittingSchedules.Keys));
            Log.AppendElementListDetails("Collected pipe schedules:", new List<Element>(pipeSchedules.Keys));
            Log.AppendElementListDetails("Collected duct schedules:", new List<Element>(ductSchedules.Keys));
            Log.AppendElementListDetails("Collected conduit schedules:", new List<Element>(conduitSchedules.Keys));
        }

        /// <summary>
        /// Applies four checks in order and returns false at the first one that fails: a name word,
        /// matching settings, a series field and a compatible filter value. Callers should use
        /// replaceSettings only when the result is true, because it may already hold a query on
        /// some false paths.
        /// </summary>
        private bool IsCompatibleSchedule(ViewSchedule schedule, string manufacturer, out IEnumerable<ReplaceSetting> replaceSettings)
        {
            replaceSettings = null;
            char[] separators = { ' ', '_' };

            //1. Czy schedule ma wyraz pasujacy do producenta?
            if(!schedule.Name.Split(separators, StringSplitOptions.RemoveEmptyEntries).Any(wyraz => { return wyraz.Equals(manufacturer, StringComparison.OrdinalIgnoreCase); }))
            {
                return false;
            }

            // 2. Czy istnieją definicje replaceSetting dla tego producenta i kategorii?
            var builtInCategory = (BuiltInCategory)schedule.Category.Id.Value;
            // This is a deferred LINQ query over ReplaceSettings. It runs again each time it is
            // enumerated, here by Count() and later by whoever reads the config.
            replaceSettings = ReplaceSettings.Where(x => x.Manufacturer.Equals(manufacturer, StringComparison.OrdinalIgnoreCase))
                .Where(x => x.Category.Equals(builtInCategory));
            if (replaceSettings.Count() == 0)
            {
                return false;
            }

            // 3. Czy schedule ma filtr na ProductSerie?
            var definition = schedule.Definition;
            // Looks for the schedule field bound to the ProductSerie shared parameter. The null
            // check on ProductSerie keeps the lambda from dereferencing a missing parameter.
            var pserieField = definition.GetFieldOrder().Select(id => definition.GetField(id))
                .SingleOrDefault(f => ProductSerie != null && f.HasSchedulableField && f.GetSchedulableField().ParameterId == ProductSerie.Id);
            if (pserieField == null)
            {
                return false;
            }

            // 4. Czy filtr ProductSerie ma wartość id systemu obecny w settings?
            ScheduleFilter filter = definition.GetFilters().SingleOrDefault(f => f.FieldId == pserieField.FieldId);
            // The filter's string value must be one of the systems that SwitchCommand currently
            // reports as compatible.
            return filter is not null && SwitchCommand.CurrentInstance.CompatibleSystems.Contains(filter.GetStringValue());
        }

        /// <summary>
        /// Selects pipe types whose manufacturer and series parameters both have values, whose
        /// series is compatible, and which have at least one setting matching manufacturer, system
        /// name and category.
        /// </summary>
        private void CollectBelvodorPipeTypes()
        {
            Log.AppendLine("Begin collecting pipe types to hide");

            var filteredPipeTypes = new Dictionary<Element, IEnumerable<ReplaceSetting>>();

            var pipeTypes = new FilteredElementCollector(ActiveDoc).OfClass(typeof(PipeType));
            foreach (PipeType type in pipeTypes)
            {
                // A type lacking either parameter, or having one without a value, is skipped.
                var typeManufacturer = type.get_Parameter(ManufacturerParameter);
                var typeProductSerie = type.get_Parameter(new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d"));

                if (typeManufacturer != null && typeManufacturer.HasValue && typeProductSerie != null && typeProductSerie.HasValue)
                {
                    var manufacturerValue = typeManufacturer.AsString();
                    var prodSerieValue = typeProductSerie.AsString();

                    if(SwitchCommand.CurrentInstance.CompatibleSystems.Contains(prodSerieValue))
                    {
                        var builtInCategory = (BuiltInCategory)type.Category.Id.Value;
                        var replaceSettings = ReplaceSettings
                            .Where(x => x.Manufacturer.Equals(manufacturerValue, StringComparison.OrdinalIgnoreCase))
                            .Where(x => x.SystemName.Equals(prodSerieValue, StringComparison.OrdinalIgnoreCase))
                            .Where(x => x.Category.Equals(builtInCategory));

                        // FirstOrDefault only tests whether the query is non-empty. The stored
                        // value is still the lazy query, not a materialised list.
                        if (replaceSettings.FirstOrDefault() != null)
                        {
                            filteredPipeTypes.Add(type, replaceSettings);
                        }
                    }
                }
            }

            BrandElementCollection.HidingConfigs.Add(new PipeHidingConfig(filteredPipeTypes));

            Log.AppendElementListDetails("Collected:", new List<Element>(filteredPipeTypes.Keys));
        }

        /// <summary>
        /// Uses the same matching rules as pipe types, but draws candidates from every element in
        /// the duct-curve category rather than from one class.
        /// </summary>
        private void CollectBelvodorDuctTypes()
        {
            Log.AppendLine("Begin collecting duct types to hide");

            var filteredDuctTypes = new Dictionary<Element, IEnumerable<ReplaceSetting>>();

            // Filters by category only, so the collector yields whatever elements in the document
            // carry that category.
            FilteredElementCollector ducttypes = new FilteredElementCollector(ActiveDoc).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_DuctCurves));

            foreach (var type in ducttypes)
            {
                var typeManufacturer = type.get_Parameter(ManufacturerParameter);
                var typeProductSerie = type.get_Parameter(new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d"));

                if (typeManufacturer != null && typeManufacturer.HasValue && typeProductSerie != null && typeProductSerie.HasValue)
                {
                    var manufacturerValue = typeManufacturer.AsString();
                    var prodSerieValue = typeProductSerie.AsString();

                    if (SwitchCommand.CurrentInstance.CompatibleSystems.Contains(prodSerieValue))
                    {
                        var builtInCategory = (BuiltInCategory)type.Category.Id.Value;
                        var replaceSettings = ReplaceSettings
                            .Where(x => x.Manufacturer.Equals(manufacturerValue, StringComparison.OrdinalIgnoreCase))
                            .Where(x => x.SystemName.Equals(prodSerieValue, StringComparison.OrdinalIgnoreCase))
                            .Where(x => x.Category.Equals(builtInCategory));

                        if (replaceSettings.FirstOrDefault() != null)
                        {
                            filteredDuctTypes.Add(type, replaceSettings);
                        }
                    }
                }
            }

            BrandElementCollection.HidingConfigs.Add(new DuctHidingConfig(filteredDuctTypes));

            Log.AppendElementListDetails("Collected:", new List<Element>(filteredDuctTypes.Keys));
        }

        /// <summary>
        /// Uses the same matching rules as ducts, applied to elements in the conduit category, and
        /// produces a ConduitHidingConfig.
        /// </summary>
        private void CollectBelvodorConduits()
        {
            Log.AppendLine("Begin collecting duct types to hide");

            var filteredConduits = new Dictionary<Element, IEnumerable<ReplaceSetting>>();

            FilteredElementCollector ducttypes = new FilteredElementCollector(ActiveDoc).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Conduit));

            foreach (var type in ducttypes)
            {
                var typeManufacturer = type.get_Parameter(ManufacturerParameter);
                var typeProductSerie = type.get_Parameter(new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d"));

                if (typeManufacturer != null && typeManufacturer.HasValue && typeProductSerie != null && typeProductSerie.HasValue)
                {
                    var manufacturerValue = typeManufacturer.AsString();
                    var prodSerieValue = typeProductSerie.AsString();

                    if (SwitchCommand.CurrentInstance.CompatibleSystems.Contains(prodSerieValue))
                    {
                        var builtInCategory = (BuiltInCategory)type.Category.Id.Value;
                        var replaceSettings = ReplaceSettings
                            .Where(x => x.Manufacturer.Equals(manufacturerValue, StringComparison.OrdinalIgnoreCase))
                            .Where(x => x.SystemName.Equals(prodSerieValue, StringComparison.OrdinalIgnoreCase))
                            .Where(x => x.Category.Equals(builtInCategory));

                        if (replaceSettings.FirstOrDefault() != null)
                        {
                            filteredConduits.Add(type, replaceSettings);
                        }
                    }
                }
            }

            BrandElementCollection.HidingConfigs.Add(new ConduitHidingConfig(filteredConduits));

            Log.AppendElementListDetails("Collected:", new List<Element>(filteredConduits.Keys));
        }

        /// <summary>
        /// Judges each family by its first symbol's parameters. Families with both values go
        /// through AddStandardFamilyReplceSetting, and all others go through the name-based
        /// fallback.
        /// </summary>
        private void CollectBelvodorFamilies()
        {
            Log.AppendLine("Begin collecting families to hide");

            var belvodorFam = new Dictionary<Element, IEnumerable<ReplaceSetting>>();

            var belvodorFamQuery = new FilteredElementCollector(ActiveDoc).OfClass(typeof(Family));
            var manufacturers = ReplaceSettingsSQLData.GetManufacturers();
            // Only the keys of this dictionary are consulted later, as system names to look for in
            // family names.
            var nieprefabyKategoriaABC = ReplaceSettingsSQLData.GetSystemReplacementNames();

            foreach (Family fam in belvodorFamQuery)
            {
                // A family with no symbols has no parameters to inspect, so it is skipped.
                ElementId firstId = fam.GetFamilySymbolIds().FirstOrDefault();
                if (firstId == null)
                {
                    continue;
                }

                var firstFamilySymbol = ActiveDoc.GetElement(firstId) as FamilySymbol;

                var famManufacturer = firstFamilySymbol.get_Parameter(ManufacturerParameter);
                var famProductSerie = firstFamilySymbol.get_Parameter(new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d"));

                // An incompatible series excludes the family before either path runs. A family
                // with no series value still reaches the name-based fallback.
                if (famProductSerie is not null && famProductSerie.HasValue)
                {
                    var productSerieStr = famProductSerie.AsString();

                    if (!SwitchCommand.CurrentInstance.CompatibleSystems.Contains(productSerieStr))
                    {
                        continue;
                    }
                }

                // If the series is present but the manufacturer is missing, this check fails, so
                // the family falls through to name matching.
                if (famManufacturer != null && famManufacturer.HasValue && famProductSerie != null && famProductSerie.HasValue)
                {
                    AddStandardFamilyReplceSetting(belvodorFam, fam, famManufacturer, famProductSerie);
                }
                else
                {
                    AddFamilyNameReplaceSettings(belvodorFam, manufacturers, nieprefabyKategoriaABC, fam);
                }

            }

            BrandElementCollection.HidingConfigs.Add(new FittingHidingConfig(belvodorFam));

            Log.AppendElementListDetails("Collected:", new List<Element>(belvodorFam.Keys));
        }

        //Add all possible FamilyName replace setting for given family and manufacturers
        private void AddFamilyNameReplaceSettings(Dictionary<Element, IEnumerable<ReplaceSetting>> belvodorFam, IEnumerable<string> manufacturers, Dictionary<string, string> systemNames, Family fam)
        {
            string famName = fam.Name;
            var nameWords = famName.Split('_');
            string prodSerieValue = "";
            // If several system names match, the last one found in key order wins, because each
            // match overwrites prodSerieValue.
            foreach (string systemName in systemNames.Keys)
            {
                if (nameWords.Any(x => x.Equals(systemName, StringComparison.OrdinalIgnoreCase)))
                {
                    prodSerieValue = systemName;
                }
                else if (nameWords.Any(x => x.Length > systemName.Length && x.Substring(0, systemName.Length).Equals(systemName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    prodSerieValue = systemName;
                }
            }

            foreach (string manufacturer in manufacturers)
            {
                // Unlike the schedule name check, this is a plain substring test, so a
                // manufacturer name embedded inside a longer word still matches. Nothing is added
                // when no system name was inferred.
                if (famName.ToUpper().Contains(manufacturer.ToUpper()) && !string.IsNullOrEmpty(prodSerieValue) && famName.ToUpper().Contains(prodSerieValue.ToUpper()))
                {
                    var builtInCategory = (BuiltInCategory)fam.FamilyCategoryId.Value;
                    var replaceSettings = ReplaceSettings
                        .Where(x => x.Manufacturer.Equals(manufacturer, StringComparison.OrdinalIgnoreCase))
                        .Where(x => x.Category.Equals(builtInCategory));

                    // The ContainsKey check means only the first manufacturer with matching
                    // settings is kept for a family, and it keeps Add from throwing on a second
                    // match.
                    if (replaceSettings.FirstOrDefault() != null && !belvodorFam.ContainsKey(fam))
                    {
                        belvodorFam.Add(fam, replaceSettings);
                    }
                }
            }
        }

        // Add FamilyReplace settings only for families that have "Manufacturer" and "Product serie" parameters
        private void AddStandardFamilyReplceSetting(Dictionary<Element, IEnumerable<ReplaceSetting>> belvodorFam, Family fam, Parameter famManufacturer, Parameter famProductSerie)
        {
            var manufacturerValue = famManufacturer.AsString();
            var prodSerieValue = famProductSerie.AsString();

            // The category comes from the family itself, not from its symbol.
            var builtInCategory = (BuiltInCategory)fam.FamilyCategoryId.Value;
            var replaceSettings = ReplaceSettings
                .Where(x => x.Manufacturer.Equals(manufacturerValue, StringComparison.OrdinalIgnoreCase))
                .Where(x => x.SystemName.Equals(prodSerieValue, StringComparison.OrdinalIgnoreCase))
                .Where(x => x.Category.Equals(builtInCategory));

            if (replaceSettings.FirstOrDefault() != null)
            {
                belvodorFam.Add(fam, replaceSettings);
            }
        }
    }
}

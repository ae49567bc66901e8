/*
 * Reverses the brand hiding recorded by HiddenBrandCollector: for each flagged element it reads
 * back the stored original values, writes them onto the element and clears the Hidden flag.
 * RestoreManufacturer handles pipe types, duct types, conduits, families and then schedules. The
 * type handlers share RestoreBrandData, which pushes family settings down to every family symbol
 * and sends other settings through Restore. After a pipe, duct or conduit type is restored, its
 * placed instances are refreshed through PipeDataUpdater when FillPipeData is on. Rename clashes
 * are gathered in RenameConflicts. Every step edits the model, so the calls need an open Revit
 * transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LOD200.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using LantaNix;
using LantaNix.ErrorManagement;
using LantaNix.PipeData.Logic;
using LantaNix.Utilities;

namespace LOD200.Logic;

public class LodSwitcherOFF
{
    public HiddenBrandElementCollection HiddenBrandElementCollection { get; set; }
    public Document ActiveDoc { get; set; }
    private LogFile Log => Context.Current.LogFile;

    /// <summary>
    /// Receives one entry per element whose name could not be restored as stored, in the form "name
    /// (TypeName)". It is never cleared, so repeated RestoreManufacturer calls on one instance keep
    /// appending.
    /// </summary>
    public List<string> RenameConflicts { get; set; } = new List<string>();

    public LodSwitcherOFF(Document activeDoc, HiddenBrandElementCollection hiddenBrandElementCollection)
    {
        ActiveDoc = activeDoc;
        HiddenBrandElementCollection = hiddenBrandElementCollection;
    }

    /// <summary>
    /// Only the keys of the four type dictionaries matter here, because those handlers reread each
    /// element's JSON; schedules use the collected storage values directly.
    /// </summary>
    public void RestoreManufacturer()
    {
        UnhidePipesBrandData(HiddenBrandElementCollection.PipeTypeReplaceSettings);
        UnhideDuctsBrandData(HiddenBrandElementCollection.DuctTypeReplaceSettings);
        UnhideConduitsBrandData(HiddenBrandElementCollection.ConduitTypeReplaceSettings);
        UnhideFittingsBrandData(HiddenBrandElementCollection.FamiliesReplaceSettings);
        UnhideScheduleBrandData(HiddenBrandElementCollection.SchedulesReplaceSettings);
    }

    private void UnhideScheduleBrandData(Dictionary<Element, JsonScheduleLodStorage> schedulesReplaceSettings)
    {
        Log.AppendLine("Begin unhide Schedules");

        foreach (Element schedule in schedulesReplaceSettings.Keys)
        {
            // The keys were collected with OfClass(ViewSchedule), so the cast holds; an element of
            // any other class would make the Definition access throw.
            ScheduleDefinition definition = (schedule as ViewSchedule).Definition;
            JsonScheduleLodStorage value = schedulesReplaceSettings[schedule];
            
            Log.AppendLine("Unhide Schedule - " + schedule.Name);
            definition.ShowTitle = true;
            // Assigned directly rather than through Utils.Rename, so schedule name clashes are
            // never recorded in RenameConflicts.
            schedule.Name = value.OriginalScheduleName;

            foreach (ScheduleFieldDTO field in value.ScheduleFields)
            {
                // Each stored field is matched back to a field of the current definition and gets
                // its saved visibility; fields added after hiding are dealt with by
                // HideAdditionalFields next.
                var fieldToChange = field.GetScheduleField(definition);
                fieldToChange.IsHidden = field.IsHidden;
            }

            HideAdditionalFields(value.ScheduleFields, definition);

            // Clearing first makes the stored sort/group list replace the current one instead of
            // appending to it; re-adding in stored order keeps the saved precedence.
            definition.ClearSortGroupFields();
            foreach (ScheduleSortGroupDTO field in value.SortGroupFields)
            {
                var sortGroupField = field.GetScheduleSortGroupField();
                definition.AddSortGroupField(sortGroupField);
            }

            definition.ClearFilters();
            foreach (ScheduleFilterDTO filterDTO in value.Filters)
            {
                var scheduleFilter = filterDTO.GetScheduleFilter();
                definition.AddFilter(scheduleFilter);
            }

            // The flag is cleared only after the definition is fully rebuilt, so if any step
            // throws, this schedule keeps its Hidden stamp.
            schedule.StoreBoolInElement(SchemaBoolFields.Hidden, false);
        }
    }

    public void UnhidePipesBrandData(Dictionary<Element, IEnumerable<ReplaceSetting>> hiddenPipeTypes)
    {
        Log.AppendLine("Begin unhide Pipes");

        foreach (Element el in hiddenPipeTypes.Keys)
        {
            // The JSON is reread from the element itself; the settings held as dictionary values
            // are not used by this method.
            string value = el.GetJsonValue();
            if (value != null)
            {
                Log.AppendLine("Unhide PipeType - " + el.Name);
                JsonLodStorage storage = JsonConvert.DeserializeObject<JsonLodStorage>(value);
                RestoreBrandData(el, storage);
                el.StoreBoolInElement(SchemaBoolFields.Hidden, false);
            }

            Log.AppendLine("Restoring instance parameters of PipeType - " + el.Name);
            // Instance data is refreshed after the type is restored, so the refill sees the
            // brand; this runs even when the type has no stored JSON.
            RestorePipesInstanceParameters(el.Id);
        }
    }

    public void UnhideDuctsBrandData(Dictionary<Element, IEnumerable<ReplaceSetting>> hiddenPipeTypes)
    {
        Log.AppendLine("Begin unhide Pipes");

        foreach (Element el in hiddenPipeTypes.Keys)
        {
            string value = el.GetJsonValue();
            if (value != null)
            {
                Log.AppendLine("Unhide DuctType - " + el.Name);
                JsonLodStorage storage = JsonConvert.DeserializeObject<JsonLodStorage>(value);
                RestoreBrandData(el, storage);
                el.StoreBoolInElement(SchemaBoolFields.Hidden, false);
            }

            Log.AppendLine("Restoring instance parameters of PipeType - " + el.Name);
            // Like the pipe path, duct instances are refreshed after the type's brand data is
            // back, and also when the type had no JSON.
            RestoreDuctsInstanceParameters(el.Id);
        }
    }

    public void UnhideConduitsBrandData(Dictionary<Element, IEnumerable<ReplaceSetting>> hiddenConduitsTypes)
    {
        Log.AppendLine("Begin unhide Pipes");

        foreach (Element el in hiddenConduitsTypes.Keys)
        {
            string value = el.GetJsonValue();
            if (value != null)
            {
                Log.AppendLine("Unhide Conduit - " + el.Name);                
                JsonLodStorage storage = JsonConvert.DeserializeObject<JsonLodStorage>(value);
                RestoreBrandData(el, storage);
                el.StoreBoolInElement(SchemaBoolFields.Hidden, false);
            }

            Log.AppendLine("Restoring instance parameters of Conduit - " + el.Name);
            RestoreConduitsInstanceParameters(el.Id);
        }
    }

    private void RestorePipesInstanceParameters(ElementId pipeTypeId)
    {
        // With FillPipeData off nothing is refreshed, so instance parameters keep the values
        // hiding left on them.
        if(!LantaNix.App.AppSettings.FillPipeData)
        { return; }

        foreach (Pipe item in new FilteredElementCollector(ActiveDoc)
                     .OfClass(typeof(Pipe))
                     .Where(e => (e as Pipe).PipeType.Id == pipeTypeId)
                     .Cast<Pipe>())
        {
            PipeDataUpdater.This.UpdateSinglePipe(ActiveDoc, item, false);
        }
    }

    private void RestoreDuctsInstanceParameters(ElementId ductId)
    {
        if (!LantaNix.App.AppSettings.FillPipeData)
        { return; }

        foreach (Autodesk.Revit.DB.Mechanical.Duct item in new FilteredElementCollector(ActiveDoc)
                     .OfClass(typeof(Autodesk.Revit.DB.Mechanical.Duct))
                     .Where(e => (e as Autodesk.Revit.DB.Mechanical.Duct).DuctType.Id == ductId)
                     .Cast<Autodesk.Revit.DB.Mechanical.Duct>())
        {
            PipeDataUpdater.This.UpdateSinglePipe(ActiveDoc, item, false);
        }
    }

    private void RestoreConduitsInstanceParameters(ElementId conduitTypeId)
    {
        if (!LantaNix.App.AppSettings.FillPipeData)
        { return; }

        foreach (Element item in new FilteredElementCollector(ActiveDoc)
                     .OfClass(typeof(Autodesk.Revit.DB.Electrical.Conduit))
                     .Where(e => e.GetTypeId() == conduitTypeId))
        {
            PipeDataUpdater.This.UpdateSinglePipe(ActiveDoc, item, false);
        }
    }

    private void UnhideFittingsBrandData(Dictionary<Element, IEnumerable<ReplaceSetting>> hiddenBelvodorFam)
    {
        Log.AppendLine("Begin unhide Families");

        // Families get no instance refresh, unlike pipe, duct and conduit types.
        foreach (Element el in hiddenBelvodorFam.Keys)
        {
            string value = el.GetJsonValue();
            if (value != null)
            {
                Log.AppendLine("Unhide Family - " + el.Name);
                JsonLodStorage storage = JsonConvert.DeserializeObject<JsonLodStorage>(value);
                RestoreBrandData(el, storage);
                el.StoreBoolInElement(SchemaBoolFields.Hidden, false);
            }
        }
    }

    private void RestoreBrandData(Element el, JsonLodStorage storage)
    {
        foreach (ReplaceSetting replaceSetting in storage.ReplaceSettings)
        {
            // A family-level ElementName setting renames the family itself by direct assignment,
            // bypassing Utils.Rename and RenameConflicts. Every other setting is applied to each
            // of the family's symbols.
            if(el as Family is Family family)
            {
                if(replaceSetting.ReplaceInfoType == ReplaceInfoType.ElementName)
                {
                    string title = el.Name;
                    el.Name = replaceSetting.OriginalValue;
                    Log.AppendLine("Renaming form " + title + " --> " + el.Name);
                    continue;
                }

                RestoreFamilyTypes(replaceSetting, family);
                continue;
            }

            Restore(el, replaceSetting);
        }
    }

    private void RestoreFamilyTypes(ReplaceSetting replaceSetting, Family family)
    {
        var symbols = family.GetFamilySymbolIds();
        foreach (var symbolId in symbols)
        {
            // Restore runs once per symbol and setting. For example, 3 symbols and 4 settings give
            // 12 calls, each resetting the GUID parameter again.
            Restore(ActiveDoc.GetElement(symbolId), replaceSetting);
        }
    }

    private void Restore(Element el, ReplaceSetting replaceSetting)
    {
        // The shared parameter found by this fixed GUID is reset to 0 on every call, before the
        // setting's own value is written. Elements that lack it, or where it has no value, are
        // left alone.
        Parameter lodParam = el.get_Parameter(new Guid("640e43a6-969d-45fe-9579-394fbd4b50f7"));
        if (lodParam != null && lodParam.HasValue)
        {
            lodParam.Set(0);
        }

        // A ReplaceInfoType not listed here gets only the parameter reset above.
        switch (replaceSetting.ReplaceInfoType)
        {
            case ReplaceInfoType.SystemParameter:
                SwitchCaseRestoreParameter(el, replaceSetting);
                break;

            case ReplaceInfoType.SharedParameter:
                SwitchCaseRestoreParameter(el, replaceSetting);
                break;

            case ReplaceInfoType.ElementName:
                string name = replaceSetting.OriginalValue;
                // Utils.Rename receives the stored name by reference. When it returns true, the
                // name it leaves in the variable is recorded together with the element's runtime
                // type name, e.g. "X      (PipeType)".
                if (Utils.Rename(ActiveDoc, el, ref name))
                {
                    RenameConflicts.Add(name + "      (" + el.GetType().Name + ")");
                }
                break;

            case ReplaceInfoType.PipeSegmentName:
            case ReplaceInfoType.PipeSegmentDescription:
                SwitchCaseRestorePipeSegment(el, replaceSetting);
                break;
        }
    }

    private void SwitchCaseRestoreParameter(Element el, ReplaceSetting replaceSetting)
    {
        Parameter param = null;

        switch (replaceSetting.ReplaceInfoType)
        {
            case ReplaceInfoType.SystemParameter:
                param = el.get_Parameter(replaceSetting.BuiltInParameter);
                break;

            case ReplaceInfoType.SharedParameter:
                param = el.get_Parameter(replaceSetting.Guid);
                break;
        }
        // A missing or read-only parameter is skipped without notice; the stored value is always
        // written as a string.
        if (param != null && param.IsReadOnly == false)
        {
            param.Set(replaceSetting.OriginalValue);
        }
    }

    private void SwitchCaseRestorePipeSegment(Element el, ReplaceSetting replaceSetting)
    {
        var pipeType = el as PipeType;
        var preferenceManager = pipeType.RoutingPreferenceManager;
        RoutingPreferenceRuleGroupType Type = RoutingPreferenceRuleGroupType.Segments;
        // Only the first segment rule (index 0) is followed, so the name and description are
        // restored on that one segment. The element must be a PipeType with at least one segment
        // rule.
        RoutingPreferenceRule routingPreferenceRule = preferenceManager.GetRule(Type, 0);
        PipeSegment pipeSegment = ActiveDoc.GetElement(routingPreferenceRule.MEPPartId) as PipeSegment;
        switch (replaceSetting.ReplaceInfoType)
        {
            case ReplaceInfoType.PipeSegmentName:
                pipeSegment.Name = replaceSetting.OriginalValue;
                break;

            case ReplaceInfoType.PipeSegmentDescription:
                // The description is written back only when the segment currently has one
                // (non-null).
                if (pipeSegment.Description != null)
                {
                    pipeSegment.Description = replaceSetting.OriginalValue;
                }
                break;
        }
    }

    private static void HideAdditionalFields(IList<ScheduleFieldDTO> oryginalFields, ScheduleDefinition scheduleDefinition)
    {
        // The stored ids are rebuilt from FielID and removed from the current field order, and
        // whatever remains is hidden rather than removed. Example: current ids 1,2,3,4 and stored
        // ids 1,2,4 leave {3}, so only field 3 is hidden.
        var currentIds = scheduleDefinition.GetFieldOrder();
        var oryginalIds = oryginalFields.Select(x => new ScheduleFieldId(x.FielID));

        var fieldsToBeHides = currentIds.Except(oryginalIds);
        foreach (var fieldId in fieldsToBeHides)
        {
            var field = scheduleDefinition.GetField(fieldId);
            field.IsHidden = true;
        }

    }
}

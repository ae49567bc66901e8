/*
 * Rewrites schedules so manufacturer details stop showing, after first saving each schedule's
 * original state. HideManufacturer calls the subclass's InitializeProperties to fill the visible,
 * required and sort field lists. It then runs DoChangesSchedule for each schedule element and
 * stores a boolean marker on it. DoChangesSchedule records the name, filters, sort/group fields
 * and fields into a JsonScheduleLodStorage and stores it in the element before any edit. It then
 * adds required fields, hides every field except the visible ones, retitles columns, rebuilds
 * sorting if the visible set changed, rewrites system-name filters and hides the title.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LOD200.Data;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;
using Context = LantaNix.Context;

#endregion

namespace LOD200.Logic;

/// <summary>
/// Utility class for hiding the information provided by the producer in the schedule.
/// </summary>
internal abstract class ScheduleHider : AbstractHider
{
    /// <summary>
    /// Subclasses fill VisibleFieldsIds, RequiredFieldsInOrder and GenericSortParIDs here. It runs
    /// at the start of every HideManufacturer call, so these lists are set before any schedule is
    /// touched.
    /// </summary>
    protected abstract void InitializeProperties();
    /// <summary>
    /// Parameter ids that stay visible, in the order that headings and widths are applied; ids
    /// missing from a schedule are skipped.
    /// </summary>
    public List<ElementId> VisibleFieldsIds { get; set; }
    public List<SchedulableField> RequiredFieldsInOrder { get; set; }
    /// <summary>
    /// Parameter ids for the rebuilt sorting. The first one found in the schedule becomes the level
    /// with a header and a blank line.
    /// </summary>
    public List<ElementId> GenericSortParIDs { get; set; }
    private LogFile Log => Context.Current.LogFile;

    public override void HideManufacturer(Document activeDoc, Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
    {
        ActiveDoc = activeDoc;
        InitializeProperties();
        // Each key is treated as a ViewSchedule. The marker is stored only after DoChangesSchedule
        // returns, so a schedule whose changes throw stays unmarked.
        foreach (KeyValuePair<Element, IEnumerable<ReplaceSetting>> kvp in replaceSettings.AsEnumerable())
        {
            Log.AppendLine($"Hiding schedule: {kvp.Key.Name}");
            DoChangesSchedule(kvp.Key, kvp.Value);
            BelvodorEStorageManager.StoreBoolInElement(kvp.Key, SchemaBoolFields.WindcSchRebrand, true);
        }
    }

    /// <summary>
    /// Wersja generyczna, może wymagać dostosowania użytkownika!
    /// </summary>
    public virtual void HideUnnecessaryFields(IList<ScheduleField> updatedScheduleFields)
    {
        // First we have to mark all as hidden
        updatedScheduleFields.All(fieldInOrder => fieldInOrder.IsHidden = true);
        
        // Then we are setting visibility for the visible ones
        foreach (ElementId parId in VisibleFieldsIds)
        {
            // The All call above is used only for its side effect: the lambda assigns and yields
            // true, so every field gets hidden. Here only the first field with this ParameterId is
            // shown again, so a duplicate column of the same parameter stays hidden.
            ScheduleField? scheduleField = updatedScheduleFields.Where(fieldInOrder => fieldInOrder.ParameterId == parId).FirstOrDefault();
            if (scheduleField != null)
            {
                scheduleField.IsHidden = false;
            }
        }
    }

    private void DoChangesSchedule(Element el, IEnumerable<ReplaceSetting> replaceSettings)
    {
        JsonScheduleLodStorage jsonScheduleLodStorage = new JsonScheduleLodStorage();
        // The definition is edited in place, so this runs inside the caller's open Revit
        // transaction.
        ScheduleDefinition schDefinition = (el as ViewSchedule).Definition;
        Log.AppendLine("Begin saving original data to json file");
        // OriginalScheduleName is captured inside ChangeScheduleName just before the rename, so
        // the stored name is the old one.
        ChangeScheduleName(el, replaceSettings, jsonScheduleLodStorage);
        IList<ScheduleFilter> oryginalFilters = schDefinition.GetFilters();
        CollectFilteredFields(jsonScheduleLodStorage, oryginalFilters);
        IList<ScheduleSortGroupField> oryginalSortedFields = schDefinition.GetSortGroupFields();
        CollectSoringGroupingFields(jsonScheduleLodStorage, oryginalSortedFields);
        IList<ScheduleField> oryginalFields = GetScheduleFieldsFromIDs(schDefinition);
        CollectFields(schDefinition, jsonScheduleLodStorage, oryginalFields);
        // Only the parameter ids of visible fields are kept, read before any edit, to compare with
        // the set that is visible after hiding.
        List<long> originalFieldIds = oryginalFields.Where(x => !x.IsHidden).Select(x => x.ParameterId.Value)
            .ToList();
        // Storage happens before fields are added or hidden, so the saved state is the untouched
        // schedule.
        SerializeToJson(el, jsonScheduleLodStorage);
        
        Log.AppendLine("Begin adding required fields to schedule from schedulable fields");
        AddFieldsInOrder(schDefinition, jsonScheduleLodStorage);
        
        Log.AppendLine("Begin ajust generic schedule");
        // Fields are read again after AddFieldsInOrder, so newly appended fields are included and
        // can be hidden.
        IList<ScheduleField> updatedScheduleFields = GetScheduleFieldsFromIDs(schDefinition);
        HideUnnecessaryFields(updatedScheduleFields);
        List<long> updatedFieldIds = updatedScheduleFields.Where(x => !x.IsHidden).Select(x => x.ParameterId.Value).ToList();
        Log.AppendLine("Begin capitalize header titles & width");
        CapitalizeColumnTitlesAndWidth(updatedScheduleFields); 

        Log.AppendLine("Begin modify sorting");
        string schName = el.Name;
        // For example, original visible ids {1,2,3} and updated {3,2,1} give equal counts and
        // equal sets, so the existing sorting is kept; updated {1,2} triggers a rebuild.
        if (IsSortingNeeded(originalFieldIds, updatedFieldIds))
        {
            MakeScheduleSorting(updatedScheduleFields, schDefinition);
        }

        Log.AppendLine("Begin modify filters");
        // Uses the filter list read at the start; the steps in between do not add or remove
        // filters.
        ModifySystemNameFilter(schDefinition, oryginalFilters);
        Log.AppendLine("Begin hiding schedule Title");
        if (schDefinition.ShowTitle == true)
        {
            schDefinition.ShowTitle = false;
        }
    }

    private bool IsSortingNeeded<T>(IList<T> list1, IList<T> list2) where T : IComparable<T>
    {
        // Ignores order, and compares duplicates only through the count check.
        return list1.Count != list2.Count || !new HashSet<T>(list1).SetEquals(list2);
    }

    private void ChangeScheduleName(
        Element el,
        IEnumerable<ReplaceSetting> replaceSettings,
        JsonScheduleLodStorage jsonScheduleLodStorage)
    {
        // Only the first ElementName setting is applied. With none, the schedule keeps its name
        // and OriginalScheduleName stays null.
        foreach (ReplaceSetting replaceSetting in replaceSettings)
        {
            if (replaceSetting.ReplaceInfoType== ReplaceInfoType.ElementName)
            {
                jsonScheduleLodStorage.OriginalScheduleName = el.Name;
                ChangeElementName(el, replaceSetting);
                break;
            }
        }
    }

    private static void CollectFilteredFields(JsonScheduleLodStorage jsonScheduleLodStorage,
        IList<ScheduleFilter> originalFilters)
    {
        foreach (ScheduleFilter oryginalFilter in originalFilters)
        {
            jsonScheduleLodStorage.Add(oryginalFilter);
        }
    }

    private static void CollectSoringGroupingFields(JsonScheduleLodStorage jsonScheduleLodStorage,
        IList<ScheduleSortGroupField> oryginalSortedFields)
    {
        foreach (ScheduleSortGroupField oryginalSortedField in oryginalSortedFields)
        {
            jsonScheduleLodStorage.Add(oryginalSortedField);
        }
    }

    private static void CollectFields(ScheduleDefinition scheduleDefinition, 
        JsonScheduleLodStorage jsonScheduleLodStorage,
        IEnumerable<ScheduleField> oryginalFields)
    {
        foreach (ScheduleField oryginalField in oryginalFields)
        {
            jsonScheduleLodStorage.Add(scheduleDefinition, oryginalField);
        }
    }

    protected void SerializeToJson(Element el, JsonScheduleLodStorage jsonScheduleLodStorage)
    {
        BelvodorEStorageManager.StoreObjectInElement(el, jsonScheduleLodStorage);
    }

    private void AddFieldsInOrder(ScheduleDefinition scheduleDefinition, JsonScheduleLodStorage jsonScheduleLodStorage)
    {
        // Read once before the loop, so fields added inside the loop are not in this list.
        IList<ScheduleFieldId> originalFields = scheduleDefinition.GetFieldOrder();
        foreach (var requiredField in RequiredFieldsInOrder)
        {
            // in case of empty initialization and no issues
            if (originalFields.Where(id => scheduleDefinition.GetField(id).ParameterId == requiredField.ParameterId)
                    .FirstOrDefault() is null)
            {
                // Each missing required field is appended after the existing columns, in list
                // order.
                scheduleDefinition.AddField(requiredField);
            }
        }

    }
    
    private static IList<ScheduleField> GetScheduleFieldsFromIDs(ScheduleDefinition scheduleDefinition)
    {
        IList<ScheduleField> scheduleFields = new List<ScheduleField>();
        // Every field is returned, hidden ones too, in the schedule's display order, which the
        // later first-match lookups by ParameterId rely on.
        foreach (ScheduleFieldId id in scheduleDefinition.GetFieldOrder())
        {
            ScheduleField field = scheduleDefinition.GetField(id);
            scheduleFields.Add(field);
        }
        return scheduleFields;
    }

    private void CapitalizeColumnTitlesAndWidth(IList<ScheduleField> updatedScheduleFields)
    {
        foreach (ElementId parId in VisibleFieldsIds)
        {
            ScheduleField? scheduleField = updatedScheduleFields.Where(fieldInOrder => fieldInOrder.ParameterId == parId).FirstOrDefault();
            if (scheduleField != null)
            {
                string originalColName = scheduleField.GetName();
                // Case-insensitive test on the column name; matching columns get a sheet width of
                // 0.33.
                if (originalColName.ToLower().Contains("description"))
                {
                    scheduleField.SheetColumnWidth = 0.33;
                }

                // Example: "segment_description" splits into two parts and becomes "Segment
                // Description" once the trailing space is trimmed.
                string[] parts = originalColName.Split('_');
                string newColumnName = "";
                foreach (var part in parts)
                {
                    newColumnName += $"{char.ToUpper(part[0])}{part.Substring(1)} ";
                }

                scheduleField.ColumnHeading = newColumnName.Trim();
            }
        }
    }

    public virtual void MakeScheduleSorting(IList<ScheduleField> updatedScheduleFields, ScheduleDefinition scheduleDefinition)
    {
        // Existing sort/group fields are dropped first. If no GenericSortParIDs field is present,
        // an empty list is set and the schedule ends up unsorted.
        scheduleDefinition.ClearSortGroupFields();
        bool isFirst = true;
        IList<ScheduleSortGroupField> sortGroupFields = new List<ScheduleSortGroupField>();

        foreach (ElementId genParId in GenericSortParIDs)
        {
            ScheduleField? scheduleField = updatedScheduleFields.Where(field => field.ParameterId == genParId).FirstOrDefault();
            if (scheduleField != null)
            {
                // For pipes this order makes segment description the headed group with a blank
                // line, with outer diameter sorting inside it.
                if (isFirst)
                {
                    ScheduleSortGroupField newSortGroupField = new ScheduleSortGroupField(scheduleField.FieldId);
                    newSortGroupField.ShowHeader = true;
                    newSortGroupField.ShowBlankLine = true;
                    sortGroupFields.Add(newSortGroupField);
                    isFirst = false;
                }
                else
                {
                    ScheduleSortGroupField newSortGroupField = new ScheduleSortGroupField(scheduleField.FieldId);
                    sortGroupFields.Add(newSortGroupField);
                }
            }
        }

        scheduleDefinition.SetSortGroupFields(sortGroupFields);
    }

    private void ModifySystemNameFilter(ScheduleDefinition scheduleDefinition, IList<ScheduleFilter> originalFilters)
    { 
        string keyValue = "";
        for (int i = 0; i < originalFilters.Count; i++)
        {
            ScheduleFilter filter = originalFilters[i];
            // Only string-valued filters can hold a system name; other filters are left as they
            // are.
            if (filter.IsStringValue)
            {
                string filterValue = filter.GetStringValue();

                // Every SystemNameReplacements key is compared case-insensitively. On a match, the
                // filter takes the mapped value and is written back at the same index i.
                foreach (string systemName in SystemNameReplacements.Keys)
                {
                    if (filterValue.Equals(systemName, StringComparison.OrdinalIgnoreCase))
                    {
                        keyValue = SystemNameReplacements[systemName];
                        filter.SetValue(keyValue);
                        scheduleDefinition.SetFilter(i, filter);
                    }
                }
            }
        }
    }
}

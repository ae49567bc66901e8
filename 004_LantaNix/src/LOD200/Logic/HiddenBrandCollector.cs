/*
 * Scans the active Revit document for elements whose stored Hidden flag is true, and reads back
 * the replacement data saved as JSON on each one so the brand information can later be restored.
 * CollectHiddenElements is the only public method. It runs five collectors, for families, pipe
 * types, schedules, duct types and conduits, and packs their dictionaries into one
 * HiddenBrandElementCollection, which LodSwitcherOFF takes in its constructor. Each collector
 * filters, deserializes and logs the elements it found, and none of them changes the document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using LOD200.Data;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using LantaNix;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;

namespace LOD200.Logic;

public class HiddenBrandCollector
{
    /// <summary>
    /// Null until CollectHiddenElements runs; each call replaces it with a fresh collection rather
    /// than merging into the previous one.
    /// </summary>
    public HiddenBrandElementCollection HiddenBrandElementCollection { get; set; }
    public Document ActiveDoc { get; }

    /// <summary>
    /// Resolved from Context.Current on every access, so output goes to whatever log file the
    /// current context holds at that moment.
    /// </summary>
    private LogFile Log => Context.Current.LogFile;

    public HiddenBrandCollector(Document activeDoc)
    {
        ActiveDoc = activeDoc;
    }

    public void CollectHiddenElements()
    {
        // The order of the five collectors only affects log order, since each queries the document
        // on its own. A kind with no flagged elements yields an empty dictionary, not null.
        HiddenBrandElementCollection = new HiddenBrandElementCollection
        {
            FamiliesReplaceSettings = GetStampedFamilies(),
            PipeTypeReplaceSettings = GetStampedPipes(),
            SchedulesReplaceSettings = GetStampedSchedules(),
            DuctTypeReplaceSettings = GetStampedDucts(),
            ConduitTypeReplaceSettings = GetStampedConduits()

        };
    }

    private Dictionary<Element, JsonScheduleLodStorage> GetStampedSchedules()
    {
        Log.AppendLine("Begin collecting schedules to Unhide");
        Dictionary<Element, JsonScheduleLodStorage> stampedSchedules = new Dictionary<Element, JsonScheduleLodStorage>();

        foreach (Element pipe in new FilteredElementCollector(ActiveDoc)
                     .OfClass(typeof(ViewSchedule))
                     .Where(x =>
                     {
                         // A missing flag (null) counts as not hidden, so only elements explicitly
                         // stamped true are collected.
                         bool? hid = x.GetBoolValue(SchemaBoolFields.Hidden);
                         if (hid.HasValue && hid.Value)
                         {
                             return true;
                         }

                         return false;
                     }))
        {
            // Schedules keep the whole deserialized storage (original name, fields, sort/group
            // fields and filters) because restoring rebuilds the schedule definition. A flagged
            // schedule is expected to carry JSON, since Newtonsoft throws on a null string.
            JsonScheduleLodStorage storage = JsonConvert.DeserializeObject<JsonScheduleLodStorage>(pipe.GetJsonValue());
            stampedSchedules.Add(pipe, storage);
        }

        // Only the element keys are logged; the stored settings are not written out.
        Log.AppendElementListDetails("Collected stamped schedules:", new List<Element>(stampedSchedules.Keys));

        return stampedSchedules;
    }

    private Dictionary<Element, IEnumerable<ReplaceSetting>> GetStampedPipes()
    {
        Log.AppendLine("Begin collecting pipes to Unhide");

        Dictionary<Element, IEnumerable<ReplaceSetting>> stampedPipes = new Dictionary<Element, IEnumerable<ReplaceSetting>>();

        foreach (Element pipe in new FilteredElementCollector(ActiveDoc)
                     .OfClass(typeof(PipeType))
                     .Where(x =>
                     {
                         bool? hid = x.GetBoolValue(SchemaBoolFields.Hidden);
                         if (hid.HasValue && hid.Value)
                         {
                             return true;
                         }

                         return false;
                     }))
        {
            // Only ReplaceSettings is kept from the type storage, and JSON holding the literal
            // null deserializes to null, so this line throws. LodSwitcherOFF rereads each
            // element's JSON anyway and uses these dictionaries only for their keys.
            ReplaceSetting[] settings = JsonConvert.DeserializeObject<JsonLodStorage>(pipe.GetJsonValue()).ReplaceSettings;
            stampedPipes.Add(pipe, settings);
        }

        Log.AppendElementListDetails("Collected stamped pipe types: ", new List<Element>(stampedPipes.Keys));

        return stampedPipes;
    }

    private Dictionary<Element, IEnumerable<ReplaceSetting>> GetStampedDucts()
    {
        Log.AppendLine("Begin collecting duct to Unhide");

        Dictionary<Element, IEnumerable<ReplaceSetting>> stampedDucts = new Dictionary<Element, IEnumerable<ReplaceSetting>>();

        foreach (Element pipe in new FilteredElementCollector(ActiveDoc)
                     .OfClass(typeof(DuctType))
                     .Where(x =>
                     {
                         bool? hid = x.GetBoolValue(SchemaBoolFields.Hidden);
                         if (hid.HasValue && hid.Value)
                         {
                             return true;
                         }

                         return false;
                     }))
        {
            ReplaceSetting[] settings = JsonConvert.DeserializeObject<JsonLodStorage>(pipe.GetJsonValue()).ReplaceSettings;
            stampedDucts.Add(pipe, settings);
        }

        Log.AppendElementListDetails("Collected stamped duct types: ", new List<Element>(stampedDucts.Keys));

        return stampedDucts;
    }

    private Dictionary<Element, IEnumerable<ReplaceSetting>> GetStampedConduits()
    {
        Log.AppendLine("Begin collecting conduits to Unhide");

        Dictionary<Element, IEnumerable<ReplaceSetting>> stampedConduits = new Dictionary<Element, IEnumerable<ReplaceSetting>>();

        // Conduits are picked by category, not by class as the other kinds are, so any element in
        // the conduit category that carries the flag lands here.
        foreach (Element pipe in new FilteredElementCollector(ActiveDoc)
                     .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Conduit))
                     .Where(x =>
                     {
                         bool? hid = x.GetBoolValue(SchemaBoolFields.Hidden);
                         if (hid.HasValue && hid.Value)
                         {
                             return true;
                         }

                         return false;
                     }))
        {
            ReplaceSetting[] settings = JsonConvert.DeserializeObject<JsonLodStorage>(pipe.GetJsonValue()).ReplaceSettings;
            stampedConduits.Add(pipe, settings);
        }

        Log.AppendElementListDetails("Collected stamped Conduit types: ", new List<Element>(stampedConduits.Keys));

        return stampedConduits;
    }

    private Dictionary<Element, IEnumerable<ReplaceSetting>> GetStampedFamilies()
    {
        Log.AppendLine("Begin collecting families to Unhide");

        Dictionary<Element, IEnumerable<ReplaceSetting>> stampedFamily = new Dictionary<Element, IEnumerable<ReplaceSetting>>();

        // Whole Family elements are collected; their symbols are reached only at restore time
        // through GetFamilySymbolIds.
        foreach (Element family in new FilteredElementCollector(ActiveDoc)
                     .OfClass(typeof(Family))
                     .Where(x =>
                     {
                         bool? hid = x.GetBoolValue(SchemaBoolFields.Hidden);
                         if (hid.HasValue && hid.Value)
                         {
                             return true;
                         }

                         return false;
                     }))
        {
            ReplaceSetting[] settings = JsonConvert.DeserializeObject<JsonLodStorage>(family.GetJsonValue()).ReplaceSettings;
            stampedFamily.Add(family, settings);
        }

        Log.AppendElementListDetails("Collected stamped families: ", new List<Element>(stampedFamily.Keys));

        return stampedFamily;
    }
}

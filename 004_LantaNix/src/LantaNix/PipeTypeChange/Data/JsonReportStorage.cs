/*
 * Keeps a list of items that were not converted as JSON on the document's project information
 * element, read and written through BelvodorEStorageManager. ReadFrom deserializes the stored JSON
 * and prunes entries whose element no longer matches. Save wraps the given list, merges in the
 * pruned stored entries unless told not to, and writes the result back. Remove reads the stored
 * list, drops one entry and saves it inside a transaction it opens itself.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.Exceptions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using LantaNix.Utilities;

namespace LantaNix.PipeTypeChange.Data
{
    public class JsonReportStorage
    {
        public List<NonConvertedItemInfo> NonConvertedItemInfos { get; set; }

        public JsonReportStorage(List<NonConvertedItemInfo> nonConvertedItemInfos)
        {
            NonConvertedItemInfos = nonConvertedItemInfos;
        }

        public static JsonReportStorage ReadFrom(Document doc)
        {
            var projectInfo = doc.ProjectInformation;

            string json = BelvodorEStorageManager.GetJsonValue(projectInfo);
            // No stored JSON yields null, not an empty storage, so callers must check the result.
            if (json == null) return null;

            var reportStorage = JsonConvert.DeserializeObject<JsonReportStorage>(json);
            // Prunes the deserialized list in place against the current document before anyone
            // sees it.
            reportStorage.Validate(doc);
            return reportStorage;
        }

        public void Join(JsonReportStorage reportStorage)
        {
            var toAdd = reportStorage.NonConvertedItemInfos;
            NonConvertedItemInfos.AddRange(toAdd);
            // Deduplicates by Id and keeps the first entry of each group, so this instance's own
            // entries win over the joined ones; e.g. own [A1] joined with [A2, B] becomes [A1, B].
            NonConvertedItemInfos =  NonConvertedItemInfos.GroupBy(i => i.Id)
                .Select(g => g.First()).ToList();
        }

        void Validate(Document activeDoc)
        {
            Validate(activeDoc, NonConvertedItemInfos);
        }

        public static void Validate(Document activeDoc, List<NonConvertedItemInfo> nonConvertedItemInfos)
        {
            // Loops over a copy because entries are removed from the original list during the
            // loop.
            foreach (NonConvertedItemInfo item in nonConvertedItemInfos.ToList())
            {
                try
                {
                    var element = activeDoc.GetElement(item.ElId);
                    // A missing element comes back as null, which is neither FamilyInstance nor
                    // Pipe, so the short-circuit drops the entry before IsValidObject is ever
                    // read.
                    if (!(element is FamilyInstance || element is Pipe) || !element.IsValidObject)
                        nonConvertedItemInfos.Remove(item);
                    else if (element is FamilyInstance)
                    {
                        var fi = element as FamilyInstance;
                        // A family instance is kept only while its family name still equals the
                        // stored name.
                        if (item.Name != fi.Symbol.FamilyName) nonConvertedItemInfos.Remove(item);
                    }
                    else if (element is Pipe)
                    {
                        var pipe = element as Pipe;
                        if (item.Name != pipe.Name) nonConvertedItemInfos.Remove(item);
                    }
                }
                catch (InvalidObjectException)
                {
                    // An element that turned invalid is dropped, while an internal Revit
                    // exception, caught below with an empty body, leaves the entry in the list.
                    nonConvertedItemInfos.Remove(item);
                }
                catch (Autodesk.Revit.Exceptions.InternalException)
                {
                }
            }
        }

        public static void Save(Document activeDoc, List<NonConvertedItemInfo> nonConvertedItemInfos, bool validate = true)
        {
            var reportStorage = new JsonReportStorage(nonConvertedItemInfos);
            var projectInfo = activeDoc.ProjectInformation;

            string jsonValue = BelvodorEStorageManager.GetJsonValue(projectInfo);
            // With validate false the stored JSON is not read at all, and the given list replaces
            // it completely.
            if (validate && jsonValue != null)
            {
                var storedReportStorage = JsonConvert.DeserializeObject<JsonReportStorage>(jsonValue);
                storedReportStorage.Validate(activeDoc);
                reportStorage.Join(storedReportStorage);
            }
            
            BelvodorEStorageManager.StoreObjectInElement(projectInfo, reportStorage);
        }

        public static void Remove(Document activeDoc, NonConvertedItemInfo nonConvertedItemInfo)
        {
            var reportStorage = ReadFrom(activeDoc);
            if (nonConvertedItemInfo != null)
            {
                reportStorage.NonConvertedItemInfos.Remove(nonConvertedItemInfo);

                using (Transaction t = new Transaction(activeDoc, "Serialize families to Json"))
                {
                    t.Start();
                    // Saves without validating, because merging with the stored list would bring
                    // back the entry just removed.
                    Save(activeDoc, reportStorage.NonConvertedItemInfos, false);
                    t.Commit();
                }
            }
        }
    }
}

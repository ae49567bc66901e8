/*
 * Keeps a list of per-hanger JSON records inside a Revit element through BelvodorEStorageManager,
 * and reads, merges, prunes and removes them. Save writes a new list; when merging is on, it first
 * joins the stored list so records are added rather than replaced. Remove reads, filters and then
 * saves with merging off, so the dropped record stays gone. Join removes duplicates by InstanceId.
 * Validate drops records whose hanger no longer exists or now uses a different family type.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using LantaNix.Utilities;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    /// Stores hanger info in json format.
    /// </summary>
    internal class JsonHangerInfoStorage
    {
        public List<JsonHangerInfo> JsonHangerInfos { get; set; }    

        /// <summary>
        /// Json.NET uses this private constructor when deserializing. Other code gets instances
        /// only from ReadFrom or inside Save.
        /// </summary>
        [JsonConstructor]
        private JsonHangerInfoStorage(List<JsonHangerInfo> hangerInfos)
        {
            JsonHangerInfos = hangerInfos;
        }
        
        /// <summary>
        /// Reads json stored object from Element.
        /// </summary>
        public static JsonHangerInfoStorage ReadFrom(Element el)
        {
            var json = BelvodorEStorageManager.GetJsonValue(el);

            // Returns null when the element holds no stored JSON, so callers must handle a missing
            // storage.
            if (json is null) return null;

            return JsonConvert.DeserializeObject<JsonHangerInfoStorage>(json);
        }
        
        /// <summary>
        /// Joins two json storages together.
        /// </summary>
        public void Join(JsonHangerInfoStorage reportStorage)
        {
            var newJsonHangerInfos = reportStorage.JsonHangerInfos;
            JsonHangerInfos.AddRange(newJsonHangerInfos);

            // Records from the other storage are appended after this list's own, so for a repeated
            // InstanceId this storage's record is kept. For example, own {Id 7, StartPointIndex 0}
            // and joined {Id 7, StartPointIndex 2} leave only the record with 0.
            JsonHangerInfos = JsonHangerInfos.GroupBy(i => i.InstanceId)
                .Select(g => g.First())
                .ToList();
        }

        private void Validate(Document activeDoc)
        {
            Validate(activeDoc, JsonHangerInfos);
        }
        
        /// <summary>
        /// Validation method that check if valid state is stored in report.
        /// </summary>
        private static void Validate(Document activeDoc, List<JsonHangerInfo> hangerInfos)
        {
            // Loops over a copy so records can be removed from the real list during the loop. A
            // record is removed when its element is missing or invalid, or when the family
            // instance's type id differs from the stored SelectedHangerSymbolId. An
            // InternalException leaves the record in place.
            foreach (var info in hangerInfos.ToList())
                try
                {
                    var instance = activeDoc.GetElement(new ElementId(info.InstanceId));

                    if (instance is null || !instance.IsValidObject)
                    {
                        hangerInfos.Remove(info);
                    }
                    else if (instance is FamilyInstance)
                    {
                        var instanceAsFIn = instance as FamilyInstance;

                        if (info.UserDefinedHangerSettingInternalUnits.SelectedHangerSymbolId !=
                            instanceAsFIn.Symbol.Id.Value)
                        {
                            hangerInfos.Remove(info);
                        }
                    }
                }
                catch (Autodesk.Revit.Exceptions.InvalidObjectException)
                {
                    hangerInfos.Remove(info);
                }
                catch (Autodesk.Revit.Exceptions.InternalException)
                {
                }
        }

        public static void Save(Element el, List<JsonHangerInfo> hangerInfos, bool validate = true)
        {
            var reportStorage = new JsonHangerInfoStorage(hangerInfos);

            var json = BelvodorEStorageManager.GetJsonValue(el);

            // The flag only decides whether the stored list is merged in, and the empty-string
            // check skips an element with nothing stored. The new list is joined first, so its
            // records win over stored ones with the same InstanceId.
            if(validate && json != null && json != "")
            {
                var prevStorage = JsonConvert.DeserializeObject<JsonHangerInfoStorage>(json);
                 
                reportStorage.Join(prevStorage);
            }

            BelvodorEStorageManager.StoreObjectInElement(el, reportStorage);
        }
        
        public static void Remove(Element el, JsonHangerInfo hangerInfo)
        {
            // The element must already hold stored JSON, or storage is null here.
            var storage = ReadFrom(el);

            if (hangerInfo != null)
            {
                storage.JsonHangerInfos.RemoveAll(info => info.InstanceId == hangerInfo.InstanceId);
                
                // Saved with merging off, because merging would join the stored list again and
                // bring back the record just removed.
                Save(el, storage.JsonHangerInfos, false);
            }
        }
    }
}

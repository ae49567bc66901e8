/*
 * Keeps the list of hosts that carry hangers, each with its hanger ids, as JSON stored on the
 * document's ProjectInformation element. ReadFrom and Save normally validate: they drop hosts
 * whose element is gone and remove hanger ids whose element no longer exists. Save also merges the
 * stored list into the new one. IsHostInStorage reads without validating. Remove saves with
 * merging off so the removed host is not restored.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using LantaNix.Utilities;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    ///     Stores host info in json format.
    /// </summary>
    internal class JsonHostInfoStorage
    {
        [JsonConstructor]
        public JsonHostInfoStorage(List<JsonHostInfo> jsonHostInfos)
        {
            JsonHostInfos = jsonHostInfos;
        }

        public List<JsonHostInfo> JsonHostInfos { get; set; }

        /// <summary>
        /// With validate on, the returned list is already pruned against the document, but the
        /// pruned state is not written back.
        /// </summary>
        public static JsonHostInfoStorage ReadFrom(Document doc, bool validate = true)
        {
            var json = BelvodorEStorageManager.GetJsonValue(doc.ProjectInformation);

            if (json == null) return null;

            var result = JsonConvert.DeserializeObject<JsonHostInfoStorage>(json);

            if (validate) result.Validate(doc);

            return result;
        }

        /// <summary>
        /// No validation happens here, so a host whose element was deleted still counts as stored
        /// until the list is next saved. A null host list returns false.
        /// </summary>
        public static bool IsHostInStorage(Document doc, long id)
        {
            var json = BelvodorEStorageManager.GetJsonValue(doc.ProjectInformation);

            if (json == null) return false;

            var storage = JsonConvert.DeserializeObject<JsonHostInfoStorage>(json);

            var info = storage.JsonHostInfos?.FirstOrDefault(x => x.Id == id);

            if (info != null) return true;

            return false;
        }

        /// <summary>
        ///     Joins two json storages together.
        /// </summary>
        public void Join(JsonHostInfoStorage reportStorage)
        {
            var newJsonHangerInfos = reportStorage.JsonHostInfos;
            
            // A joined storage with no list leaves this one unchanged.
            if(newJsonHangerInfos == null)
                return;
            
            JsonHostInfos.AddRange(newJsonHangerInfos);

            // Keeps the first entry for each Id. The other storage's entries were appended after
            // this one's, so this storage's host and its hanger ids win. For example, own {Id 3,
            // [10]} and joined {Id 3, [10, 11]} leave [10].
            JsonHostInfos = JsonHostInfos.GroupBy(i => i.Id)
                .Select(g => g.First())
                .ToList();
        }

        private void Validate(Document activeDoc)
        {
            Validate(activeDoc, JsonHostInfos);
        }

        /// <summary>
        ///     Validation method that check if valid state is stored in report.
        /// </summary>
        private static void Validate(Document activeDoc, List<JsonHostInfo> hostInfos)
        {
            if (hostInfos is null)
                return;
            
            foreach (var info in hostInfos.ToList())
                try
                {
                    // Null entries, such as a null item in the stored array, are dropped before
                    // any member is read.
                    if (info is null)
                    {
                        hostInfos.Remove(info);
                        continue;
                    }

                    var el = activeDoc.GetElement(new ElementId(info.Id));

                    if (el is null || !el.IsValidObject)
                    {
                        hostInfos.Remove(info);
                    }
                    else
                    {
                        // Hanger ids are checked only for existence, while hosts also need
                        // IsValidObject. A missing hanger id is removed from its host, and the
                        // host stays even if its list becomes empty.
                        if (info.HangerIds.Count > 0)
                            foreach (var id in info.HangerIds.ToList())
                                if (activeDoc.GetElement(new ElementId(id)) is null)
                                    info.RemoveHangerId(id);
                    }
                }
                catch (Autodesk.Revit.Exceptions.InvalidObjectException)
                {
                    hostInfos.Remove(info);
                }
                catch (Autodesk.Revit.Exceptions.InternalException)
                {
                }
        }

        public static void Save(Document activeDoc, List<JsonHostInfo> hostInfos, bool validate = true)
        {
            var reportStorage = new JsonHostInfoStorage(hostInfos);

            var projectInfo = activeDoc.ProjectInformation;

            var json = BelvodorEStorageManager.GetJsonValue(projectInfo);

            if (validate && json != null)
            {
                var prevStorage = JsonConvert.DeserializeObject<JsonHostInfoStorage>(json);

                // The stored list is pruned before the join, so hosts deleted from the model are
                // not carried into the saved list.
                prevStorage.Validate(activeDoc);

                reportStorage.Join(prevStorage);
            }

            BelvodorEStorageManager.StoreObjectInElement(projectInfo, reportStorage);
        }

        public static void Remove(Document activeDoc, JsonHostInfo hostInfo)
        {
            // ReadFrom validates and must find stored JSON, or storage is null.
            var storage = ReadFrom(activeDoc);

            if (hostInfo != null)
            {
                // Removal is by host Id, so a copy from an earlier read also matches.
                storage.JsonHostInfos.RemoveAll(x => x.Id == hostInfo.Id);

                // Merging is off so the stored copy, which still holds the removed host, is not
                // joined back in.
                Save(activeDoc, storage.JsonHostInfos, false);
            }
        }
    }
}

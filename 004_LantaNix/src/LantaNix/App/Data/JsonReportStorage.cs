/*
 * Keeps one named report of error items inside a JSON value on the document's project information,
 * next to reports saved under other names. ReadFrom deserializes the stored value, picks the entry
 * whose name matches and drops items that no longer match the model. Save replaces this name's
 * entry, keeps the stored entries of other names, can merge in the items stored before, and then
 * writes the whole object back. Remove reads the report, takes out one item and saves it again
 * inside its own transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using LantaNix.Utilities;

namespace LantaNix.App.Data
{
    public class JsonReportStorage
    {
        public string Name { get; set; }
        public List<SingleJsonReportStorage> Storages { get; set; } = new List<SingleJsonReportStorage>();

        public JsonReportStorage(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Newtonsoft uses this constructor when it deserializes, matching the parameters to the
        /// stored Name and Storages.
        /// </summary>
        [JsonConstructor]
        public JsonReportStorage(string name, List<SingleJsonReportStorage> storages)
        {
            Storages = storages;
            Name = name;
        }

        public SingleJsonReportStorage ReadFrom(Document doc)
        {
            var json = doc.ProjectInformation.GetJsonValue();
            if (json is null) return null;

            // Only the stored list of entries is taken over; this instance keeps its own Name.
            JsonReportStorage toReturn = JsonConvert.DeserializeObject<JsonReportStorage>(json);
            // The in-memory entries are replaced by what the document holds. Any entry that was
            // not saved is dropped here.
            Storages = toReturn.Storages;

            // If no entry carries this Name, the result is null and nothing is validated.
            SingleJsonReportStorage fromStorages = GetFromStorages();
            if (fromStorages is null) return null;

            fromStorages.Validate(doc);

            return fromStorages;
        }

        /// <summary>
        /// Returns the first entry whose Name equals this report's Name. It returns null when
        /// Storages is null or when no entry matches.
        /// </summary>
        SingleJsonReportStorage GetFromStorages()
        {
            if (Storages != null)
            {
                foreach (var item in Storages)
                {
                    if (item.Name == Name) return item;
                }
            }

            return null;
        }

        public void Save(Document activeDoc, List<ErrorItemInfo> ErrorItemInfos, bool validate = true)
        {
            // When there is no entry yet, this gets null, and the Remove call finds nothing to
            // remove.
            Storages.Remove(GetFromStorages());
            // The new entry's constructor prunes duplicate items right away.
            Storages.Add(new SingleJsonReportStorage(Name, ErrorItemInfos));

            var proInfo = activeDoc.ProjectInformation;

            var json = proInfo.GetJsonValue();
            if (json != null)
            {
                JsonReportStorage json_class = JsonConvert.DeserializeObject<JsonReportStorage>(json);
                // The stored name is the last saver's; this tool's stored report is joined, and the
                // reports of the other tools stay as stored.
                json_class.Name = Name;
                // For example, if own entries are [A] and stored entries are [A, B], own becomes
                // [A, B]. Stored A is not copied over and is only merged below.
                Storages.AddRange((json_class.Storages ?? new()).Where(stored => Storages.All(own => own.Name != stored.Name)));
                // The stored items of this name are merged only when validation is asked for and
                // such an entry exists.
                if (validate && json_class.GetFromStorages() != null)
                {
                    json_class.GetFromStorages().Validate(activeDoc);
                    // The stored items are validated before they are joined, so items whose
                    // elements are stale do not come back.
                    GetFromStorages().Join(json_class.GetFromStorages());
                }
            }

            // Remove wraps this call in a transaction. Other callers that change the document need
            // to have one open.
            proInfo.StoreObjectInElement(this);
        }

        public void Remove(Document activeDoc, ErrorItemInfo nonConvertedItemInfo)
        {
            SingleJsonReportStorage reportStorage  = ReadFrom(activeDoc);

            if (nonConvertedItemInfo != null)
            {
                reportStorage.ErrorItemInfos.Remove(nonConvertedItemInfo);

                using (Transaction t = new Transaction(activeDoc, "Serialize families to Json"))
                {
                    t.Start();

                    // Validation is turned off because ReadFrom has already validated this report.
                    Save(activeDoc, reportStorage.ErrorItemInfos, false);

                    t.Commit();
                }
            }
        }
    }
}

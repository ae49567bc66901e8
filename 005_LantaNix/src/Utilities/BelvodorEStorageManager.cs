using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;

namespace LantaNix.Utilities
{
    /// <summary>
    /// Utility class for easy interfacing with Wavins Extensible Storage
    /// v3: Dynamic Object implemented
    /// </summary>
    public static class BelvodorEStorageManager
    {
        // Change this GUID when the schema changes.
        public static Guid SchemaGuid { get { return new Guid("b69675b8-1375-4182-9adf-e66b9a721a87"); } }
        /// <summary>
        /// This number is compared with the SchemaVersion int stored on elements. The element
        /// storage methods shown here never write it.
        /// </summary>
        public const int CurrentSchemaVersion = 3;

        private static string _vendorId = "WAVN";
        private static string _schemaName = "BelvodorData";

        private static Schema _belvodorSchema = null;
        public static Schema BelvodorSchema
        {
            get
            {
                // The schema is built lazily once per session and cached in this static field.
                if (_belvodorSchema == null) SetSchema();
                return _belvodorSchema;
            }
        }

        /// <summary>
        /// Setting the belvodor schema in the BelvodorEStorageManager class
        /// </summary>
        public static void SetSchema()
        {
            // An existing schema with the same GUID is reused, because a GUID can only be
            // registered once per session with one definition.
            _belvodorSchema = Schema.Lookup(SchemaGuid);
            if (_belvodorSchema == null) _belvodorSchema = BuildSchema();
        }

        // The Schema for the LantaNix DATA
        private static Schema BuildSchema()
        {
            FieldBuilder fieldBuilder = null;
            SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);

            schemaBuilder.SetVendorId(_vendorId);
            // Only add-ins with the matching vendor id can write entities of this schema.
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
            schemaBuilder.SetSchemaName(_schemaName);

            fieldBuilder = schemaBuilder.AddMapField("strings", typeof(string), typeof(string));
            fieldBuilder = schemaBuilder.AddMapField("ints", typeof(string), typeof(int));
            fieldBuilder = schemaBuilder.AddMapField("bools", typeof(string), typeof(bool));
            fieldBuilder = schemaBuilder.AddMapField("double", typeof(string), typeof(double));
            // Only the "double" map gets a spec. A Revit storage field holding doubles requires a
            // spec, while the string, int and bool maps do not.
            fieldBuilder.SetSpec(SpecTypeId.Custom);

            // JSON written by StoreObjectInElement is kept here as UTF-8 bytes.
            fieldBuilder = schemaBuilder.AddArrayField("dataFile", typeof(byte));
            fieldBuilder.SetDocumentation("Stored file data");

            return schemaBuilder.Finish();
        }

        /// <summary>
        /// Store a subfield bool key:value pair
        /// </summary>
        /// <param name="el"></param>
        /// <param name="subField"></param>
        /// <param name="value"></param>
        public static void StoreBoolInElement(this Element el, SchemaBoolFields subField, bool value)
        {
            Entity ent = el.GetEntity(BelvodorSchema);
            Field dictionaryField = BelvodorSchema.GetField("bools");

            string key = subField.ToString();

            // An element with no entity yet gets a fresh one, so its maps start out empty.
            if (!ent.IsValid())
            {
                ent = new Entity(BelvodorSchema);
            }
            // Get returns a copy. The edited dictionary must be set on the entity and the entity
            // set on the element, or nothing is saved.
            IDictionary<string, bool> existingStorage = ent.Get<IDictionary<string, bool>>(dictionaryField);

            if (existingStorage.ContainsKey(key))
                existingStorage[key] = value;
            else
                existingStorage.Add(key, value);

            ent.Set(dictionaryField, existingStorage);
            // SetEntity changes the model, so it needs an open transaction.
            el.SetEntity(ent);
        }

        /// <summary>
        /// Store a subfield int key:value pair
        /// </summary>
        /// <param name="el"></param>
        /// <param name="subField"></param>
        /// <param name="value"></param>
        public static void StoreIntInElement(Element el, SchemaIntFields subField, int value)
        {
            Entity ent = el.GetEntity(BelvodorSchema);
            Field dictionaryField = BelvodorSchema.GetField("ints");

            string key = subField.ToString();

            if (!ent.IsValid())
            {
                ent = new Entity(BelvodorSchema);
            }
            IDictionary<string, int> existingStorage = ent.Get<IDictionary<string, int>>(dictionaryField);

            if (existingStorage.ContainsKey(key))
                existingStorage[key] = value;
            else
                existingStorage.Add(key, value);

            ent.Set(dictionaryField, existingStorage);
            el.SetEntity(ent);
        }

        /// <summary>
        /// Store (Edit) an object in element
        /// </summary>
        /// <param name="el"></param>
        /// <param name="obj"></param>
        public static void StoreObjectInElement(this Element el, object obj)
        {
            var value = GetJsonValue(el);
            // The stored JSON is merged with the object's properties instead of being replaced.
            // Keys that are not in obj keep their old values.
            dynamic existingStorage = value == null ? new ExpandoObject() : JsonConvert.DeserializeObject<ExpandoObject>(value);

            // A JSON value of "null" deserializes to null, so it is replaced with an empty object.
            if (existingStorage == null)
                existingStorage = new ExpandoObject();

            EditDynamicObject(existingStorage, obj);

            var json = JsonConvert.SerializeObject(existingStorage, Formatting.Indented);

            StoreJsonInElement(el, json);
        }

        /// <summary>
        /// Copy the public properties of an object into the dynamic storage
        /// </summary>
        /// <param name="existingStorage"></param>
        /// <param name="obj"></param>
        private static void EditDynamicObject(dynamic existingStorage, object obj)
        {
            IDictionary<string, object> es = (IDictionary<string, object>)existingStorage;

            foreach (var prop in obj.GetType().GetProperties())
            {
                var key = prop.Name;
                var val = prop.GetValue(obj);

                // A null dictionary makes every property get skipped, so nothing is merged.
                if (es == null)
                {
                    continue;
                }
                if (!es.ContainsKey(key))
                    es.Add(key, val);
                else
                    es[key] = val;
            }
        }

        /// <summary>
        /// Store Json in element
        /// </summary>
        /// <param name="el"></param>
        /// <param name="json"></param>
        private static void StoreJsonInElement(Element el, string json)
        {
            var val = System.Text.Encoding.UTF8.GetBytes(json);
            Entity ent = el.GetEntity(BelvodorSchema);
            Field dataField = BelvodorSchema.GetField("dataFile");
            
            if (!ent.IsValid())
                ent = new Entity(BelvodorSchema);

            // This overwrites the whole byte array field and leaves the other map fields of the
            // entity unchanged.
            ent.Set<IList<byte>>(dataField, val);
            el.SetEntity(ent);
        }

        /// <summary>
        /// Get json value as T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="el"></param>
        /// <returns></returns>
        public static T GetJsonValue<T>(this Element el)
        {
            var json = GetJsonValue(el);
            // No stored data gives a null string here, which JsonConvert rejects, so the default is returned.
            if (json == null) return default(T);
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Get the json string as struct from storage
        /// </summary>
        /// <param name="el"></param>
        /// <returns></returns>
        public static string GetJsonValue(this Element el)
        {
            if (BelvodorSchema == null) return null;

            Entity ent = el.GetEntity(BelvodorSchema);
            if (!ent.IsValid()) return null;

            Field dataField = BelvodorSchema.GetField("dataFile");
            // An entity that has never had JSON stored gives an empty array, which decodes to an
            // empty string instead of null.
            byte[] byteVal = ent.Get<IList<byte>>(dataField).ToArray();

            return System.Text.Encoding.UTF8.GetString(byteVal);
        }

        /// <summary>
        /// Get the bool value for a given subfield
        /// </summary>
        /// <param name="el"></param>
        /// <param name="subField"></param>
        /// <returns></returns>
        public static bool? GetBoolValue(this Element el, SchemaBoolFields subField)
        {
            Entity ent = el.GetEntity(BelvodorSchema);
            // A missing entity gives null, which tells it apart from a stored false.
            if (!ent.IsValid()) return null;

            Field dictionaryField = BelvodorSchema.GetField("bools");
            string key = subField.ToString();

            IDictionary<string, bool> existingStorage = ent.Get<IDictionary<string, bool>>(dictionaryField);

            if (existingStorage.ContainsKey(key))
                return existingStorage[key];
            else
                return null;
        }

        /// <summary>
        /// Get the int value for a given subfield
        /// </summary>
        /// <param name="el"></param>
        /// <param name="subField"></param>
        /// <returns></returns>
        public static int? GetIntValue(Element el, SchemaIntFields subField)
        {
            Entity ent = el.GetEntity(BelvodorSchema);
            if (!ent.IsValid()) return null;

            Field dictionaryField = BelvodorSchema.GetField("ints");
            string key = subField.ToString();

            IDictionary<string, int> existingStorage = ent.Get<IDictionary<string, int>>(dictionaryField);

            if (existingStorage.ContainsKey(key))
                return existingStorage[key];
            else
                return null;
        }

        /// <summary>
        /// Check wether the ESchema is up to date. Get version and compare.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private static bool IsSchemaUpToDate(Element element)
        {
            var elemSchemaVersion = GetIntValue(element, SchemaIntFields.SchemaVersion);
            if (elemSchemaVersion == null)
                return false;
            // Any stored version other than the current one, older or newer, counts as out of
            // date.
            switch (elemSchemaVersion)
            {
                case CurrentSchemaVersion: return true;
                default: return false;
            }
        }

        public static bool ProjectParameterExists(Document doc, string parName)
        {
            var parMap = doc.ParameterBindings.ForwardIterator();
            parMap.Reset();
            while (parMap.MoveNext())
            {
                var def = parMap.Key;
                // This returns on the first binding whose definition name matches exactly, with a
                // case-sensitive comparison.
                if (def.Name == parName) return true;
            }
            return false;
        }
    }
}

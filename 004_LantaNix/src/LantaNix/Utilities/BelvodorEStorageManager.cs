using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;


namespace LantaNix.Utilities
{
    /// <summary>
    /// Contains methods to manage the extensible storage of Belvodor plugin information.
    /// </summary>
    public class BelvodorEStorageManager
    {

        /// <summary>
        /// The Lantanix current version of the EStorage Schema.
        /// </summary>
        public const int CurrentSchemaVersion = 3;

        /// <summary>
        /// Part of the schema identity written into each document; changing it or the name below
        /// will not rename an existing schema, since lookup goes by SchemaGuid only.
        /// </summary>
        private static string _vendorId = "WAVN";
        private static string _schemaName = "BelvodorData";
        private static Schema _belvodorSchema = null;

        /// <summary>
        /// A unique GUID of the current storage schema.
        /// </summary>
        public static Guid SchemaGuid
        {
            get
            {
                // The schema is found by this GUID alone, so a new GUID makes a separate schema
                // and data stored under the old one is no longer read.
                return new Guid("b69675b8-1375-4182-9adf-e66b9a721a87");
            }
        }

        /// <summary>
        /// The current storage schema.
        /// </summary>
        public static Schema BelvodorSchema
        {
            get
            {
                // Built or looked up once per session and cached; later calls reuse the same
                // Schema object.
                if (_belvodorSchema == null)
                    SetSchema();
                return _belvodorSchema;
            }
        }

        /// <summary>
        /// Set the current schema.
        /// </summary>
        public static void SetSchema()
        {
            // Reuse a schema already registered in the session so Finish is not called for a GUID
            // that exists.
            _belvodorSchema = Schema.Lookup(SchemaGuid);
            if (_belvodorSchema == null)
                _belvodorSchema = BuildSchema();
        }

        /// <summary>
        /// Create a new Belvodor EStorageSchema.
        /// </summary>
        /// <returns>The newly created schema.</returns>
        private static Schema BuildSchema()
        {
            //Defining a fieldBuilder object that will allow us to create new fields on our schema
            FieldBuilder fieldBuilder = null;

            //Create a schemaBuilder object that will allow us to add stuff to the schema that we have referenced with the schemaGUID
            SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);

            // Set a vendor ID. This is how we will identify 
            // the entity/schema that we have defined.
            schemaBuilder.SetVendorId(_vendorId);

            // This decides who has write access to that schema
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);

            // Set a human readable name for the schema.
            schemaBuilder.SetSchemaName(_schemaName);

            // Set up simple values for the schema. Each Belvodor schema consists of 4 dictionaries which store different
            // types of data. Strings, ints, doubles and booleans.

            fieldBuilder = schemaBuilder.AddMapField("strings", typeof(string), typeof(string));
            // Field names are the keys every reader and writer uses through GetField; renaming one
            // here breaks access to data already stored.
            fieldBuilder = schemaBuilder.AddMapField("ints", typeof(string), typeof(int));
            fieldBuilder = schemaBuilder.AddMapField("bools", typeof(string), typeof(bool));
            fieldBuilder = schemaBuilder.AddMapField("double", typeof(string), typeof(double));
            // Only the last builder, the double map, gets the custom spec; the string, int and
            // bool maps need none.
            fieldBuilder.SetSpec(SpecTypeId.Custom);


            // Define the file Data Fields
            fieldBuilder = schemaBuilder.AddArrayField("dataFile", typeof(byte));
            // Holds the UTF-8 bytes of one JSON object per element, written by StoreJsonInElement.
            fieldBuilder.SetDocumentation("Stored file data");
           
            // Finish building the schema
            return schemaBuilder.Finish();
        }

        /// <summary>
        /// Insert a new bool extensible storage entity to the element.
        /// </summary>
        /// <param name="el">The element to decorate.</param>
        /// <param name="subField">The data field to write to.</param>
        /// <param name="value">The boolean value</param>
        public static void StoreBoolInElement(Element el, SchemaBoolFields subField, bool value)
        {
            // A missing entity comes back invalid rather than null, hence the IsValid check before
            // use.
            Entity entity = el.GetEntity(BelvodorSchema);
            // Get the data field we want to store our data in
            Field dataField = BelvodorSchema.GetField("bools");
            // Get the sub field name in string format
            string subFieldStr = subField.ToString();

            // If entity isn't valid then make a new one
            if (!entity.IsValid())
                entity = new Entity(BelvodorSchema);

            // See if subfield already holds a value if so then add to the dataset
            IDictionary<string, bool> extensibleStorageData = entity.Get<IDictionary<string, bool>>(dataField);
            // Overwrite existing value
            if (extensibleStorageData.ContainsKey(subFieldStr))
                extensibleStorageData[subFieldStr] = value;
            // Create new value
            else
                extensibleStorageData.Add(subFieldStr, value);

            // Refresh the entity and set its value
            entity.Set(dataField, extensibleStorageData);
            // The whole entity is written back, so the other maps and the JSON data survive, and
            // setting an entity requires an open transaction.
            el.SetEntity(entity);
        }

        /// <summary>
        /// Insert a new int extensible storage entity to the element.
        /// </summary>
        /// <param name="el">The element to decorate.</param>
        /// <param name="subField">The data field to write to.</param>
        /// <param name="value">The int value</param>
        public static void StoreIntInElement(Element el, SchemaIntFields subField, int value)
        {
            // Same flow as StoreBoolInElement but on the "ints" map; keys are the enum member
            // names, so renaming an enum member orphans stored values.
            Entity entity = el.GetEntity(BelvodorSchema);
            // Get the data field we want to store our data in
            Field dataField = BelvodorSchema.GetField("ints");
            // Get the sub field name in string format
            string subFieldStr = subField.ToString();

            // If entity isn't valid then make a new one
            if (!entity.IsValid())
                entity = new Entity(BelvodorSchema);

            // See if subfield already holds a value if so then add to the dataset
            IDictionary<string, int> extensibleStorageData = entity.Get<IDictionary<string, int>>(dataField);
            // Overwrite existing value
            if (extensibleStorageData.ContainsKey(subFieldStr))
                extensibleStorageData[subFieldStr] = value;
            // Create new value
            else
                extensibleStorageData.Add(subFieldStr, value);

            // Refresh the entity and set its value
            entity.Set(dataField, extensibleStorageData);
            // Writes back the whole entity; needs an open transaction like any model change.
            el.SetEntity(entity);
        }

        /// <summary>
        /// Write the given object as a JSON string to storage.
        /// Can be of any resonably structured type.
        /// If a previously existing object has the same type it will be overwritten/extended.
        /// </summary>
        /// <param name="el">The element to decorate.</param>
        /// <param name="obj">The object to serialize and save.</param>
        public static void StoreObjectInElement(Element el, object obj)
        {
            // Get existing storage
            string jsonStorage = GetJsonValue(el);
            // Dynamic so the deserialized ExpandoObject can be passed on and cast to a dictionary.
            dynamic existingStorage;

            // Get serialized object to write to existing storage
            if (string.IsNullOrEmpty(jsonStorage))
                existingStorage = new ExpandoObject();
            else
                existingStorage = JsonConvert.DeserializeObject<ExpandoObject>(jsonStorage) ?? new ExpandoObject();

            // Edit dynamic object with new values
            EditDynamicObject(existingStorage, obj);

            // Serialize and store the new object
            var json = JsonConvert.SerializeObject(existingStorage);
            // Replaces the whole JSON blob; properties of earlier objects not present on obj are
            // kept because they were merged above.
            StoreJsonInElement(el, json);
        }

        /// <summary>
        /// Change the dynamic object by adding/overwriting the properties with the given object.
        /// </summary>
        /// <param name="existingStorage">The object to edit.</param>
        /// <param name="obj">The object values to add to the source.</param>
        private static void EditDynamicObject(dynamic existingStorage, object obj)
        {
            // An ExpandoObject implements IDictionary, which lets properties be added by name; a
            // null result (for example JSON text "null") makes the loop skip every property.
            IDictionary<string, object> destination = (IDictionary<string, object>)existingStorage;
            // Add/overwrite new properties to existing dictionary
            foreach (var prop in obj.GetType().GetProperties())
            {
                // Only public instance properties are copied; fields of obj are ignored.
                string name = prop.Name;
                // The value is stored as is, nested objects included, and serialized later with
                // the rest.
                var val = prop.GetValue(obj);

                // Nothing is merged when the existing storage could not be cast to a dictionary.
                if (destination == null)
                    continue;

                // Same-named properties are overwritten, so two types sharing a property name
                // overwrite each other.
                if (!destination.ContainsKey(name))
                    destination.Add(name, val);
                else
                    destination[name] = val;
            }
        }

        /// <summary>
        /// Store a given json string as extensible storage.
        /// </summary>
        /// <param name="el">The element to decorate.</param>
        /// <param name="json">The json string to store.</param>
        private static void StoreJsonInElement(Element el, string json)
        {
            // Write it to the datafield (byte array)
            byte[] jsonDataRaw = Encoding.UTF8.GetBytes(json);

            // Get the current entity
            Entity entity = el.GetEntity(BelvodorSchema);

            // Get the json data file
            Field dataField = BelvodorSchema.GetField("dataFile");

            // Reuses an existing entity so the maps already on the element are kept.
            if (!entity.IsValid())
                entity = new Entity(BelvodorSchema);

            // The array converts implicitly to IList<byte>, the field's declared element type.
            entity.Set<IList<byte>>(dataField, jsonDataRaw);

            // Apply the data file to the given element
            el.SetEntity(entity);
        }

        /// <summary>
        /// Get the serialized object that is written in extensible storage. 
        /// </summary>
        /// <typeparam name="T">Type of object returned.</typeparam>
        /// <param name="el">The element that holds the storage.</param>
        /// <returns>A serialized object.</returns>
        public static T GetJsonValue<T>(Element el)
        {
            // Null when nothing is stored; JsonConvert throws on a null string, so callers must
            // ensure data exists.
            string jsonRaw = GetJsonValue(el);
            // Deserialize it in the return type
            return JsonConvert.DeserializeObject<T>(jsonRaw);
        }

        /// <summary>
        /// Retrieve extensible storage in raw json format.
        /// </summary>
        /// <param name="el">The element containing the storage</param>
        /// <returns>A json string.</returns>
        public static string GetJsonValue(Element el)
        {
            // Get what the entity contains (whats stored in the element)
            if (BelvodorSchema is null)
                return null;

            // Invalid when the element carries no entity for this schema.
            Entity entity = el.GetEntity(BelvodorSchema);


            // No entity means no stored JSON; callers treat null as empty storage.
            if (!entity.IsValid())
                return null;

            // Go get our data from the above retrieved element
            // Get its data file for OUR SCHEMA ONLY
            Field dataField = BelvodorSchema.GetField("dataFile");

            // Get its value, converv it too an byte array and the string 
            var bytes = entity.Get<IList<byte>>(dataField);
            // An entity written without JSON gives an empty list here, which decodes to an empty
            // string.
            byte[] bytesAsArray = bytes.ToArray();
            // Must stay UTF-8 to match the encoding used in StoreJsonInElement.
            return Encoding.UTF8.GetString(bytesAsArray);

        }

        /// <summary>
        /// Try to get the boolean value of the provided field in the element's extensible storage.
        /// </summary>
        /// <param name="el">The element with the storage.</param>
        /// <param name="subField">The storage field to search in.</param>
        /// <returns>Bool or null if it fails.</returns>
        public static bool? GetBoolValue(Element el, SchemaBoolFields subField)
        {
            // Reads never create an entity; any missing level returns null instead of a default.
            Entity entity = el.GetEntity(BelvodorSchema);
            // Null here means the element was never decorated, not that the value is false.
            if (!entity.IsValid())
                return null;

            // Go get our data from the above retrieved element
            // Get its data file
            Field dataField = BelvodorSchema.GetField("bools");

            // Get its value, convert it too the actual key-pair value collection
            // to access the value
            string subFieldStr = subField.ToString();
            // The map of a valid entity is returned even when empty, so only the key check
            // decides.
            var val = entity.Get<IDictionary<string, bool>>(dataField);
            if (val.ContainsKey(subFieldStr))
                return val[subFieldStr];

            // The entity exists but this flag was never written.
            return null;
        }

        /// <summary>
        /// Try to get the int value of the provided field in the element's extensible storage.
        /// </summary>
        /// <param name="el">The element with the storage.</param>
        /// <param name="subField">The storage field to search in.</param>
        /// <returns>Int or null if it fails.</returns>
        public static int? GetIntValue(Element el, SchemaIntFields subField)
        {
            // Same pattern as GetBoolValue, reading the "ints" map.
            Entity entity = el.GetEntity(BelvodorSchema);
            // Null means no entity, distinct from a stored zero.
            if (!entity.IsValid())
                return null;

            // Go get our data from the above retrieved element
            // Get its data file
            Field dataField = BelvodorSchema.GetField("ints");

            // Get its value, convert it too the actual key-pair value collection
            // to access the value
            string subFieldStr = subField.ToString();
            // Keys are enum names, matching StoreIntInElement.
            var val = entity.Get<IDictionary<string, int>>(dataField);
            // A stored value of 0 is returned as 0, not null.
            if (val.ContainsKey(subFieldStr))
                return val[subFieldStr];

            // Entity exists but this int was never written.
            return null;
        }

        /// <summary>
        /// Check if the element has a Belvodor schema and is up to date.
        /// PS. You can use this also to just check if it exsists...
        /// </summary>
        /// <param name="element">The element to check.</param>
        /// <returns>If schema is up to date or not.</returns>
        private static bool IsSchemaUpToDate(Element element)
        {
            // Null when the element has no entity or the version was never stored.
            int? verNum = GetIntValue(element, SchemaIntFields.SchemaVersion);
            if (!verNum.HasValue)
            {
                // No recorded version counts as not up to date.
                return false;
            }
                

            // If the element is on a previous version, return false.
            // The extensible schema should ALWAYS be backwards compatible,
            // and this check only works if we do not work outside out schema version updates
            // to the schema.
            if (verNum == CurrentSchemaVersion)
            {
                // Only an exact match counts; a newer version than CurrentSchemaVersion also
                // returns false.
                return true;
            }

            // Older stored version.
            return false;
        }

        /// <summary>
        /// Determines whether the 'Shared Parameter' with the provided name exists in the document.
        /// </summary>
        /// <param name="doc">The document to search in.</param>
        /// <param name="parName">The parameter name to search for.</param>
        public static bool ProjectParameterExists(Document doc, string parName)
        {
            // Visits every binding, shared or not, so any project parameter with this name
            // matches.
            var it = doc.ParameterBindings.ForwardIterator();
            // Places the iterator before the first item so MoveNext starts at the beginning.
            it.Reset();

            // Go through each iteration and check if the definition name matches the one given 
            while (it.MoveNext())
            {
                // The binding map is keyed by the parameter definition.
                Definition key = it.Key;
                // Ordinal, case-sensitive name comparison; the first match ends the search.
                if (key.Name == parName)
                    return true;
            }

            // Also the result when the document has no parameter bindings.
            return false;
        }
    }
}

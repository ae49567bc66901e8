// Stand-in for Autodesk Revit's API (extensible storage: schemas, fields, entities): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>
    /// Imitates Revit's extensible storage by keeping everything in memory. SchemaBuilder collects
    /// FieldBuilders and checks their names. Finish validates the name, the vendor id and the units
    /// specs, then registers the Schema in a static, locked dictionary keyed by GUID, which Lookup
    /// reads. An Entity stores its values in its own dictionary keyed by field name: Set copies
    /// arrays and maps into object lists and dictionaries, and Get rebuilds them as the typed List
    /// or Dictionary the caller asks for. The AccessLevel enum here omits Revit's Application
    /// level, and read access stays Public because the builder has no way to change it.
    /// </summary>
    public enum AccessLevel { Public, Vendor }
    public enum ContainerType { Array, Map }

    public partial class Field
    {
        internal Field(Schema schema, FieldBuilder b)
        {
            Schema = schema; FieldName = b.Name; ContainerType = b.Container; spec = b.Spec;
        }
        private readonly ForgeTypeId spec;
        public Schema Schema { get; }
        public string FieldName { get; }
        public ContainerType ContainerType { get; }
    }

    public partial class FieldBuilder
    {
        internal FieldBuilder(string name, ContainerType container, Type keyType, Type valueType)
        {
            Name = name; Container = container; KeyType = keyType; ValueType = valueType;
        }
        internal string Name { get; }
        internal ContainerType Container { get; }
        internal Type KeyType { get; }
        internal Type ValueType { get; }
        internal string Documentation { get; private set; } = "";
        internal ForgeTypeId Spec { get; private set; } = new();
        public FieldBuilder SetDocumentation(string documentation) { Documentation = documentation; return this; }
        public FieldBuilder SetSpec(ForgeTypeId specTypeId) { Spec = specTypeId; return this; }
        public bool NeedsUnits() => ValueType == typeof(double) || ValueType == typeof(float) || ValueType == typeof(XYZ);
    }

    public partial class SchemaBuilder
    {
        private readonly Guid guid;
        private readonly List<FieldBuilder> fields = new();
        private string name, vendorId, documentation;
        private AccessLevel read = AccessLevel.Public, write = AccessLevel.Public;

        public SchemaBuilder(Guid guid) { this.guid = guid; }
        public SchemaBuilder SetSchemaName(string schemaName) { name = schemaName; return this; }
        public SchemaBuilder SetVendorId(string id) { vendorId = id; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { write = level; return this; }
        public SchemaBuilder SetDocumentation(string text) { documentation = text; return this; }
        public FieldBuilder AddArrayField(string fieldName, Type fieldType) => Add(new FieldBuilder(fieldName, ContainerType.Array, null, fieldType));
        public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType) => Add(new FieldBuilder(fieldName, ContainerType.Map, keyType, valueType));
        private FieldBuilder Add(FieldBuilder f)
        {
            if (fields.Any(x => x.Name == f.Name)) throw new Exceptions.ArgumentException("A field with this name already exists.");
            fields.Add(f);
            return f;
        }
        public Schema Finish()
        {
            if (string.IsNullOrEmpty(name)) throw new Exceptions.InvalidOperationException("The schema has no name.");
            if ((read == AccessLevel.Vendor || write == AccessLevel.Vendor) && string.IsNullOrEmpty(vendorId))
                throw new Exceptions.InvalidOperationException("A vendor schema needs a vendor id.");
            var schema = new Schema(guid);
            foreach (var f in fields)
            {
                if (f.NeedsUnits() && f.Spec.Empty()) throw new Exceptions.InvalidOperationException($"The field {f.Name} needs a spec.");
                schema.AddField(new Field(schema, f));
            }
            lock (Schema.Registry)
            {
                if (Schema.Registry.ContainsKey(guid)) throw new Exceptions.ArgumentException("A schema with this GUID already exists.");
                Schema.Registry[guid] = schema;
            }
            return schema;
        }
    }

    public partial class Schema
    {
        internal static readonly Dictionary<Guid, Schema> Registry = new();
        private readonly List<Field> fields = new();
        internal Schema(Guid guid) { GUID = guid; }
        internal void AddField(Field f) => fields.Add(f);
        public Guid GUID { get; }
        public Field GetField(string fieldName) => fields.FirstOrDefault(f => f.FieldName == fieldName);
        public static Schema Lookup(Guid guid) { lock (Registry) return Registry.TryGetValue(guid, out var s) ? s : null; }
    }

    public partial class Entity
    {
        private readonly Dictionary<string, object> values = new();
        public Entity() { }
        public Entity(Schema schema) { Schema = schema ?? throw new Exceptions.ArgumentNullException(nameof(schema)); }
        public Schema Schema { get; }
        public bool IsValid() => Schema != null;

        internal Entity Copy()
        {
            var e = new Entity(Schema);
            foreach (var kv in values) e.values[kv.Key] = kv.Value;
            return e;
        }

        private Field Check(Field field)
        {
            if (Schema == null) throw new Exceptions.InvalidOperationException("The entity is not valid.");
            if (field == null || field.Schema != Schema) throw new Exceptions.ArgumentException("The field does not belong to the entity's schema.");
            return field;
        }

        public void Set<T>(Field field, T value)
        {
            Check(field);
            values[field.FieldName] = field.ContainerType switch
            {
                ContainerType.Array => ((System.Collections.IEnumerable)value).Cast<object>().ToList(),
                ContainerType.Map => ((System.Collections.IDictionary)value).Keys.Cast<object>().ToDictionary(k => k, k => ((System.Collections.IDictionary)value)[k]),
                _ => value
            };
        }
        /// <summary>
        /// Only a double value is converted to internal units in this stub, so an XYZ value is
        /// stored as given, unlike Revit, which also applies the unit conversion to XYZ fields.
        /// </summary>
        public void Set<T>(Field field, T value, ForgeTypeId unitTypeId) => Set(field, value is double d ? (T)(object)UnitUtils.ConvertToInternalUnits(d, unitTypeId) : value);
        public void Set<T>(string fieldName, T value) => Set(Schema.GetField(fieldName), value);
        public void Set<T>(string fieldName, T value, ForgeTypeId unitTypeId) => Set(Schema.GetField(fieldName), value, unitTypeId);

        public T Get<T>(Field field)
        {
            Check(field);
            values.TryGetValue(field.FieldName, out var stored);
            var t = typeof(T);
            if (field.ContainerType == ContainerType.Array)
            {
                var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t.GetGenericArguments()[0]));
                foreach (var v in (stored as List<object>) ?? new List<object>()) list.Add(v);
                return (T)list;
            }
            if (field.ContainerType == ContainerType.Map)
            {
                var map = (System.Collections.IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(t.GetGenericArguments()));
                foreach (var kv in (stored as Dictionary<object, object>) ?? new Dictionary<object, object>()) map.Add(kv.Key, kv.Value);
                return (T)map;
            }
            return stored == null ? (t == typeof(string) ? (T)(object)"" : default) : (T)stored;
        }
        public T Get<T>(Field field, ForgeTypeId unitTypeId)
        {
            var v = Get<T>(field);
            return v is double d ? (T)(object)UnitUtils.ConvertFromInternalUnits(d, unitTypeId) : v;
        }
        public T Get<T>(string fieldName) => Get<T>(Schema.GetField(fieldName));
        public T Get<T>(string fieldName, ForgeTypeId unitTypeId) => Get<T>(Schema.GetField(fieldName), unitTypeId);
        public void Clear(Field field) => values.Remove(Check(field).FieldName);
    }
}

// Stand-in for Autodesk Revit's API (units, shared parameter files, parameter bindings): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
using System.Collections;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public partial class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this("") { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public string TypeId { get; }
        public bool Empty() => TypeId.Length == 0;
        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
    }

    public static partial class UnitTypeId
    {
        private static ForgeTypeId U(string name) => new("autodesk.unit.unit:" + name);
        public static ForgeTypeId Feet { get; } = U("feet");
        public static ForgeTypeId Inches { get; } = U("inches");
        public static ForgeTypeId Millimeters { get; } = U("millimeters");
        public static ForgeTypeId Centimeters { get; } = U("centimeters");
        public static ForgeTypeId Meters { get; } = U("meters");
        public static ForgeTypeId SquareMillimeters { get; } = U("squareMillimeters");
        public static ForgeTypeId SquareMeters { get; } = U("squareMeters");
        public static ForgeTypeId SquareFeet { get; } = U("squareFeet");
        public static ForgeTypeId CubicMillimeters { get; } = U("cubicMillimeters");
        public static ForgeTypeId CubicMeters { get; } = U("cubicMeters");
        public static ForgeTypeId CubicFeet { get; } = U("cubicFeet");
        public static ForgeTypeId Liters { get; } = U("liters");
        public static ForgeTypeId Degrees { get; } = U("degrees");
        public static ForgeTypeId Radians { get; } = U("radians");
        public static ForgeTypeId General { get; } = U("general");
        public static ForgeTypeId Custom { get; } = U("custom");
    }

    public static partial class SpecTypeId
    {
        private static ForgeTypeId S(string name) => new("autodesk.spec.aec:" + name);
        public static ForgeTypeId Custom { get; } = new("autodesk.spec:custom");
        public static ForgeTypeId Length { get; } = S("length");
        public static ForgeTypeId Area { get; } = S("area");
        public static ForgeTypeId Volume { get; } = S("volume");
        public static ForgeTypeId Angle { get; } = S("angle");
        public static ForgeTypeId Number { get; } = S("number");
        public static ForgeTypeId PipeSize { get; } = new("autodesk.spec.aec.piping:pipeSize");
        public static ForgeTypeId DuctSize { get; } = new("autodesk.spec.aec.hvac:ductSize");
        public static ForgeTypeId Currency { get; } = S("currency");
        public static partial class String
        {
            public static ForgeTypeId Text { get; } = new("autodesk.spec:spec.string");
            public static ForgeTypeId Url { get; } = new("autodesk.spec.string:url");
        }
        public static partial class Int
        {
            public static ForgeTypeId Integer { get; } = new("autodesk.spec:spec.int64");
        }
        public static partial class Boolean
        {
            public static ForgeTypeId YesNo { get; } = new("autodesk.spec:spec.bool");
        }
        internal static ForgeTypeId Reference { get; } = new("autodesk.spec:spec.reference");

        /// <summary>
        /// PIPE_SIZE and DUCT_SIZE map to plain Length here, whereas Revit gives them their
        /// pipe-size and duct-size specs. Any data type not listed falls back to text.
        /// </summary>
        internal static ForgeTypeId FromFileType(string dataType) => dataType switch
        {
            "TEXT" => String.Text, "URL" => String.Url, "INTEGER" => Int.Integer, "YESNO" => Boolean.YesNo, "NUMBER" => Number,
            "LENGTH" or "PIPE_SIZE" or "DUCT_SIZE" => Length, "AREA" => Area, "VOLUME" => Volume, "ANGLE" => Angle, "CURRENCY" => Currency,
            "FAMILYTYPE" => Reference, _ => String.Text
        };

        internal static StorageType StorageOf(ForgeTypeId spec) =>
            spec == String.Text || spec == String.Url || spec.Empty() ? StorageType.String
            : spec == Int.Integer || spec == Boolean.YesNo ? StorageType.Integer
            : spec == Reference ? StorageType.ElementId : StorageType.Double;

        internal static ForgeTypeId DefaultUnitOf(ForgeTypeId spec) =>
            spec == Length || spec == PipeSize || spec == DuctSize || spec.Empty() ? UnitTypeId.Feet : spec == Area ? UnitTypeId.SquareFeet
            : spec == Volume ? UnitTypeId.CubicFeet : spec == Angle ? UnitTypeId.Radians : UnitTypeId.General;
    }

    public static partial class GroupTypeId
    {
        private static ForgeTypeId G(string name) => new("autodesk.parameter.group:" + name);
        public static ForgeTypeId Construction { get; } = G("construction");
        public static ForgeTypeId IdentityData { get; } = G("identityData");
        public static ForgeTypeId Data { get; } = G("data");
        public static ForgeTypeId Text { get; } = G("text");
        public static ForgeTypeId Mechanical { get; } = G("mechanical");
        public static ForgeTypeId Plumbing { get; } = G("plumbing");
    }

    public static partial class UnitUtils
    {
        /// <summary>
        /// Only the units listed here convert, and any other unit throws. Revit's UnitUtils
        /// converts many more units.
        /// </summary>
        private static double Factor(ForgeTypeId unit)
        {
            const double mm = 1 / 304.8;
            if (unit == UnitTypeId.Feet || unit == UnitTypeId.Radians || unit == UnitTypeId.SquareFeet || unit == UnitTypeId.CubicFeet
                || unit == UnitTypeId.General || unit == UnitTypeId.Custom) return 1;
            if (unit == UnitTypeId.Inches) return 1.0 / 12;
            if (unit == UnitTypeId.Millimeters) return mm;
            if (unit == UnitTypeId.Centimeters) return 10 * mm;
            if (unit == UnitTypeId.Meters) return 1000 * mm;
            if (unit == UnitTypeId.SquareMillimeters) return mm * mm;
            if (unit == UnitTypeId.SquareMeters) return 1e6 * mm * mm;
            if (unit == UnitTypeId.CubicMillimeters) return mm * mm * mm;
            if (unit == UnitTypeId.CubicMeters) return 1e9 * mm * mm * mm;
            if (unit == UnitTypeId.Liters) return 1e6 * mm * mm * mm;
            if (unit == UnitTypeId.Degrees) return Math.PI / 180;
            throw new Exceptions.ArgumentException("The unit is not known to the stand-in: " + unit);
        }
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);
        /// <summary>
        /// The two units are not checked against each other, so Convert(1, Feet, Degrees) gives 1 ×
        /// 1 / (π/180) ≈ 57.3. Revit throws an ArgumentException when the units measure different
        /// things.
        /// </summary>
        public static double Convert(double value, ForgeTypeId currentUnitTypeId, ForgeTypeId desiredUnitTypeId) =>
            ConvertFromInternalUnits(ConvertToInternalUnits(value, currentUnitTypeId), desiredUnitTypeId);
    }

    public partial class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ForgeTypeId dataType, Guid guid, DefinitionGroup owner, bool visible, string description, bool userModifiable)
            : base(name, dataType)
        {
            GUID = guid; OwnerGroup = owner; Visible = visible; Description = description; UserModifiable = userModifiable;
        }
        public Guid GUID { get; }
        public DefinitionGroup OwnerGroup { get; }
        public bool Visible { get; }
        public string Description { get; }
        public bool UserModifiable { get; }
        public bool HideWhenNoValue { get; internal set; }
    }

    public partial class Definitions : IEnumerable<Definition>
    {
        private readonly List<Definition> items = new();
        private readonly DefinitionGroup group;
        internal Definitions(DefinitionGroup group) { this.group = group; }
        internal void Add(Definition d) => items.Add(d);
        public int Size => items.Count;
        public Definition this[string name] => items.FirstOrDefault(d => d.Name == name);
        public bool Contains(Definition d) => items.Contains(d);
        public IEnumerator<Definition> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, int id, string name) { File = file; Id = id; Name = name; Definitions = new Definitions(this); }
        internal DefinitionFile File { get; }
        internal int Id { get; }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public partial class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly List<DefinitionGroup> items = new();
        private readonly DefinitionFile file;
        internal DefinitionGroups(DefinitionFile file) { this.file = file; }
        internal void Add(DefinitionGroup g) => items.Add(g);
        public int Size => items.Count;
        public DefinitionGroup this[string name] => items.FirstOrDefault(g => g.Name == name);
        public IEnumerator<DefinitionGroup> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DefinitionFile
    {
        internal DefinitionFile(string filename)
        {
            Groups = new DefinitionGroups(this);
            var groupsById = new Dictionary<string, DefinitionGroup>();
            string[] paramColumns = null;
            foreach (var line in File.ReadAllLines(filename))
            {
                var cells = line.Split('\t');
                if (cells[0] == "*PARAM") paramColumns = cells;
                else if (cells[0] == "GROUP" && cells.Length >= 3)
                {
                    var g = new DefinitionGroup(this, int.Parse(cells[1], CultureInfo.InvariantCulture), cells[2]);
                    groupsById[cells[1]] = g;
                    Groups.Add(g);
                }
                else if (cells[0] == "PARAM" && paramColumns != null)
                {
                    string Col(string name, string fallback = "")
                    {
                        var i = Array.IndexOf(paramColumns, name);
                        return i >= 0 && i < cells.Length ? cells[i] : fallback;
                    }
                    if (!groupsById.TryGetValue(Col("GROUP"), out var group)) continue;
                    group.Definitions.Add(new ExternalDefinition(Col("NAME"), SpecTypeId.FromFileType(Col("DATATYPE")), Guid.Parse(Col("GUID")), group,
                        Col("VISIBLE", "1") == "1", Col("DESCRIPTION"), Col("USERMODIFIABLE", "1") == "1") { HideWhenNoValue = Col("HIDEWHENNOVALUE") == "1" });
                }
            }
        }
        public DefinitionGroups Groups { get; }

    }

    public abstract partial class Binding { }

    public abstract partial class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }

    public partial class InstanceBinding : ElementBinding
    {
        public InstanceBinding() : base(null) { }
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public partial class TypeBinding : ElementBinding
    {
        public TypeBinding() : base(null) { }
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    public abstract partial class BindingMap : IEnumerable
    {
        protected readonly List<(Definition definition, Binding binding)> items = new();
        internal Document Document { get; set; }
        public int Size => items.Count;
        private int IndexOf(Definition d) => items.FindIndex(x => Same(x.definition, d));
        private static bool Same(Definition a, Definition b) =>
            a == b || (a is ExternalDefinition ea && b is ExternalDefinition eb ? ea.GUID == eb.GUID : a?.Name == b?.Name && a is not ExternalDefinition && b is not ExternalDefinition);
        public bool Contains(Definition key) => IndexOf(key) >= 0;
        public Binding this[Definition key] { get { var i = IndexOf(key); return i >= 0 ? items[i].binding : null; } }
        public bool Insert(Definition key, Binding item) => Insert(key, item, GroupTypeId.Data);
        public bool Insert(Definition key, Binding item, ForgeTypeId groupTypeId)
        {
            if (Contains(key) || !Allowed(item)) return false;
            key.Group = groupTypeId;
            Set(-1, key, item);
            return true;
        }
        public bool ReInsert(Definition key, Binding item) => ReInsert(key, item, key.GetGroupTypeId());
        public bool ReInsert(Definition key, Binding item, ForgeTypeId groupTypeId)
        {
            if (!Allowed(item)) return false;
            var i = IndexOf(key);
            key.Group = groupTypeId;
            Set(i, key, item);
            return true;
        }
        public bool Remove(Definition key)
        {
            var i = IndexOf(key);
            if (i < 0) return false;
            var old = items[i];
            Document?.Record(() => items.Insert(i, old), null);
            items.RemoveAt(i);
            return true;
        }
        public void Clear() { foreach (var x in items.ToList()) Remove(x.definition); }
        private static bool Allowed(Binding item) => item is ElementBinding eb && eb.Categories.Size > 0 && eb.Categories.Cast<Category>().All(c => c.AllowsBoundParameters);

        private void Set(int index, Definition key, Binding item)
        {
            if (index >= 0)
            {
                var old = items[index];
                Document?.Record(() => items[index] = old, null);
                items[index] = (key, item);
            }
            else
            {
                Document?.Record(() => items.RemoveAll(x => x.definition == key), null);
                items.Add((key, item));
                if (key is ExternalDefinition e && Document != null && SharedParameterElement.Lookup(Document, e.GUID) == null)
                    new SharedParameterElement(Document, e);
            }
        }

        internal IEnumerable<Definition> DefinitionsFor(Category category, bool forType) =>
            items.Where(x => (forType ? x.binding is TypeBinding : x.binding is InstanceBinding) && ((ElementBinding)x.binding).Categories.Contains(category)).Select(x => x.definition);

        public DefinitionBindingMapIterator ForwardIterator() => new(items.ToList());
        public IEnumerator GetEnumerator() => items.Select(x => x.binding).ToList().GetEnumerator();
    }

    public partial class DefinitionBindingMap : BindingMap { }

    public partial class DefinitionBindingMapIterator : IEnumerator
    {
        private readonly List<(Definition definition, Binding binding)> items;
        private int index = -1;
        internal DefinitionBindingMapIterator(List<(Definition, Binding)> items) { this.items = items; }
        public Definition Key => items[index].definition;
        public object Current => items[index].binding;
        public bool MoveNext() => ++index < items.Count;
        public void Reset() => index = -1;
    }

    public partial class ParameterElement : Element
    {
        private readonly InternalDefinition definition;
        internal ParameterElement(Document document, Definition definition) : base(document, BuiltInCategory.INVALID, definition.Name)
        {
            this.definition = new InternalDefinition(definition.Name, BuiltInParameter.INVALID, definition.StorageType) { SharedGuid = (definition as ExternalDefinition)?.GUID };
        }
        public InternalDefinition GetDefinition() => definition;
    }

    public partial class SharedParameterElement : ParameterElement
    {
        public SharedParameterElement(Document document, ExternalDefinition definition) : base(document, definition) { GuidValue = definition.GUID; }
        public Guid GuidValue { get; }
        public static SharedParameterElement Lookup(Document document, Guid guid) => document.Elements.OfType<SharedParameterElement>().FirstOrDefault(e => e.GuidValue == guid);
        public static SharedParameterElement Create(Document document, ExternalDefinition definition) => Lookup(document, definition.GUID) ?? new SharedParameterElement(document, definition);
    }
}

// Stand-in for Autodesk Revit's API (document, elements, parameters, categories, transactions, collectors): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
using System.Collections;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { INVALID = -1, OST_Assemblies = -2000001, OST_Columns, OST_Conduit, OST_ConduitFitting, OST_DuctCurves, OST_DuctFitting, OST_DuctTerminal, OST_ElectricalFixtures, OST_Floors, OST_Levels, OST_MechanicalEquipment, OST_PipeAccessory, OST_PipeCurves, OST_PipeFitting, OST_PlumbingFixtures, OST_ProjectInformation, OST_Roofs, OST_TitleBlocks, OST_Walls, OST_Views, OST_Schedules, OST_Lines, OST_Sheets, OST_ImportObjectStyles, OST_PipingSystem, OST_DuctSystem }

    public enum BuiltInParameter { INVALID = -1, ALL_MODEL_INSTANCE_COMMENTS = -1000001, ALL_MODEL_MANUFACTURER = -1010108, ALL_MODEL_TYPE_COMMENTS, ALL_MODEL_URL, CONNECTOR_ANGLE, CONNECTOR_DIAMETER, CONNECTOR_RADIUS, CURVE_ELEM_LENGTH, ELEM_FAMILY_AND_TYPE_PARAM, FAMILY_CONTENT_PART_TYPE, RBS_CONDUIT_DIAMETER_PARAM, RBS_CONDUIT_OUTER_DIAM_PARAM, RBS_CONDUIT_STANDARD_PARAM, RBS_CURVE_DIAMETER_PARAM, RBS_CURVE_HEIGHT_PARAM, RBS_CURVE_WIDTH_PARAM, RBS_DUCT_SYSTEM_TYPE_PARAM, RBS_END_OFFSET_PARAM, RBS_PIPE_DIAMETER_PARAM, RBS_PIPE_OUTER_DIAMETER, RBS_PIPE_SEGMENT_DESCRIPTION_PARAM, RBS_PIPE_SYSTEM_TYPE_PARAM, RBS_PIPING_SYSTEM_TYPE_PARAM, RBS_REFERENCE_INSULATION_THICKNESS, RBS_START_OFFSET_PARAM, RBS_SYSTEM_CLASSIFICATION_PARAM, RBS_SYSTEM_NAME_PARAM, RBS_SYSTEM_TYPE_PARAM, VIEWPORT_ATTR_LABEL_TAG, VIEW_DISCIPLINE, ELEM_TYPE_PARAM, RBS_PIPE_SEGMENT_PARAM, RBS_START_LEVEL_PARAM }

    public enum StorageType { None, Integer, Double, String, ElementId }
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }
    public enum CategoryType { Model, Annotation, Internal }

    public partial class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInCategory category) : this((long)category) { }
        public ElementId(BuiltInParameter parameter) : this((long)parameter) { }
        public long Value { get; }
        [Obsolete("Use Value")] public int IntegerValue => (int)Value;
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public bool Equals(ElementId other) => other is not null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId other) => Value.CompareTo(other?.Value ?? long.MinValue);
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public static class NamingUtils
    {
        public static bool IsValidName(string name) => !string.IsNullOrEmpty(name) && name.IndexOfAny(@"\:{}[]|;<>?`~".ToCharArray()) < 0;
    }

    public partial class Element
    {
        internal List<Parameter> parameters = new();
        internal Dictionary<Guid, Entity> entities = new();
        private string name;
        private Location location;

        /// <summary>
        /// This constructor is public here and adds the element to the document at once; Revit's
        /// Element has no public constructor, and elements are made through the API's create
        /// methods.
        /// </summary>
        public Element(Document document, BuiltInCategory category = BuiltInCategory.INVALID, string name = "")
        {
            Document = document;
            this.name = name;
            if (category != BuiltInCategory.INVALID) Category = document?.Settings.Categories.get_Item(category);
            document?.AddElement(this);
        }

        internal void CopyFrom(Element source, string newName)
        {
            name = newName;
            parameters = source.parameters.Select(p => p.CopyTo(this)).ToList();
            entities = new Dictionary<Guid, Entity>(source.entities);
            Document?.AddElement(this);
        }

        public Document Document { get; }
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public virtual string Name
        {
            get => name;
            set
            {
                if (!NamingUtils.IsValidName(value)) throw new Autodesk.Revit.Exceptions.ArgumentException("Invalid name.");
                var old = name; Document?.Record(() => name = old, this); name = value;
            }
        }
        public Category Category { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        public ElementId AssemblyInstanceId { get; set; } = ElementId.InvalidElementId;
        public ElementId GroupId { get; set; } = ElementId.InvalidElementId;
        public bool Pinned { get; set; }
        public bool IsValidObject => Document == null || Document.ContainsElement(this);
        public Location Location
        {
            get => location;
            set { location = value; if (value != null) value.Owner = this; }
        }
        public virtual ElementId GetTypeId() => TypeId;
        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public virtual Element ChangeTypeId(ElementId typeId)
        {
            var old = TypeId; Document?.Record(() => TypeId = old, this); TypeId = typeId; return this;
        }
        public bool CanHaveTypeAssigned() => !(this is ElementType);
        /// <summary>
        /// The view argument is ignored, and the box comes only from the location's end points or
        /// point, or is null otherwise; Revit measures the element's geometry and uses the view
        /// when one is given.
        /// </summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => Location switch
        {
            LocationCurve lc => new BoundingBoxXYZ { Min = Min(lc.Curve.GetEndPoint(0), lc.Curve.GetEndPoint(1)), Max = Max(lc.Curve.GetEndPoint(0), lc.Curve.GetEndPoint(1)) },
            LocationPoint lp => new BoundingBoxXYZ { Min = lp.Point, Max = lp.Point },
            _ => null
        };
        private static XYZ Min(XYZ a, XYZ b) => new(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        private static XYZ Max(XYZ a, XYZ b) => new(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));

        public List<GeometryObject> Geometry { get; } = new();
        /// <summary>
        /// The options are ignored in this stub, while Revit uses them, for example for the level
        /// of detail.
        /// </summary>
        public virtual GeometryElement get_Geometry(Options options)
        {
            var items = Geometry.ToList();
            if (this is MEPCurve m && Location is LocationCurve lc && lc.Curve is Line axis)
                try { items.Add(new Solid(new Face[] { new CylindricalFace(this, axis, m.Diameter / 2) })); } catch (Exceptions.InvalidOperationException) { }
            return new GeometryElement(items);
        }

        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(p => p.Definition.Name == name);
        public Parameter get_Parameter(BuiltInParameter parameterId) => parameters.FirstOrDefault(p => p.Definition.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);
        public Parameter get_Parameter(Guid guid) => AllParameters().FirstOrDefault(p => p.IsShared && p.GUID == guid);
        public Parameter get_Parameter(Definition definition)
        {
            var guid = (definition as ExternalDefinition)?.GUID ?? (definition as InternalDefinition)?.SharedGuid;
            return AllParameters().FirstOrDefault(p => guid != null ? p.IsShared && p.GUID == guid : p.Definition == definition || (!p.IsShared && p.Definition.Name == definition?.Name));
        }

        private IEnumerable<Parameter> AllParameters()
        {
            if (Document != null && Category != null)
                foreach (var def in Document.ParameterBindings.DefinitionsFor(Category, this is ElementType))
                    if (!parameters.Any(p => p.Definition.Name == def.Name))
                        parameters.Add(new Parameter(this, def));
            return parameters;
        }

        public Parameter AddParameter(BuiltInParameter builtIn, object value, bool readOnly = false)
        {
            var p = new Parameter(this, new InternalDefinition(builtIn.ToString(), builtIn, StorageOf(value))) { IsReadOnly = readOnly };
            parameters.RemoveAll(x => x.Definition.BuiltInParameter == builtIn);
            parameters.Add(p);
            p.Store(value);
            return p;
        }

        public Parameter AddParameter(string name, object value, bool readOnly = false)
        {
            var p = new Parameter(this, new InternalDefinition(name, BuiltInParameter.INVALID, StorageOf(value))) { IsReadOnly = readOnly };
            parameters.RemoveAll(x => x.Definition.Name == name);
            parameters.Add(p);
            p.Store(value);
            return p;
        }

        private static StorageType StorageOf(object value) => value switch
        {
            string => StorageType.String, int or bool or Enum => StorageType.Integer, double => StorageType.Double,
            ElementId => StorageType.ElementId, _ => StorageType.None
        };

        public Entity GetEntity(Schema schema) => entities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();
        public void SetEntity(Entity entity)
        {
            var guid = entity.Schema.GUID;
            var had = entities.TryGetValue(guid, out var old);
            Document?.Record(() => { if (had) entities[guid] = old; else entities.Remove(guid); }, this);
            entities[guid] = entity.Copy();
        }
        public bool DeleteEntity(Schema schema)
        {
            if (!entities.TryGetValue(schema.GUID, out var old)) return false;
            Document?.Record(() => entities[schema.GUID] = old, this);
            return entities.Remove(schema.GUID);
        }

        /// <summary>Stand-in elements are made of no material.</summary>
        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) => new List<ElementId>();
        public double GetMaterialVolume(ElementId materialId) => 0;

        public ICollection<ElementId> GetDependentElements(ElementFilter filter) =>
            Document.Elements.Where(e => e != this && (e is FamilyInstance fi && fi.Host == this) && (filter == null || filter.PassesFilter(e))).Select(e => e.Id).ToList();

        public static ChangeType GetChangeTypeElementAddition() => ChangeType.Addition;
        public static ChangeType GetChangeTypeElementDeletion() => ChangeType.Deletion;
        public static ChangeType GetChangeTypeGeometry() => ChangeType.Geometry;

        public override string ToString() => $"{GetType().Name} {Id} {Name}";
    }

    public partial class ElementType : Element
    {
        public ElementType(Document document, BuiltInCategory category = BuiltInCategory.INVALID, string name = "") : base(document, category, name) { }
        public virtual string FamilyName { get; set; } = "";
        public System.Drawing.Bitmap GetPreviewImage(System.Drawing.Size size) => null;
    }

    public partial class ElementSet : IEnumerable
    {
        private readonly List<Element> items = new();
        public int Size => items.Count;
        public bool Insert(Element element) { if (items.Contains(element)) return false; items.Add(element); return true; }
        public bool Contains(Element element) => items.Contains(element);
        public void Clear() => items.Clear();
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class Category
    {
        internal Category(BuiltInCategory builtIn, string name, CategoryType type)
        {
            Id = new ElementId(builtIn); BuiltInCategory = builtIn; Name = name; CategoryType = type;
        }
        public ElementId Id { get; }
        public BuiltInCategory BuiltInCategory { get; }
        public string Name { get; }
        public CategoryType CategoryType { get; }
        public bool AllowsBoundParameters => CategoryType == CategoryType.Model || BuiltInCategory == BuiltInCategory.OST_ProjectInformation;
        public override string ToString() => Name;
    }

    public partial class CategoryNameMap : IEnumerable
    {
        /// <summary>
        /// The map is always empty in this stub, unlike Revit, where such a map holds named
        /// categories.
        /// </summary>
        public int Size => 0;
        public IEnumerator GetEnumerator() { yield break; }
    }

    public partial class Categories : IEnumerable
    {
        private readonly List<Category> items = new();
        internal Categories()
        {
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (bic == BuiltInCategory.INVALID) continue;
                // Names come from the enum name split where the case changes, so OST_PipeCurves
                // becomes "Pipe Curves", while Revit names that category "Pipes".
                var name = System.Text.RegularExpressions.Regex.Replace(bic.ToString().Substring(4), "(?<=[a-z])(?=[A-Z])", " ");
                var type = bic is BuiltInCategory.OST_Views or BuiltInCategory.OST_Schedules or BuiltInCategory.OST_Sheets or BuiltInCategory.OST_Lines
                    or BuiltInCategory.OST_Levels or BuiltInCategory.OST_ImportObjectStyles ? CategoryType.Annotation
                    : bic == BuiltInCategory.OST_ProjectInformation ? CategoryType.Internal : CategoryType.Model;
                items.Add(new Category(bic, name, type));
            }
        }
        public int Size => items.Count;
        public Category get_Item(BuiltInCategory category) => items.FirstOrDefault(c => c.BuiltInCategory == category);
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Category this[BuiltInCategory category] => get_Item(category);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class CategorySet : IEnumerable
    {
        private readonly List<Category> items = new();
        public int Size => items.Count;
        public bool Insert(Category category) { if (category == null || Contains(category)) return false; items.Add(category); return true; }
        public bool Contains(Category category) => category != null && items.Any(c => c.Id == category.Id);
        public void Clear() => items.Clear();
        public IEnumerator GetEnumerator() => items.ToList().GetEnumerator();
    }

    public partial class Settings
    {
        public Categories Categories { get; } = new();
    }

    public partial class Level : Element
    {
        public Level(Document document, double elevation, string name = "Level") : base(document, BuiltInCategory.OST_Levels, name) { Elevation = elevation; }
        public double Elevation { get; set; }
        public static Level Create(Document document, double elevation) => new(document, elevation);
    }

    public partial class ProjectInfo : Element
    {
        public ProjectInfo(Document document) : base(document, BuiltInCategory.OST_ProjectInformation, "Project Information") { }
    }

    public partial class Document
    {
        private readonly Dictionary<ElementId, Element> elements = new();
        private long nextId = 100000;
        internal readonly List<(Action undo, Element element)> undoLog = new();
        internal readonly HashSet<ElementId> added = new(), modified = new();
        internal readonly Dictionary<ElementId, Element> deleted = new();
        internal readonly List<FailureMessage> failures = new();

        public Document(ApplicationServices.Application application = null)
        {
            Application = application ?? new ApplicationServices.Application();
            ParameterBindings.Document = this;
            ProjectInformation = new ProjectInfo(this);
            ClearChanges();
        }

        public ApplicationServices.Application Application { get; }
        public string Title { get; set; } = "Project1";
        public string PathName { get; set; } = "";
        public bool IsFamilyDocument { get; set; }
        /// <summary>
        /// This is always false here, whereas Revit reports true for a document opened read-only.
        /// </summary>
        public bool IsReadOnly => false;
        public bool IsModifiable => OpenTransactions > 0;
        public bool IsValidObject => true;
        internal int OpenTransactions { get; set; }
        public Settings Settings { get; } = new();
        public BindingMap ParameterBindings { get; } = new DefinitionBindingMap();
        public ProjectInfo ProjectInformation { get; }
        public View ActiveView { get; set; }
        public DisplayUnit DisplayUnitSystem { get; set; } = DisplayUnit.METRIC;
        public Creation.Document Create => new(this);

        internal IEnumerable<Element> Elements => elements.Values.ToList();
        internal int ElementsVersion { get; private set; }
        internal bool ContainsElement(Element e) => e.Id != ElementId.InvalidElementId && elements.TryGetValue(e.Id, out var x) && x == e;

        internal void AddElement(Element element)
        {
            element.Id = new ElementId(nextId++);
            elements[element.Id] = element;
            ElementsVersion++;
            added.Add(element.Id);
            Record(() => elements.Remove(element.Id), null);
        }

        internal void Record(Action undo, Element changed)
        {
            if (OpenTransactions > 0) undoLog.Add((undo, changed));
            if (changed != null && changed.Id != ElementId.InvalidElementId && !added.Contains(changed.Id)) modified.Add(changed.Id);
        }

        internal void UndoTo(int mark)
        {
            for (int i = undoLog.Count - 1; i >= mark; i--) undoLog[i].undo();
            undoLog.RemoveRange(mark, undoLog.Count - mark);
        }

        internal void ClearChanges() { added.Clear(); deleted.Clear(); modified.Clear(); }
        public void PostFailure(FailureMessage message) => failures.Add(message);

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id, out var e) ? e : null;
        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);

        public ICollection<ElementId> Delete(ElementId elementId)
        {
            var element = GetElement(elementId) ?? throw new Exceptions.ArgumentException("The element does not exist in the document.");
            var removed = new List<ElementId> { elementId };
            // Only family instances hosted by the element are deleted with it, whereas Revit also
            // removes other dependent elements such as tags and dimensions.
            removed.AddRange(elements.Values.Where(e => e is FamilyInstance fi && fi.Host == element).Select(e => e.Id));
            foreach (var id in removed.ToList())
            {
                var e = elements[id];
                if (e is MEPCurve or FamilyInstance)
                    foreach (var c in ConnectorsOf(e)) foreach (var other in c.AllRefs.Cast<Connector>().ToList()) c.DisconnectFrom(other);
                elements.Remove(id);
                ElementsVersion++;
                deleted[id] = e;
                Record(() => elements[id] = e, null);
            }
            return removed;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds) => elementIds.ToList().Where(id => elements.ContainsKey(id)).SelectMany(Delete).ToList();

        private static IEnumerable<Connector> ConnectorsOf(Element e) =>
            (e is MEPCurve m ? m.ConnectorManager : (e as FamilyInstance)?.MEPModel?.ConnectorManager)?.Connectors.Cast<Connector>() ?? Enumerable.Empty<Connector>();

        /// <summary>
        /// This does nothing in this stub, while Revit's Regenerate updates the model's geometry
        /// and dependent data.
        /// </summary>
        public void Regenerate() { }

        public Document EditFamily(Family family)
        {
            // Only a family document is refused here; Revit also throws when the document is
            // modifiable, that is, while a transaction is open.
            if (IsFamilyDocument) throw new Exceptions.InvalidOperationException("A family document cannot edit families here.");
            return new Document(Application) { IsFamilyDocument = true, Title = family.Name, FamilyManager = new FamilyManager(family) };
        }
        public FamilyManager FamilyManager { get; private init; }
        public override int GetHashCode() => base.GetHashCode();
        public override bool Equals(object obj) => ReferenceEquals(this, obj);
    }

    public enum DisplayUnit { IMPERIAL, METRIC }

    public partial class Definition
    {
        protected Definition(string name, ForgeTypeId dataType) { Name = name; DataType = dataType ?? new ForgeTypeId(""); }
        public string Name { get; }
        internal ForgeTypeId DataType { get; }
        internal virtual BuiltInParameter BuiltInParameter => BuiltInParameter.INVALID;
        internal ForgeTypeId Group { get; set; } = GroupTypeId.Data;
        public ForgeTypeId GetGroupTypeId() => Group;
        internal virtual StorageType StorageType => SpecTypeId.StorageOf(DataType);
    }

    public partial class InternalDefinition : Definition
    {
        private readonly BuiltInParameter builtIn;
        private readonly StorageType storage;
        public InternalDefinition(string name, BuiltInParameter builtIn, StorageType storage) : base(name, null) { this.builtIn = builtIn; this.storage = storage; }
        internal override BuiltInParameter BuiltInParameter => builtIn;
        internal override StorageType StorageType => storage;
        public ElementId Id => new(builtIn);
        internal Guid? SharedGuid { get; init; }
    }

    public partial class Parameter
    {
        private object stored;
        private object value => Computed != null ? Computed() : stored;
        internal Func<object> Computed { get; set; }

        internal Parameter(Element element, Definition definition) { Element = element; Definition = definition; }
        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType => Definition.StorageType;
        public bool IsReadOnly { get; internal set; }
        public bool HasValue => value != null;
        public bool IsShared => Definition is ExternalDefinition;
        public Guid GUID => (Definition as ExternalDefinition)?.GUID ?? throw new Exceptions.InvalidOperationException("The parameter is not shared.");
        public ElementId Id => Definition is ExternalDefinition e ? new ElementId(Math.Abs(e.GUID.GetHashCode())) : new ElementId(Definition.BuiltInParameter);
        internal Parameter CopyTo(Element element) => new(element, Definition) { IsReadOnly = IsReadOnly, stored = stored };
        public ForgeTypeId GetUnitTypeId() => SpecTypeId.DefaultUnitOf(Definition.DataType);

        internal void Store(object v)
        {
            var old = stored;
            Element.Document?.Record(() => stored = old, Element);
            stored = v switch { bool b => b ? 1 : 0, Enum e => Convert.ToInt32(e), _ => v };
        }

        private bool SetChecked(object v, StorageType type)
        {
            if (IsReadOnly) throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            if (StorageType != type) return false;
            Store(v);
            return true;
        }

        public bool Set(string v) => SetChecked(v, StorageType.String);
        public bool Set(double v) => SetChecked(v, StorageType.Double);
        public bool Set(int v) => SetChecked(v, StorageType.Integer);
        public bool Set(ElementId v) => SetChecked(v, StorageType.ElementId);

        public string AsString() => StorageType == StorageType.String ? value as string : null;
        public double AsDouble() => value is double d ? d : 0;
        public int AsInteger() => value is int i ? i : 0;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
        /// <summary>
        /// Doubles in feet are always shown in millimetres with up to three decimals, whatever the
        /// document's units, while Revit formats values by the project's unit settings.
        /// </summary>
        public string AsValueString() => StorageType switch
        {
            StorageType.String => value as string,
            StorageType.Integer => value == null ? null : AsInteger().ToString(),
            StorageType.ElementId => Element.Document?.GetElement(AsElementId())?.Name ?? (value == null ? null : ""),
            StorageType.Double => value == null ? null : UnitUtils.ConvertFromInternalUnits(AsDouble(), DisplayUnit()).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + Symbol(),
            _ => null
        };
        private ForgeTypeId DisplayUnit() => GetUnitTypeId() == UnitTypeId.Feet ? UnitTypeId.Millimeters : GetUnitTypeId();
        private string Symbol() => DisplayUnit() == UnitTypeId.Millimeters ? " mm" : DisplayUnit() == UnitTypeId.Degrees ? "°" : "";
        public override string ToString() => $"{Definition.Name}={value}";
    }

    public partial class Transaction : IDisposable
    {
        private readonly Document document;
        private int mark;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions options = new();

        public Transaction(Document document, string name = "") { this.document = document; Name = name; }
        public string Name { get; private set; }
        public bool IsValidObject => true;
        public string GetName() => Name;
        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Start()
        {
            // There is no name check and no guard against a second open transaction, and the
            // OpenTransactions count lets transactions nest, whereas Revit throws when a
            // transaction starts with no name or while another is open in the document.
            if (status == TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has already been started.");
            mark = document.undoLog.Count;
            if (document.OpenTransactions == 0) document.ClearChanges();
            document.OpenTransactions++;
            return status = TransactionStatus.Started;
        }
        public TransactionStatus Commit() => Commit(options);
        public TransactionStatus Commit(FailureHandlingOptions failureHandling)
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            if (document.OpenTransactions == 1) UpdaterRegistry.RunUpdaters(document);
            if (document.failures.Count > 0 && failureHandling.Preprocessor?.PreprocessFailures(new FailuresAccessor(document)) == FailureProcessingResult.ProceedWithRollBack)
                return RollBack(failureHandling);
            document.failures.Clear();
            document.OpenTransactions--;
            status = TransactionStatus.Committed;
            if (document.OpenTransactions == 0)
            {
                TransactionGroup.Keep(document, document.undoLog);
                document.undoLog.Clear();
                document.Application.RaiseDocumentChanged(new Events.DocumentChangedEventArgs(document, document.added.ToList(), document.deleted.Keys.ToList(), document.modified.ToList()));
            }
            return status;
        }
        public TransactionStatus RollBack() => RollBack(options);
        public TransactionStatus RollBack(FailureHandlingOptions failureHandling)
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            document.UndoTo(mark);
            document.failures.Clear();
            document.OpenTransactions--;
            return status = TransactionStatus.RolledBack;
        }
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status != TransactionStatus.Uninitialized;
        public bool HasEnded() => status is TransactionStatus.Committed or TransactionStatus.RolledBack;
        public FailureHandlingOptions GetFailureHandlingOptions() => options;
        public void SetFailureHandlingOptions(FailureHandlingOptions o) => options = o;
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    public partial class SubTransaction : IDisposable
    {
        private readonly Document document;
        private int mark;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        public SubTransaction(Document document) { this.document = document; }
        /// <summary>
        /// A sub-transaction starts here even with no open Transaction, unlike Revit, which throws
        /// in that case.
        /// </summary>
        public TransactionStatus Start() { mark = document.undoLog.Count; return status = TransactionStatus.Started; }
        public TransactionStatus Commit() => status = TransactionStatus.Committed;
        public TransactionStatus RollBack() { document.UndoTo(mark); return status = TransactionStatus.RolledBack; }
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status != TransactionStatus.Uninitialized;
        public bool HasEnded() => status is TransactionStatus.Committed or TransactionStatus.RolledBack;
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    public partial class TransactionGroup : IDisposable
    {
        private readonly Document document;
        private readonly List<(Action, Element)> kept = new();
        private TransactionStatus status = TransactionStatus.Uninitialized;
        public TransactionGroup(Document document, string name = "") { this.document = document; Name = name; }
        public string Name { get; }
        public bool IsValidObject => true;
        public TransactionStatus Start() { kept.Clear(); groups.Add(this); return status = TransactionStatus.Started; }
        /// <summary>
        /// The name is ignored and Name keeps the constructor's value, while Revit's Start(name)
        /// gives the group that name.
        /// </summary>
        public TransactionStatus Start(string name) => Start();
        public TransactionStatus Commit() { groups.Remove(this); return status = TransactionStatus.Committed; }
        public TransactionStatus Assimilate() => Commit();
        public TransactionStatus RollBack()
        {
            groups.Remove(this);
            for (int i = kept.Count - 1; i >= 0; i--) kept[i].Item1();
            return status = TransactionStatus.RolledBack;
        }
        public TransactionStatus GetStatus() => status;
        public bool HasStarted() => status != TransactionStatus.Uninitialized;
        public bool HasEnded() => status is TransactionStatus.Committed or TransactionStatus.RolledBack;
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
        [ThreadStatic] private static List<TransactionGroup> groupsField;
        private static List<TransactionGroup> groups => groupsField ??= new();
        internal static void Keep(Document doc, IEnumerable<(Action, Element)> log)
        {
            foreach (var g in groups.Where(g => g.document == doc)) g.kept.AddRange(log);
        }
    }

    public partial class FailureHandlingOptions
    {
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
        /// <summary>
        /// The flag is ignored, because a rollback here always clears the posted failures.
        /// </summary>
        public FailureHandlingOptions SetClearAfterRollback(bool clear) => this;
        internal IFailuresPreprocessor Preprocessor { get; private set; }
    }

    public partial interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack, WaitForUserInput }
    public enum FailureSeverity { None, Warning, Error }

    public partial class FailureMessage
    {
        public FailureMessage(FailureDefinitionId id) { Id = id; }
        internal FailureDefinitionId Id { get; }
    }

    public partial class FailureMessageAccessor
    {
        internal FailureMessageAccessor(FailureMessage message) { Message = message; }
        internal FailureMessage Message { get; }
        public FailureDefinitionId GetFailureDefinitionId() => Message.Id;
        /// <summary>
        /// Every message is a warning with empty text here, while Revit reports each message's own
        /// severity and description.
        /// </summary>
        public FailureSeverity GetSeverity() => FailureSeverity.Warning;
        public string GetDescriptionText() => "";
    }

    public partial class FailuresAccessor
    {
        private readonly Document document;
        internal FailuresAccessor(Document document) { this.document = document; }
        public IList<FailureMessageAccessor> GetFailureMessages() => document.failures.Select(f => new FailureMessageAccessor(f)).ToList();
        public void DeleteWarning(FailureMessageAccessor failure) => document.failures.Remove(failure.Message);
        /// <summary>
        /// This returns fresh options and ignores options that are set, so a preprocessor cannot
        /// change failure handling through the accessor as it can in Revit.
        /// </summary>
        public FailureHandlingOptions GetFailureHandlingOptions() => new();
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { }
        public void ResolveFailure(FailureMessageAccessor failure) => document.failures.Remove(failure.Message);
        public FailureSeverity GetSeverity() => document.failures.Count > 0 ? FailureSeverity.Warning : FailureSeverity.None;
        public Document GetDocument() => document;
    }
}

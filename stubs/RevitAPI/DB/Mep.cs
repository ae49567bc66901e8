// Stand-in for Autodesk Revit's API (families, instances, MEP curves, connectors, systems): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
using System.Collections;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public enum PartType { Undefined, Elbow, Tee, Transition, Cross, Cap, TapPerpendicular, TapAdjustable, Offset, Union = 13, PipeMechanicalCoupling, MultiPort }
    /// <summary>
    /// Only three domains exist in this stub. Revit's Domain also has DomainUndefined and
    /// DomainElectrical.
    /// </summary>
    public enum Domain { DomainHvac, DomainPiping, DomainCableTrayConduit }
    /// <summary>
    /// Only End is defined here. Revit's ConnectorType also has other values, such as Curve,
    /// Physical and Logical.
    /// </summary>
    public enum ConnectorType { End = 1 }
    public enum ConnectorProfileType { Round, Rectangular, Oval }

    public partial class Connector
    {
        private readonly Func<Transform> frame;
        private readonly HashSet<Connector> refs = new();
        private double radius, width, height;

        internal Connector(ConnectorManager manager, int id, Func<Transform> frame, Domain domain, ConnectorProfileType shape, double size)
        {
            ConnectorManager = manager; Id = id; this.frame = frame; Domain = domain; Shape = shape; radius = size / 2; width = height = size;
        }
        public int Id { get; }
        public ConnectorManager ConnectorManager { get; }
        public Element Owner => ConnectorManager.Owner;
        public bool IsValidObject => Owner.IsValidObject;
        public ConnectorType ConnectorType { get; set; } = ConnectorType.End;
        public Domain Domain { get; }
        public ConnectorProfileType Shape { get; }
        public string Description { get; set; } = "";
        public double Angle { get; set; }
        public Transform CoordinateSystem => frame();
        public XYZ Origin
        {
            get => frame().Origin;
            set
            {
                if (Owner is MEPCurve curve) curve.MoveEnd(Id, value);
                else throw new Exceptions.InvalidOperationException("The connector of a family instance is moved with its instance.");
            }
        }
        public double Radius
        {
            get => Owner is MEPCurve c && Shape == ConnectorProfileType.Round ? c.Diameter / 2 : radius;
            set { if (Owner is MEPCurve c) c.SetSize(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, value * 2); else radius = value; }
        }
        public double Width
        {
            get => Owner is MEPCurve c && Shape != ConnectorProfileType.Round ? c.Width : width;
            set { if (Owner is MEPCurve c) c.SetSize(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, value); else width = value; }
        }
        public double Height
        {
            get => Owner is MEPCurve c && Shape != ConnectorProfileType.Round ? c.Height : height;
            set { if (Owner is MEPCurve c) c.SetSize(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, value); else height = value; }
        }
        public bool IsConnected => refs.Count > 0;
        public ConnectorSet AllRefs { get { var s = new ConnectorSet(); foreach (var c in refs) s.Insert(c); return s; } }
        public MEPConnectorInfo GetMEPConnectorInfo() => new MEPFamilyConnectorInfo(this);

        public void ConnectTo(Connector other)
        {
            if (other == null || other == this) throw new Exceptions.ArgumentException("A connector cannot connect to itself.");
            if (refs.Contains(other)) throw new Exceptions.InvalidOperationException("The connectors are already connected.");
            if (Domain != other.Domain) throw new Exceptions.InvalidOperationException("The connectors are of different domains.");
            refs.Add(other); other.refs.Add(this);
            Owner.Document?.Record(() => { refs.Remove(other); other.refs.Remove(this); }, Owner);
        }

        public void DisconnectFrom(Connector other)
        {
            if (!refs.Remove(other)) throw new Exceptions.InvalidOperationException("The connectors are not connected.");
            other.refs.Remove(this);
            Owner.Document?.Record(() => { refs.Add(other); other.refs.Add(this); }, Owner);
        }

        internal static Transform Frame(XYZ origin, XYZ zAxis)
        {
            var z = zAxis.Normalize();
            var x = Math.Abs(z.Z) < 0.9 ? XYZ.BasisZ.CrossProduct(z).Normalize() : XYZ.BasisY.CrossProduct(z).Normalize();
            var t = Transform.Identity;
            t.Origin = origin; t.BasisZ = z; t.BasisX = x; t.BasisY = z.CrossProduct(x);
            return t;
        }
        public override string ToString() => $"Connector {Id} of {Owner.Id} at {Origin}";
    }

    public abstract partial class MEPConnectorInfo
    {
    }

    public partial class MEPFamilyConnectorInfo : MEPConnectorInfo
    {
        private readonly Connector connector;
        internal MEPFamilyConnectorInfo(Connector connector) { this.connector = connector; }
        public ElementId GetAssociateFamilyParameterId(ElementId connectorParameterId) =>
            connector.Owner is FamilyInstance fi && fi.Symbol?.Family?.ConnectorParameters.TryGetValue((connector.Id, connectorParameterId), out var id) == true ? id : ElementId.InvalidElementId;
    }

    public partial class ConnectorSet : IEnumerable<Connector>
    {
        private readonly List<Connector> items = new();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public void Insert(Connector c) { if (!items.Contains(c)) items.Add(c); }
        public bool Contains(Connector c) => items.Contains(c);
        public IEnumerator<Connector> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public ConnectorSetIterator ForwardIterator() => new(items);
    }

    public partial class ConnectorSetIterator : IEnumerator
    {
        private readonly List<Connector> items;
        private int index = -1;
        internal ConnectorSetIterator(List<Connector> items) { this.items = items; }
        public object Current => items[index];
        public bool MoveNext() => ++index < items.Count;
        public void Reset() => index = -1;
    }

    public partial class ConnectorManager
    {
        private readonly List<Connector> connectors = new();
        internal ConnectorManager(Element owner) { Owner = owner; }
        public Element Owner { get; }
        public ConnectorSet Connectors { get { var s = new ConnectorSet(); foreach (var c in connectors) s.Insert(c); return s; } }
        public ConnectorSet UnusedConnectors { get { var s = new ConnectorSet(); foreach (var c in connectors.Where(c => !c.IsConnected)) s.Insert(c); return s; } }
        public Connector Lookup(int index) => connectors.FirstOrDefault(c => c.Id == index) ?? throw new Exceptions.ArgumentException("No connector with this index.");

        internal Connector Add(Func<Transform> frame, Domain domain, ConnectorProfileType shape, double size)
        {
            var c = new Connector(this, connectors.Count, frame, domain, shape, size);
            connectors.Add(c);
            return c;
        }

        public Connector AddConnector(XYZ origin, XYZ direction, Domain domain, double size, ConnectorProfileType shape = ConnectorProfileType.Round)
        {
            var fi = (FamilyInstance)Owner;
            var local = Connector.Frame(origin, direction);
            return Add(() => fi.GetTransform().Multiply(local), domain, shape, size);
        }
    }

    public partial class Family : Element
    {
        internal readonly Dictionary<(int, ElementId), ElementId> ConnectorParameters = new();

        public Family(Document document, string name, BuiltInCategory category, PartType partType = PartType.Undefined) : base(document, BuiltInCategory.INVALID, name)
        {
            FamilyCategory = document.Settings.Categories.get_Item(category);
            AddParameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE, (int)partType);
        }
        public Category FamilyCategory { get; }
        public ElementId FamilyCategoryId => FamilyCategory.Id;
        public List<string> SizeTableNames { get; } = new();
        /// <summary>
        /// Always false in this stub. In Revit this is true for an in-place family.
        /// </summary>
        public bool IsInPlace => false;
        public ISet<ElementId> GetFamilySymbolIds() => new SortedSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }

    public partial class FamilyParameter
    {
        internal FamilyParameter(Parameter source) { Definition = source.Definition; }
        public Definition Definition { get; }
        public StorageType StorageType => Definition.StorageType;
    }

    public partial class FamilyManager
    {
        private readonly Family family;
        internal FamilyManager(Family family) { this.family = family; }
        public FamilyParameter get_Parameter(string name) => family.LookupParameter(name) is Parameter p ? new FamilyParameter(p) : null;
    }

    public partial class FamilySizeTableManager
    {
        private readonly Family family;
        private FamilySizeTableManager(Family family) { this.family = family; }
        public static FamilySizeTableManager GetFamilySizeTableManager(Document document, ElementId familyId) =>
            document.GetElement(familyId) is Family f ? new FamilySizeTableManager(f) : null;
        public ICollection<string> GetAllSizeTableNames() => family.SizeTableNames.ToList();
    }

    public partial class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family, string name) : base(family.Document, family.FamilyCategory.BuiltInCategory, name) { Family = family; }
        public Family Family { get; }
        public override string FamilyName { get => Family.Name; set { } }
        public bool IsActive { get; private set; }
        public void Activate() => IsActive = true;
    }

    public abstract partial class Instance : Element
    {
        protected Instance(Document document, BuiltInCategory category, string name) : base(document, category, name) { }
        public abstract Transform GetTransform();
        public Transform GetTotalTransform() => GetTransform();
    }

    public partial class MEPModel
    {
        internal MEPModel(FamilyInstance owner) { ConnectorManager = new ConnectorManager(owner); }
        public ConnectorManager ConnectorManager { get; }
    }

    public partial class MechanicalFitting : MEPModel
    {
        private readonly FamilyInstance owner;
        internal MechanicalFitting(FamilyInstance owner) : base(owner) { this.owner = owner; }
        public PartType PartType => (PartType)(owner.Symbol?.Family?.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE)?.AsInteger() ?? 0);
    }

    public partial class FamilyInstance : Instance
    {
        private Transform transform;
        private FamilySymbol symbol;

        public FamilyInstance(FamilySymbol symbol, XYZ origin, Element host = null, Structure.StructuralType structuralType = Structure.StructuralType.NonStructural)
            : base(symbol.Document, symbol.Family.FamilyCategory.BuiltInCategory, symbol.Name)
        {
            this.symbol = symbol; Host = host; StructuralType = structuralType;
            TypeId = symbol.Id;
            transform = Transform.CreateTranslation(origin);
            Location = new LocationPoint(origin);
            var cat = symbol.Family.FamilyCategory.BuiltInCategory;
            MEPModel = cat is BuiltInCategory.OST_PipeFitting or BuiltInCategory.OST_DuctFitting or BuiltInCategory.OST_ConduitFitting ? new MechanicalFitting(this) : new MEPModel(this);
            if (host != null) LevelId = host.LevelId;
        }

        public FamilySymbol Symbol
        {
            get => symbol;
            set => ChangeTypeId(value.Id);
        }
        public override Element ChangeTypeId(ElementId typeId)
        {
            var old = symbol; Document.Record(() => symbol = old, this);
            symbol = (FamilySymbol)Document.GetElement(typeId);
            return base.ChangeTypeId(typeId);
        }
        public override string Name { get => symbol?.Name ?? base.Name; set => base.Name = value; }
        public Element Host { get; set; }
        public Reference HostFace { get; set; }
        public MEPModel MEPModel { get; }
        public Structure.StructuralType StructuralType { get; }
        public FamilyInstance SuperComponent { get; set; }
        public ICollection<ElementId> GetSubComponentIds() => Document.Elements.OfType<FamilyInstance>().Where(f => f.SuperComponent == this).Select(f => f.Id).ToList();
        public override Transform GetTransform() => new(transform);

        internal void Transformed(Transform t)
        {
            var old = transform; Document.Record(() => transform = old, this);
            transform = t.Multiply(transform);
            if (Location is LocationPoint lp && !lp.Point.IsAlmostEqualTo(transform.Origin)) lp.Point = transform.Origin;
        }
        internal void CopiedFrom() { }
    }

    public abstract partial class MEPCurve : Element
    {
        private readonly Domain domain;
        protected MEPCurve(Document document, BuiltInCategory category, Domain domain, ElementId typeId, ElementId levelId, XYZ start, XYZ end, ConnectorProfileType shape)
            : base(document, category)
        {
            this.domain = domain;
            TypeId = typeId; LevelId = levelId;
            Location = new LocationCurve(Line.CreateBound(start, end));
            CopiedFrom(shape);
            AddParameter(BuiltInParameter.ELEM_TYPE_PARAM, typeId);
            AddParameter(BuiltInParameter.RBS_START_LEVEL_PARAM, levelId);
            AddParameter(BuiltInParameter.CURVE_ELEM_LENGTH, 0.0, true);
            Derive();
        }
        private ConnectorProfileType shape;
        internal void CopiedFrom(ConnectorProfileType? newShape = null)
        {
            shape = newShape ?? shape;
            Derive();
            ConnectorManager = new ConnectorManager(this);
            ConnectorManager.Add(() => Connector.Frame(Curve.GetEndPoint(0), Curve.GetEndPoint(0) - Curve.GetEndPoint(1)), domain, shape, 0);
            ConnectorManager.Add(() => Connector.Frame(Curve.GetEndPoint(1), Curve.GetEndPoint(1) - Curve.GetEndPoint(0)), domain, shape, 0);
        }
        private Curve Curve => ((LocationCurve)Location).Curve;

        /// <summary>
        /// Binds the parameters that Revit works out from the curve's geometry and size (those this curve has) to this curve.
        /// </summary>
        private protected void Derive()
        {
            void Bind(BuiltInParameter parameter, Func<object> value) { if (get_Parameter(parameter) is Parameter p) p.Computed = value; }
            Bind(BuiltInParameter.CURVE_ELEM_LENGTH, () => Curve.Length);
            Bind(BuiltInParameter.RBS_START_OFFSET_PARAM, () => Curve.GetEndPoint(0).Z - (ReferenceLevel?.Elevation ?? 0));
            Bind(BuiltInParameter.RBS_END_OFFSET_PARAM, () => Curve.GetEndPoint(1).Z - (ReferenceLevel?.Elevation ?? 0));
            Bind(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER, () => Diameter);
        }
        public ConnectorManager ConnectorManager { get; private set; }
        public override string Name { get => Document.GetElement(GetTypeId())?.Name ?? ""; set { } }
        public Level ReferenceLevel
        {
            get => Document.GetElement(LevelId) as Level;
            set { LevelId = value.Id; get_Parameter(BuiltInParameter.RBS_START_LEVEL_PARAM).Store(value.Id); }
        }
        public virtual double Diameter
        {
            get => (get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM) ?? get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM) ?? get_Parameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM))?.AsDouble()
                ?? throw new Exceptions.InvalidOperationException("The curve is not round.");
        }
        public double Width => get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.AsDouble() ?? throw new Exceptions.InvalidOperationException("The curve is round.");
        public double Height => get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.AsDouble() ?? throw new Exceptions.InvalidOperationException("The curve is round.");

        internal void SetSize(BuiltInParameter parameter, double value)
        {
            var p = get_Parameter(parameter) ?? (parameter == BuiltInParameter.RBS_CURVE_DIAMETER_PARAM
                ? get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM) ?? get_Parameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM) : null);
            p?.Store(value);
        }

        internal void MoveEnd(int index, XYZ point)
        {
            var lc = (LocationCurve)Location;
            lc.Curve = index == 0 ? Line.CreateBound(point, lc.Curve.GetEndPoint(1)) : Line.CreateBound(lc.Curve.GetEndPoint(0), point);
        }
    }

    public partial class MEPCurveType : ElementType
    {
        public MEPCurveType(Document document, BuiltInCategory category, string name) : base(document, category, name) { }
        public RoutingPreferenceManager RoutingPreferenceManager { get; } = new();
        public ConnectorProfileType Shape { get; set; } = ConnectorProfileType.Round;
    }

    public partial class Segment : ElementType
    {
        public Segment(Document document, string name) : base(document, BuiltInCategory.INVALID, name) { }
        public string Description { get; set; } = "";
        private readonly List<MEPSize> sizes = new();
        public ICollection<MEPSize> GetSizes() => sizes.OrderBy(s => s.NominalDiameter).ToList();
        public void AddSize(MEPSize size) { sizes.RemoveAll(s => Math.Abs(s.NominalDiameter - size.NominalDiameter) < 1e-9); sizes.Add(size); }
    }

    public partial class MEPSize
    {
        public MEPSize(double nominalDiameter, double innerDiameter, double outerDiameter, bool usedInSizeLists, bool usedInSizing)
        {
            NominalDiameter = nominalDiameter; InnerDiameter = innerDiameter; OuterDiameter = outerDiameter; UsedInSizeLists = usedInSizeLists; UsedInSizing = usedInSizing;
        }
        public double NominalDiameter { get; }
        public double InnerDiameter { get; }
        public double OuterDiameter { get; }
        public bool UsedInSizeLists { get; }
        public bool UsedInSizing { get; }
    }

    public partial class MEPSystem : Element
    {
        public MEPSystem(Document document, BuiltInCategory category, string name) : base(document, category, name) { }
    }

    public partial class MEPSystemType : ElementType
    {
        public MEPSystemType(Document document, BuiltInCategory category, string name) : base(document, category, name) { }
        public MEPSystemClassification SystemClassification { get; set; } = MEPSystemClassification.OtherPipe;
        public Color LineColor { get; set; } = new(0, 0, 0);
        public int LineWeight { get; set; } = 1;
        public ElementId LinePatternId { get; set; } = ElementId.InvalidElementId;
    }

    /// <summary>
    /// Only OtherPipe exists in this stub. Revit's MEPSystemClassification also has other values,
    /// such as SupplyAir, ReturnAir, Sanitary and DomesticHotWater.
    /// </summary>
    public enum MEPSystemClassification { OtherPipe }

    public enum RoutingPreferenceRuleGroupType { Undefined = -1, Segments, Elbows, Junctions, Crosses, Transitions, Unions, MechanicalJoints, Caps }

    public abstract partial class RoutingCriterionBase { }

    public partial class PrimarySizeCriterion : RoutingCriterionBase
    {
        public PrimarySizeCriterion(double minimumSize, double maximumSize) { MinimumSize = minimumSize; MaximumSize = maximumSize; }
        public double MinimumSize { get; set; }
        public double MaximumSize { get; set; }
        public static PrimarySizeCriterion All() => new(0, double.MaxValue);
    }

    public partial class RoutingPreferenceRule
    {
        private readonly List<RoutingCriterionBase> criteria = new();
        public RoutingPreferenceRule(ElementId partId, string description) { MEPPartId = partId; Description = description; }
        public ElementId MEPPartId { get; }
        public string Description { get; }
        public void AddCriterion(RoutingCriterionBase criterion) => criteria.Add(criterion);
        public RoutingCriterionBase GetCriterion(int index) => criteria[index];
    }

    public partial class RoutingPreferenceManager
    {
        private readonly Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>> rules = new();
        private List<RoutingPreferenceRule> Group(RoutingPreferenceRuleGroupType g) => rules.TryGetValue(g, out var l) ? l : rules[g] = new();
        public int GetNumberOfRules(RoutingPreferenceRuleGroupType group) => Group(group).Count;
        public RoutingPreferenceRule GetRule(RoutingPreferenceRuleGroupType group, int index) => Group(group)[index];
        public void AddRule(RoutingPreferenceRuleGroupType group, RoutingPreferenceRule rule) => Group(group).Add(rule);
        public void AddRule(RoutingPreferenceRuleGroupType group, RoutingPreferenceRule rule, int index) => Group(group).Insert(index, rule);
    }
}

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>
    /// Only NonStructural exists in this stub. Revit's StructuralType also has values such as Beam,
    /// Brace, Column and Footing.
    /// </summary>
    public enum StructuralType { NonStructural }
}

namespace Autodesk.Revit.DB.Plumbing
{
    /// <summary>
    /// Only two values exist in this stub. Revit's PipeSystemType also has other values, such as
    /// SupplyHydronic, ReturnHydronic, Sanitary and DomesticColdWater.
    /// </summary>
    public enum PipeSystemType { UndefinedSystemType, OtherPipe }

    public partial class PipeType : MEPCurveType
    {
        public PipeType(Document document, string name) : base(document, BuiltInCategory.OST_PipeCurves, name) { }
    }

    public partial class PipeSegment : Segment
    {
        public PipeSegment(Document document, string name) : base(document, name) { }
    }

    public partial class PipingSystemType : MEPSystemType
    {
        public PipingSystemType(Document document, string name, PipeSystemType classification = PipeSystemType.OtherPipe) : base(document, BuiltInCategory.OST_PipingSystem, name)
        { SystemClassification = classification; }
        public new PipeSystemType SystemClassification { get; set; }
    }

    public partial class Pipe : MEPCurve
    {
        internal const double DefaultDiameter = 50 / 304.8;

        private Pipe(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ start, XYZ end)
            : base(document, BuiltInCategory.OST_PipeCurves, Domain.DomainPiping, pipeTypeId, levelId, start, end, ConnectorProfileType.Round)
        {
            AddParameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, DefaultDiameter);
            AddParameter(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER, 0.0, true);
            AddParameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM, systemTypeId);
            AddParameter(BuiltInParameter.RBS_SYSTEM_TYPE_PARAM, systemTypeId);
            AddParameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM, "", true);
            AddParameter(BuiltInParameter.RBS_START_OFFSET_PARAM, 0.0, true);
            AddParameter(BuiltInParameter.RBS_END_OFFSET_PARAM, 0.0, true);
            AddParameter(BuiltInParameter.RBS_REFERENCE_INSULATION_THICKNESS, 0.0, true);
            var rules = ((PipeType)document.GetElement(pipeTypeId)).RoutingPreferenceManager;
            AddParameter(BuiltInParameter.RBS_PIPE_SEGMENT_PARAM, rules.GetNumberOfRules(RoutingPreferenceRuleGroupType.Segments) > 0
                ? rules.GetRule(RoutingPreferenceRuleGroupType.Segments, 0).MEPPartId : ElementId.InvalidElementId);
            Derive();
        }

        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            if (document.GetElement(pipeTypeId) is not Plumbing.PipeType) throw new Exceptions.ArgumentException("pipeTypeId is not a pipe type.");
            return new Pipe(document, systemTypeId, pipeTypeId, levelId, startPoint, endPoint);
        }

        public static Pipe Create(Document document, ElementId pipeTypeId, ElementId levelId, Connector startConnector, XYZ endPoint)
        {
            var systemTypeId = startConnector.Owner.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM)?.AsElementId() ?? ElementId.InvalidElementId;
            var pipe = Create(document, systemTypeId, pipeTypeId, levelId, startConnector.Origin, endPoint);
            pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Store(startConnector.Radius * 2);
            pipe.ConnectorManager.Lookup(0).ConnectTo(startConnector);
            return pipe;
        }

        public PipeSegment PipeSegment => Document.GetElement(get_Parameter(BuiltInParameter.RBS_PIPE_SEGMENT_PARAM)?.AsElementId()) as PipeSegment;

        public PipeType PipeType
        {
            get => Document.GetElement(GetTypeId()) as PipeType;
            set => ChangeTypeId(value.Id);
        }
    }

    public static partial class PlumbingUtils
    {
        public static ElementId BreakCurve(Document document, ElementId pipeId, XYZ ptBreak) => MEPCurveBreaker.Break(document, pipeId, ptBreak);
    }
}

namespace Autodesk.Revit.DB.Mechanical
{

    public partial class DuctType : MEPCurveType
    {
        public DuctType(Document document, string name, ConnectorProfileType shape = ConnectorProfileType.Round) : base(document, BuiltInCategory.OST_DuctCurves, name) { Shape = shape; }
    }

    public partial class Duct : MEPCurve
    {
        private Duct(Document document, ElementId systemTypeId, DuctType type, ElementId levelId, XYZ start, XYZ end)
            : base(document, BuiltInCategory.OST_DuctCurves, Domain.DomainHvac, type.Id, levelId, start, end, type.Shape)
        {
            if (type.Shape == ConnectorProfileType.Round) AddParameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, 200 / 304.8);
            else { AddParameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, 300 / 304.8); AddParameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, 200 / 304.8); }
            AddParameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM, systemTypeId);
        }

        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint) =>
            new(document, systemTypeId, document.GetElement(ductTypeId) as DuctType ?? throw new Exceptions.ArgumentException("ductTypeId is not a duct type."), levelId, startPoint, endPoint);

        public DuctType DuctType
        {
            get => Document.GetElement(GetTypeId()) as DuctType;
            set => ChangeTypeId(value.Id);
        }
    }

    public static partial class MechanicalUtils
    {
        public static ElementId BreakCurve(Document document, ElementId ductId, XYZ ptBreak) => MEPCurveBreaker.Break(document, ductId, ptBreak);
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public partial class ConduitType : MEPCurveType
    {
        public ConduitType(Document document, string name) : base(document, BuiltInCategory.OST_Conduit, name) { }
    }

    public partial class Conduit : MEPCurve
    {
        private Conduit(Document document, ElementId typeId, XYZ start, XYZ end, ElementId levelId)
            : base(document, BuiltInCategory.OST_Conduit, Domain.DomainCableTrayConduit, typeId, levelId, start, end, ConnectorProfileType.Round)
        {
            AddParameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM, 20 / 304.8);
            AddParameter(BuiltInParameter.RBS_CONDUIT_OUTER_DIAM_PARAM, 20 / 304.8, true);
        }

        public static Conduit Create(Document document, ElementId conduitTypeId, XYZ startPoint, XYZ endPoint, ElementId levelId) =>
            document.GetElement(conduitTypeId) is ConduitType
                ? new Conduit(document, conduitTypeId, startPoint, endPoint, levelId)
                : throw new Exceptions.ArgumentException("conduitTypeId is not a conduit type.");
    }
}

namespace Autodesk.Revit.DB
{
    internal static partial class MEPCurveBreaker
    {
        internal static ElementId Break(Document document, ElementId curveId, XYZ point)
        {
            var original = document.GetElement(curveId) as MEPCurve ?? throw new Exceptions.ArgumentException("The element is not an MEP curve.");
            var lc = (LocationCurve)original.Location;
            XYZ start = lc.Curve.GetEndPoint(0), end = lc.Curve.GetEndPoint(1);
            if (lc.Curve.Distance(point) > 1e-6 || point.DistanceTo(start) < 1e-6 || point.DistanceTo(end) < 1e-6)
                throw new Exceptions.ArgumentException("The point is not inside the curve.");
            var newId = ElementTransformUtils.CopyElement(document, curveId, XYZ.Zero).First();
            var piece = (MEPCurve)document.GetElement(newId);
            var oldEnd = original.ConnectorManager.Lookup(1);
            var refs = oldEnd.AllRefs.ToList();
            foreach (var r in refs) oldEnd.DisconnectFrom(r);
            lc.Curve = Line.CreateBound(start, point);
            ((LocationCurve)piece.Location).Curve = Line.CreateBound(point, end);
            foreach (var r in refs) piece.ConnectorManager.Lookup(1).ConnectTo(r);
            return newId;
        }
    }
}

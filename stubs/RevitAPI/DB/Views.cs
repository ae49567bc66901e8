// Stand-in for Autodesk Revit's API (references, views, schedules, sketch planes, model lines, imports, creation): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public partial class Reference
    {
        public Reference(Element element, XYZ globalPoint = null)
        {
            ElementId = element.Id;
            GlobalPoint = globalPoint ?? (element.Location as LocationPoint)?.Point ?? ((element.Location as LocationCurve)?.Curve.Evaluate(0.5, true));
        }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; }
    }

    public enum ViewType { FloorPlan, Elevation, ThreeD, Schedule, DrawingSheet, Section, Detail }

    public partial class View : Element
    {
        public View(Document document, ViewType viewType, string name) : base(document, BuiltInCategory.OST_Views, name) { ViewType = viewType; }
        public ViewType ViewType { get; }
        public ElementId AssociatedAssemblyInstanceId { get; internal set; } = ElementId.InvalidElementId;
        public bool IsTemplate { get; set; }
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
        public int Scale { get; set; } = 100;
        public Level GenLevel { get; set; }
        public XYZ UpDirection { get; set; } = XYZ.BasisY;
        public XYZ RightDirection { get; set; } = XYZ.BasisX;
        public XYZ Origin { get; set; } = XYZ.Zero;
        private readonly HashSet<ElementId> hidden = new();
        private readonly Dictionary<ElementId, OverrideGraphicSettings> overrides = new();
        public void SetElementOverrides(ElementId id, OverrideGraphicSettings settings) => overrides[id] = settings;
        /// <summary>
        /// This stub always returns true. Revit returns false for categories that a view cannot
        /// hide.
        /// </summary>
        public bool CanCategoryBeHidden(ElementId categoryId) => true;
        public void SetCategoryHidden(ElementId categoryId, bool hide) { if (hide) hidden.Add(categoryId); else hidden.Remove(categoryId); }
    }


    public partial class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsValid => true;
    }

    public partial class OverrideGraphicSettings
    {
        public Color ProjectionLineColor { get; private set; }
        public OverrideGraphicSettings SetProjectionLineColor(Color color) { ProjectionLineColor = color; return this; }
        public int ProjectionLineWeight { get; private set; } = -1;
        public ElementId ProjectionLinePatternId { get; private set; } = ElementId.InvalidElementId;
        public OverrideGraphicSettings SetProjectionLineWeight(int weight) { ProjectionLineWeight = weight; return this; }
        public OverrideGraphicSettings SetProjectionLinePatternId(ElementId id) { ProjectionLinePatternId = id; return this; }
    }

    public partial class ViewPlan : View
    {
        /// <summary>
        /// This constructor is public here, while Revit gives ViewPlan no public constructor and
        /// creates plans through ViewPlan.Create.
        /// </summary>
        public ViewPlan(Document document, string name, Level level) : base(document, ViewType.FloorPlan, name) { GenLevel = level; }
    }

    public partial class ViewSheet : View
    {
        internal ViewSheet(Document document, string name) : base(document, ViewType.DrawingSheet, name) { }
        public ISet<ElementId> GetAllPlacedViews() => new HashSet<ElementId>(Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.ViewId));
    }

    public partial class SketchPlane : Element
    {
        private SketchPlane(Document document, Plane plane) : base(document) { this.plane = plane; }
        private readonly Plane plane;
        public static SketchPlane Create(Document document, Plane plane) => new(document, plane);
    }

    public abstract partial class CurveElement : Element
    {
        protected CurveElement(Document document, Curve curve, SketchPlane sketchPlane) : base(document, BuiltInCategory.OST_Lines)
        {
            Location = new LocationCurve(curve); SketchPlane = sketchPlane;
        }
        public Curve GeometryCurve => ((LocationCurve)Location).Curve;
        public SketchPlane SketchPlane { get; }
    }

    public partial class ModelCurve : CurveElement
    {
        internal ModelCurve(Document document, Curve curve, SketchPlane sketchPlane) : base(document, curve, sketchPlane) { }
    }

    public partial class ModelLine : ModelCurve
    {
        public ModelLine(Document document, Line line, SketchPlane sketchPlane) : base(document, line, sketchPlane) { }
    }

    public partial class ModelArc : ModelCurve
    {
        internal ModelArc(Document document, Arc arc, SketchPlane sketchPlane) : base(document, arc, sketchPlane) { }
    }

    public partial class Options
    {
        public bool ComputeReferences { get; set; }
    }

    public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> items;
        public GeometryElement(IEnumerable<GeometryObject> items) { this.items = items.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Only curves are transformed, and any other geometry object passes through unchanged.
        /// Revit transforms all of the geometry.
        /// </summary>
        public GeometryElement GetTransformed(Transform transform) =>
            new(items.Select(g => g is Curve c ? c.CreateTransformed(transform) : g));
    }

    public partial class ImportInstance : Instance
    {
        public ImportInstance(Document document, IEnumerable<GeometryObject> geometry, Transform transform = null) : base(document, BuiltInCategory.OST_ImportObjectStyles, "Import")
        {
            this.geometry = geometry.ToList(); this.transform = transform ?? Transform.Identity;
            TypeId = new CADLinkType(document, this.geometry).Id;
        }
        private readonly List<GeometryObject> geometry;
        private readonly Transform transform;
        public override Transform GetTransform() => new(transform);
        public override GeometryElement get_Geometry(Options options) => new(new GeometryObject[] { new GeometryInstance(new GeometryElement(geometry), transform) });
    }

    public partial class CADLinkType : ElementType
    {
        internal CADLinkType(Document document, IEnumerable<GeometryObject> geometry) : base(document, BuiltInCategory.INVALID, "Import") { Geometry.AddRange(geometry); }
    }

    public partial class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement symbolGeometry;
        private readonly Transform transform;
        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform) { this.symbolGeometry = symbolGeometry; this.transform = transform; }
        public Transform Transform => new(transform);
        public GeometryElement SymbolGeometry => symbolGeometry;
        public GeometryElement GetInstanceGeometry() => symbolGeometry.GetTransformed(transform);
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Document
    {
        private readonly DB.Document document;
        internal Document(DB.Document document) { this.document = document; }

        /// <summary>
        /// Curves other than lines and arcs throw here. Revit also accepts other curve kinds, such
        /// as ellipses and splines.
        /// </summary>
        public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane) => curve switch
        {
            Line l => new ModelLine(document, l, sketchPlane),
            Arc a => new ModelArc(document, a, sketchPlane),
            _ => throw new Exceptions.ArgumentException("The stand-in draws lines and arcs only.")
        };

        /// <summary>
        /// structuralType is ignored in this overload and the next one. In Revit it sets the
        /// structural type of the new instance.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, DB.Structure.StructuralType structuralType) =>
            host is Level level ? Place(symbol, location, null, level) : Place(symbol, location, host, null);
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, XYZ referenceDirection, Element host, DB.Structure.StructuralType structuralType)
        {
            var fi = Place(symbol, location, host, null);
            var angle = XYZ.BasisX.AngleOnPlaneTo(referenceDirection, XYZ.BasisZ);
            if (Math.Abs(angle) > 1e-9) fi.Location.Rotate(Line.CreateUnbound(location, XYZ.BasisZ), angle);
            return fi;
        }

        public FamilyInstance NewFamilyInstance(Face face, XYZ location, XYZ referenceDirection, FamilySymbol symbol)
        {
            var fi = NewFamilyInstance(location, symbol, referenceDirection, document.GetElement(face.Reference), DB.Structure.StructuralType.NonStructural);
            fi.HostFace = face.Reference;
            return fi;
        }

        public Group NewGroup(ICollection<ElementId> elementIds) => new(document, elementIds);

        private FamilyInstance Place(FamilySymbol symbol, XYZ location, Element host, Level level)
        {
            if (!symbol.IsActive) throw new Exceptions.ArgumentException("The symbol is not active.");
            var fi = new FamilyInstance(symbol, location, host);
            if (level != null) fi.LevelId = level.Id;
            return fi;
        }

        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) =>
            Fitting(RoutingPreferenceRuleGroupType.Elbows, Meeting(connector1, connector2), connector1, connector2);
        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) =>
            Fitting(RoutingPreferenceRuleGroupType.Junctions, Meeting(connector1, connector3), connector1, connector2, connector3);
        public FamilyInstance NewTransitionFitting(Connector connector1, Connector connector2) =>
            Fitting(RoutingPreferenceRuleGroupType.Transitions, (connector1.Origin + connector2.Origin) / 2, connector1, connector2);
        public FamilyInstance NewUnionFitting(Connector connector1, Connector connector2) =>
            Fitting(RoutingPreferenceRuleGroupType.Unions, (connector1.Origin + connector2.Origin) / 2, connector1, connector2);

        private static XYZ Meeting(Connector a, Connector b)
        {
            var la = Line.CreateUnbound(a.Origin, a.CoordinateSystem.BasisZ);
            var lb = Line.CreateUnbound(b.Origin, b.CoordinateSystem.BasisZ);
            la.ComputeClosestPoints(lb, false, false, false, out var points);
            var p = points.FirstOrDefault();
            return p == null || a.CoordinateSystem.BasisZ.CrossProduct(b.CoordinateSystem.BasisZ).IsZeroLength()
                ? (a.Origin + b.Origin) / 2 : (p.XYZPointOnFirstCurve + p.XYZPointOnSecondCurve) / 2;
        }

        private FamilyInstance Fitting(RoutingPreferenceRuleGroupType group, XYZ origin, params Connector[] connectors)
        {
            if (connectors.Any(c => c == null || c.IsConnected)) throw new Exceptions.InvalidOperationException("A connector is missing or already connected.");
            var type = connectors.Select(c => c.Owner).OfType<MEPCurve>().Select(c => document.GetElement(c.GetTypeId())).OfType<MEPCurveType>().FirstOrDefault()
                ?? throw new Exceptions.InvalidOperationException("No MEP curve to take routing preferences from.");
            var rules = type.RoutingPreferenceManager;
            var symbol = Enumerable.Range(0, rules.GetNumberOfRules(group)).Select(i => document.GetElement(rules.GetRule(group, i).MEPPartId)).OfType<FamilySymbol>().FirstOrDefault()
                ?? throw new Exceptions.InvalidOperationException($"The routing preferences of {type.Name} have no {group} fitting.");
            symbol.Activate();
            var fitting = new FamilyInstance(symbol, origin) { LevelId = connectors[0].Owner.LevelId };
            foreach (var c in connectors)
            {
                var own = fitting.MEPModel.ConnectorManager.AddConnector(c.Origin - origin, c.CoordinateSystem.BasisZ.Negate(), c.Domain, c.Radius * 2, c.Shape);
                own.ConnectTo(c);
            }
            return fitting;
        }
    }
}

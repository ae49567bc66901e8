// Stand-in for Autodesk Revit's API (assemblies and their views and sheets, tags, failure ids, solids and faces, CAD geometry): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
namespace Autodesk.Revit.DB
{
    public partial class AssemblyInstance : Instance
    {
        private readonly List<ElementId> members;
        private AssemblyInstance(Document document, ICollection<ElementId> memberIds, ElementId namingCategoryId) : base(document, BuiltInCategory.OST_Assemblies, "Assembly")
        {
            members = memberIds.ToList(); NamingCategoryId = namingCategoryId;
            var type = new AssemblyType(document, "Assembly " + Id.Value);
            TypeId = type.Id;
            foreach (var id in members) document.GetElement(id).AssemblyInstanceId = Id;
        }
        public ElementId NamingCategoryId { get; }
        public string AssemblyTypeName { get => Document.GetElement(GetTypeId()).Name; set => Document.GetElement(GetTypeId()).Name = value; }
        /// <summary>
        /// Always the identity here. Revit returns the transform of the assembly's origin in the
        /// model.
        /// </summary>
        public override Transform GetTransform() => Transform.Identity;
        public ICollection<ElementId> GetMemberIds() => members.ToList();
        public void AddMemberIds(ICollection<ElementId> ids)
        {
            foreach (var id in ids.Where(i => !members.Contains(i))) { members.Add(id); Document.GetElement(id).AssemblyInstanceId = Id; }
        }
        /// <summary>
        /// namingCategoryId is ignored here, whereas Revit also checks the elements against the
        /// naming category. An element passes if it is a non-type with a category that is in no
        /// assembly, or is in an assembly whose id is itself in ids.
        /// </summary>
        public static bool AreElementsValidForAssembly(Document document, ICollection<ElementId> ids, ElementId namingCategoryId) =>
            ids.Count > 0 && ids.All(id => document.GetElement(id) is Element e && e is not ElementType && e.Category != null
                && (e.AssemblyInstanceId == ElementId.InvalidElementId || ids.Contains(e.AssemblyInstanceId)));
        public static AssemblyInstance Create(Document document, ICollection<ElementId> assemblyMemberIds, ElementId namingCategoryId) =>
            AreElementsValidForAssembly(document, assemblyMemberIds, namingCategoryId) ? new(document, assemblyMemberIds, namingCategoryId)
                : throw new Exceptions.ArgumentException("The elements cannot form an assembly.");
    }

    public partial class AssemblyType : ElementType
    {
        internal AssemblyType(Document document, string name) : base(document, BuiltInCategory.OST_Assemblies, name) { }
    }

    public partial class DirectShape : Element
    {
        public DirectShape(Document document, BuiltInCategory category, IEnumerable<GeometryObject> shape) : base(document, category, "DirectShape") { Geometry.AddRange(shape); }
    }

    public enum AssemblyDetailViewOrientation { ElevationTop = 3, ElevationBottom = 4, ElevationLeft = 5, ElevationRight = 6, ElevationFront = 7, ElevationBack = 8, DetailSectionA = 9, DetailSectionB = 10, HorizontalDetail = 11 }

    public partial class ViewSection : View
    {
        internal ViewSection(Document document, string name) : base(document, ViewType.Section, name) { }
    }

    public partial class View3D : View
    {
        internal View3D(Document document, string name) : base(document, ViewType.ThreeD, name) { }
        public bool IsLocked { get; private set; }
        /// <summary>
        /// Only the IsLocked flag is set, and no orientation is stored.
        /// </summary>
        public void SaveOrientationAndLock() => IsLocked = true;
    }

    public static partial class AssemblyViewUtils
    {
        private static T Assembly<T>(Document document, ElementId assemblyId, T view) where T : View
        {
            view.AssociatedAssemblyInstanceId = assemblyId;
            return view;
        }
        public static ViewSheet CreateSheet(Document document, ElementId assemblyInstanceId, ElementId titleBlockId)
        {
            var sheet = Assembly(document, assemblyInstanceId, new ViewSheet(document, "Assembly sheet"));
            if (document.GetElement(titleBlockId) is FamilySymbol titleBlock) new FamilyInstance(titleBlock, XYZ.Zero) { OwnerViewId = sheet.Id };
            return sheet;
        }
        public static ViewSection CreateDetailSection(Document document, ElementId assemblyInstanceId, AssemblyDetailViewOrientation direction, ElementId viewTemplateId, bool isAssigned) =>
            Assembly(document, assemblyInstanceId, new ViewSection(document, direction.ToString()) { ViewTemplateId = isAssigned ? viewTemplateId : ElementId.InvalidElementId });
        public static ViewSection CreateDetailSection(Document document, ElementId assemblyInstanceId, AssemblyDetailViewOrientation direction) =>
            CreateDetailSection(document, assemblyInstanceId, direction, ElementId.InvalidElementId, false);
        public static View3D Create3DOrthographic(Document document, ElementId assemblyInstanceId, ElementId viewTemplateId, bool isAssigned) =>
            Assembly(document, assemblyInstanceId, new View3D(document, "3D") { ViewTemplateId = isAssigned ? viewTemplateId : ElementId.InvalidElementId });
        public static View3D Create3DOrthographic(Document document, ElementId assemblyInstanceId) => Create3DOrthographic(document, assemblyInstanceId, ElementId.InvalidElementId, false);
    }

    public partial class Viewport : Element
    {
        private Viewport(Document document, ElementId sheetId, ElementId viewId, XYZ point) : base(document, BuiltInCategory.OST_Views, "Viewport")
        {
            SheetId = sheetId; ViewId = viewId; center = point;
            TypeId = (document.Elements.OfType<ElementType>().FirstOrDefault(t => t.FamilyName == "Viewport") ?? NewType(document)).Id;
        }
        private static ElementType NewType(Document document)
        {
            var type = new ElementType(document, BuiltInCategory.INVALID, "Title w Line") { FamilyName = "Viewport" };
            type.AddParameter(BuiltInParameter.VIEWPORT_ATTR_LABEL_TAG, ElementId.InvalidElementId);
            return type;
        }
        private XYZ center;
        public ElementId SheetId { get; }
        public ElementId ViewId { get; }
        public XYZ GetBoxCenter() => center;
        public void SetBoxCenter(XYZ point) => center = point;
        /// <summary>
        /// A fixed 0.2 by 0.2 box around the stored centre, whatever the view's size or scale. In
        /// Revit the outline follows the view's extents on the sheet.
        /// </summary>
        public Outline GetBoxOutline() => new(center - new XYZ(0.1, 0.1, 0), center + new XYZ(0.1, 0.1, 0));
        /// <summary>
        /// The sheet id is never checked. A view passes if it is not a sheet and no Viewport shows
        /// it yet. Revit also requires a valid sheet.
        /// </summary>
        public static bool CanAddViewToSheet(Document document, ElementId viewSheetId, ElementId viewId) =>
            document.GetElement(viewId) is View v && v is not ViewSheet && !document.Elements.OfType<Viewport>().Any(p => p.ViewId == viewId);
        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point) =>
            CanAddViewToSheet(document, viewSheetId, viewId) ? new(document, viewSheetId, viewId, point) : throw new Exceptions.ArgumentException("The view cannot be added to the sheet.");
    }

    public partial class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }
    }

    public enum TagMode { TM_ADDBY_MULTICATEGORY }
    public enum TagOrientation { Horizontal }
    public enum LeaderEndCondition { Free }

    public partial class IndependentTag : Element
    {
        private readonly Reference tagged;
        private IndependentTag(Document document, ElementId viewId, Reference reference, bool leader, TagMode mode, XYZ point) : base(document, BuiltInCategory.INVALID, "Tag")
        {
            OwnerViewId = viewId; tagged = reference; HasLeader = leader; IsMulticategoryTag = mode == TagMode.TM_ADDBY_MULTICATEGORY; TagHeadPosition = point;
        }
        public bool HasLeader { get; set; }
        public bool IsMulticategoryTag { get; }
        public bool IsOrphaned => Document.GetElement(tagged.ElementId) == null;
        public XYZ TagHeadPosition { get; set; }
        public LeaderEndCondition LeaderEndCondition { get; set; }
        public XYZ LeaderEnd { get; private set; }
        public XYZ LeaderElbow { get; private set; }
        /// <summary>
        /// The reference is ignored here and below, so the tag keeps one leader end and one elbow
        /// whatever reference is passed. Revit keeps these per tagged reference. Until an end is
        /// set, GetLeaderEnd falls back to the reference's GlobalPoint.
        /// </summary>
        public void SetLeaderEnd(Reference reference, XYZ point) => LeaderEnd = point;
        public XYZ GetLeaderEnd(Reference reference) => LeaderEnd ?? reference.GlobalPoint;
        public void SetLeaderElbow(Reference reference, XYZ point) => LeaderElbow = point;
        public ICollection<Element> GetTaggedLocalElements() => new[] { Document.GetElement(tagged.ElementId) }.Where(e => e != null).ToList();
        /// <summary>
        /// tagOrientation is ignored and never stored. Revit applies it to the new tag.
        /// </summary>
        public static IndependentTag Create(Document document, ElementId ownerDBViewId, Reference referenceToTag, bool addLeader, TagMode tagMode, TagOrientation tagOrientation, XYZ pnt)
        {
            var tag = new IndependentTag(document, ownerDBViewId, referenceToTag, addLeader, tagMode, pnt);
            tag.Category = document.GetElement(referenceToTag.ElementId)?.Category;
            return tag;
        }
    }

    public partial class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
        public override bool Equals(object obj) => obj is FailureDefinitionId f && f.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public static partial class BuiltInFailures
    {
        private static FailureDefinitionId Id(int n) => new(new Guid(n, 0, 0, new byte[8]));
        public static partial class FamilyFailures
        {
            public static FailureDefinitionId CustomFittingCreated { get; } = Id(1);
            public static FailureDefinitionId FamilyConnectorDeletedWarning { get; } = Id(2);
        }
        public static partial class PipingFailures
        {
            public static FailureDefinitionId DuctPipeModified { get; } = Id(5);
        }
        public static partial class InaccurateFailures
        {
            public static FailureDefinitionId InaccurateLine { get; } = Id(4);
        }
    }

    public partial class Face : GeometryObject
    {
        internal Face(Element owner, XYZ origin, XYZ normal, IEnumerable<CurveLoop> edges)
        {
            Reference = owner == null ? null : new Reference(owner); Origin = origin; normalVector = normal.Normalize(); loops = edges?.ToList() ?? new();
        }
        private readonly List<CurveLoop> loops;
        public IList<CurveLoop> GetEdgesAsCurveLoops() => loops.ToList();
        private readonly XYZ normalVector;
        public Reference Reference { get; }
        internal XYZ Origin { get; }
        public virtual XYZ ComputeNormal(UV point) => normalVector;
        public virtual IntersectionResult Project(XYZ point)
        {
            var d = (point - Origin).DotProduct(normalVector);
            var p = point - normalVector * d;
            return new IntersectionResult { XYZPoint = p, Distance = Math.Abs(d) };
        }
    }

    public partial class PlanarFace : Face
    {
        public PlanarFace(Element owner, XYZ origin, XYZ normal, params CurveLoop[] edges) : base(owner, origin, normal, edges) { }
        public XYZ FaceNormal => ComputeNormal(null);
        public new XYZ Origin => base.Origin;
        /// <summary>
        /// Uses only the first loop and the start point of each of its curves, so arcs count as
        /// straight chords and inner loops are not subtracted. Revit measures the true face area.
        /// Example: a square with side 2 has cross products that sum to 8 along the normal, so the
        /// area is 8 / 2 = 4.
        /// </summary>
        public double Area
        {
            get
            {
                var pts = GetEdgesAsCurveLoops().FirstOrDefault()?.Select(c => c.GetEndPoint(0)).ToList() ?? new List<XYZ>();
                var sum = XYZ.Zero;
                for (int i = 0; i < pts.Count; i++) sum += pts[i].CrossProduct(pts[(i + 1) % pts.Count]);
                return Math.Abs(sum.DotProduct(FaceNormal)) / 2;
            }
        }
    }

    public partial class CylindricalFace : Face
    {
        private readonly Line axis;
        private readonly double radius;
        /// <summary>
        /// An unbound axis gives the face no edge loops.
        /// </summary>
        public CylindricalFace(Element owner, Line axis, double radius) : base(owner, axis.Origin, axis.Direction, axis.IsBound ? Rims(axis, radius) : null)
        {
            this.axis = axis; this.radius = radius;
        }
        private static IEnumerable<CurveLoop> Rims(Line axis, double radius) => new[] { new CurveLoop(Enumerable.Range(0, 2).Select(i =>
        {
            var frame = Connector.Frame(axis.GetEndPoint(i), axis.Direction);
            return (Curve)Arc.Create(frame.Origin, radius, 0, 2 * Math.PI, frame.BasisX, frame.BasisY);
        })) };
        /// <summary>
        /// The UV point is ignored, so one fixed radial direction is returned for every point. In
        /// Revit the normal turns around the cylinder.
        /// </summary>
        public override XYZ ComputeNormal(UV point) => Connector.Frame(axis.Origin, axis.Direction).BasisX;
        public override IntersectionResult Project(XYZ point)
        {
            var onAxis = axis.Project(point).XYZPoint;
            var out_ = point - onAxis;
            // A point lying on the axis has no radial direction, so the projection gives null
            // here.
            if (out_.IsZeroLength()) return null;
            var p = onAxis + out_.Normalize() * radius;
            return new IntersectionResult { XYZPoint = p, Distance = p.DistanceTo(point) };
        }
    }

    public partial class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> curves;
        public CurveLoop() { curves = new(); }
        public CurveLoop(IEnumerable<Curve> curves) { this.curves = curves.ToList(); }
        public void Append(Curve curve) => curves.Add(curve);
        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Group : Element
    {
        private readonly List<ElementId> members;
        internal Group(Document document, ICollection<ElementId> ids) : base(document, BuiltInCategory.INVALID, "Group") { members = ids.ToList(); foreach (var id in ids) document.GetElement(id).GroupId = Id; }
        public IList<ElementId> GetMemberIds() => members.ToList();
    }

    public partial class Solid : GeometryObject
    {
        public Solid(IEnumerable<Face> faces) { Faces = faces.ToList(); }
        public IList<Face> Faces { get; }
        /// <summary>
        /// Settable and 0 unless set. It is never computed from the faces, whereas Revit's Volume
        /// is read-only and measured from the solid.
        /// </summary>
        public double Volume { get; set; }
    }

    public partial class PolyLine : GeometryObject
    {
        private readonly List<XYZ> points;
        private PolyLine(IEnumerable<XYZ> points) { this.points = points.ToList(); }
        public static PolyLine Create(IList<XYZ> coordinates) => new(coordinates);
        public IList<XYZ> GetCoordinates() => points.ToList();
    }

    public partial class GraphicsStyle : Element
    {
        public GraphicsStyle(Document document, Category category) : base(document, BuiltInCategory.INVALID, category.Name) { GraphicsStyleCategory = category; }
        public Category GraphicsStyleCategory { get; }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public partial class FailuresProcessingEventArgs : RevitAPIEventArgs
    {
        private readonly FailuresAccessor accessor;
        public FailuresProcessingEventArgs(FailuresAccessor accessor) { this.accessor = accessor; }
        public FailuresAccessor GetFailuresAccessor() => accessor;
        public FailureProcessingResult ProcessingResult { get; private set; }
        public void SetProcessingResult(FailureProcessingResult result) => ProcessingResult = result;
    }
}

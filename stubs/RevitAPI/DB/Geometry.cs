// Stand-in for Autodesk Revit's API (vectors, curves, transforms, locations, element moves): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public partial class XYZ
    {
        private const double Tolerance = 1e-9;
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
        public static XYZ Zero { get; } = new(0, 0, 0);
        public static XYZ BasisX { get; } = new(1, 0, 0);
        public static XYZ BasisY { get; } = new(0, 1, 0);
        public static XYZ BasisZ { get; } = new(0, 0, 1);
        public bool IsZeroLength() => GetLength() < Tolerance;
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public XYZ Normalize() { var l = GetLength(); return l < Tolerance ? Zero : new XYZ(X / l, Y / l, Z / l); }
        public XYZ Add(XYZ o) => new(X + o.X, Y + o.Y, Z + o.Z);
        public XYZ Subtract(XYZ o) => new(X - o.X, Y - o.Y, Z - o.Z);
        public XYZ Multiply(double f) => new(X * f, Y * f, Z * f);
        public XYZ Divide(double f) => new(X / f, Y / f, Z / f);
        public XYZ Negate() => new(-X, -Y, -Z);
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double DistanceTo(XYZ o) => Subtract(o).GetLength();
        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => Math.Abs(X - o.X) <= tolerance && Math.Abs(Y - o.Y) <= tolerance && Math.Abs(Z - o.Z) <= tolerance;
        public double AngleTo(XYZ o)
        {
            var d = GetLength() * o.GetLength();
            return d < Tolerance ? 0 : Math.Acos(Math.Clamp(DotProduct(o) / d, -1, 1));
        }
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            var n = normal.Normalize();
            var a = Subtract(n.Multiply(DotProduct(n))); var b = right.Subtract(n.Multiply(right.DotProduct(n)));
            var angle = Math.Atan2(n.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
        public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
        public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
        public static XYZ operator -(XYZ a) => a.Negate();
        public static XYZ operator *(XYZ a, double f) => a.Multiply(f);
        public static XYZ operator *(double f, XYZ a) => a.Multiply(f);
        public static XYZ operator /(XYZ a, double f) => a.Divide(f);
        public override string ToString() => FormattableString.Invariant($"({X:0.000000000}, {Y:0.000000000}, {Z:0.000000000})");
    }

    public partial class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public partial class GeometryObject
    {
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;
    }

    public enum SetComparisonResult { Disjoint, Overlap, Equal }

    public partial class IntersectionResult
    {
        public XYZ XYZPoint { get; set; }
        public double Parameter { get; set; }
        public double Distance { get; set; }
    }

    public partial class IntersectionResultArray : IEnumerable
    {
        private readonly List<IntersectionResult> items = new();
        internal void Append(IntersectionResult r) => items.Add(r);
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IntersectionResult get_Item(int index) => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class ClosestPointsPairBetweenTwoCurves
    {
        public XYZ XYZPointOnFirstCurve { get; set; }
        public XYZ XYZPointOnSecondCurve { get; set; }
        public double ParameterOnFirstCurve { get; set; }
        public double ParameterOnSecondCurve { get; set; }
        public double Distance { get; set; }
    }

    public abstract partial class Curve : GeometryObject
    {
        public abstract bool IsBound { get; }
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract double Length { get; }
        public abstract XYZ GetEndPoint(int index);
        public abstract double GetEndParameter(int index);
        public abstract Curve CreateTransformed(Transform transform);
        public abstract IntersectionResult Project(XYZ point);
        public abstract IList<XYZ> Tessellate();
        public double Distance(XYZ point) => Project(point).Distance;
        public abstract Curve CreateReversed();
        public virtual void MakeUnbound() => throw new Exceptions.InvalidOperationException("Only lines can be made unbound here.");
        public virtual SetComparisonResult Intersect(Curve other) => Intersect(other, out _);
        public virtual SetComparisonResult Intersect(Curve other, out IntersectionResultArray results)
        {
            results = new IntersectionResultArray();
            if (this is Line a && other is Line b)
            {
                var p = Line.ClosestPoints(a, b);
                if (p == null)
                {
                    var overlap = a.Project(b.GetEndPoint(0)).Distance < 1e-9 || (b.IsBound && a.Project(b.GetEndPoint(1)).Distance < 1e-9);
                    return overlap && a.Distance(b.Origin) < 1e-9 ? SetComparisonResult.Equal : SetComparisonResult.Disjoint;
                }
                if (p.Distance < 1e-6)
                {
                    results.Append(new IntersectionResult { XYZPoint = p.XYZPointOnFirstCurve, Parameter = p.ParameterOnFirstCurve });
                    return SetComparisonResult.Overlap;
                }
                return SetComparisonResult.Disjoint;
            }
            // Intersect handles only a pair of lines in this stub and throws for any other curve
            // types, unlike Revit, which also intersects arcs and other curves.
            throw new NotSupportedException("The stand-in intersects lines only.");
        }
        public void ComputeClosestPoints(Curve other, bool withinThisCurveBounds, bool withinOtherCurveBounds, bool returnAllCriticalPoints, out IList<ClosestPointsPairBetweenTwoCurves> resultList)
        {
            resultList = new List<ClosestPointsPairBetweenTwoCurves>();
            // Only a pair of lines gets a result in this stub, and any other curve pair leaves the
            // list empty, unlike Revit, which computes closest points for other curve types too;
            // returnAllCriticalPoints is ignored here.
            if (this is Line a && other is Line b)
            {
                var p = Line.ClosestPoints(a, b, withinThisCurveBounds, withinOtherCurveBounds)
                    ?? Pair(a, b, a.IsBound ? a.GetEndPoint(0) : a.Origin);
                resultList.Add(p);
            }
        }
        private static ClosestPointsPairBetweenTwoCurves Pair(Line a, Line b, XYZ onA)
        {
            var onB = b.Project(onA);
            return new ClosestPointsPairBetweenTwoCurves { XYZPointOnFirstCurve = onA, XYZPointOnSecondCurve = onB.XYZPoint, ParameterOnSecondCurve = onB.Parameter, Distance = onB.Distance };
        }
    }

    public partial class Line : Curve
    {
        private XYZ start, end;
        private bool bound;
        private Line(XYZ start, XYZ end, bool bound) { this.start = start; this.end = end; this.bound = bound; }
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            // The cutoff here is 1e-6, far smaller than Revit's short-curve tolerance, so this
            // stub accepts very short lines that Revit rejects with this exception.
            if (endpoint1.DistanceTo(endpoint2) < 1e-6) throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line(endpoint1, endpoint2, true);
        }
        public static Line CreateUnbound(XYZ origin, XYZ direction) => new(origin, origin + direction.Normalize(), false);
        public XYZ Origin => start;
        public XYZ Direction => (end - start).Normalize();
        public override bool IsBound => bound;
        public override double Length => bound ? start.DistanceTo(end) : double.PositiveInfinity;
        public override XYZ GetEndPoint(int index)
        {
            if (!bound) throw new Exceptions.InvalidOperationException("The curve is unbound.");
            return index == 0 ? start : end;
        }
        public override double GetEndParameter(int index) => bound ? (index == 0 ? 0 : Length) : (index == 0 ? double.NegativeInfinity : double.PositiveInfinity);
        public override XYZ Evaluate(double parameter, bool normalized) => start + Direction * (normalized ? parameter * Length : parameter);
        public override IntersectionResult Project(XYZ point)
        {
            var t = (point - start).DotProduct(Direction);
            if (bound) t = Math.Clamp(t, 0, Length);
            var p = start + Direction * t;
            return new IntersectionResult { XYZPoint = p, Parameter = t, Distance = p.DistanceTo(point) };
        }
        public override IList<XYZ> Tessellate() => new List<XYZ> { start, end };
        public override Curve CreateTransformed(Transform t) => new Line(t.OfPoint(start), t.OfPoint(end), bound);
        public override Curve CreateReversed() => new Line(end, start, bound);
        public override void MakeUnbound() => bound = false;

        internal static ClosestPointsPairBetweenTwoCurves ClosestPoints(Line a, Line b, bool boundA = true, bool boundB = true)
        {
            XYZ d1 = a.Direction, d2 = b.Direction, r = a.start - b.start;
            double bb = d1.DotProduct(d2), d = d1.DotProduct(r), e = d2.DotProduct(r), den = 1 - bb * bb;
            if (Math.Abs(den) < 1e-12) return null;
            double s = (bb * e - d) / den, t = (e - bb * d) / den;
            if (boundA && a.bound) s = Math.Clamp(s, 0, a.Length);
            if (boundB && b.bound) { t = Math.Clamp((a.start + d1 * s - b.start).DotProduct(d2), 0, b.Length); if (boundA && a.bound) s = Math.Clamp((b.start + d2 * t - a.start).DotProduct(d1), 0, a.Length); }
            XYZ p = a.start + d1 * s, q = b.start + d2 * t;
            return new ClosestPointsPairBetweenTwoCurves { XYZPointOnFirstCurve = p, XYZPointOnSecondCurve = q, ParameterOnFirstCurve = s, ParameterOnSecondCurve = t, Distance = p.DistanceTo(q) };
        }
    }

    public partial class Arc : Curve
    {
        private readonly XYZ center, xAxis, yAxis;
        private readonly double radius, start, end;
        private Arc(XYZ center, double radius, double start, double end, XYZ xAxis, XYZ yAxis)
        {
            this.center = center; this.radius = radius; this.start = start; this.end = end; this.xAxis = xAxis.Normalize(); this.yAxis = yAxis.Normalize();
        }
        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle) => new(plane.Origin, radius, startAngle, endAngle, plane.XVec, plane.YVec);
        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis) => new(center, radius, startAngle, endAngle, xAxis, yAxis);
        public XYZ Center => center;
        public double Radius => radius;
        public override bool IsBound => true;
        public override double Length => radius * (end - start);
        public override XYZ Evaluate(double parameter, bool normalized)
        {
            var a = normalized ? start + parameter * (end - start) : parameter;
            return center + xAxis * (radius * Math.Cos(a)) + yAxis * (radius * Math.Sin(a));
        }
        public override XYZ GetEndPoint(int index) => Evaluate(index == 0 ? start : end, false);
        public override double GetEndParameter(int index) => index == 0 ? start : end;
        public override IntersectionResult Project(XYZ point)
        {
            var v = point - center;
            var a = Math.Atan2(v.DotProduct(yAxis), v.DotProduct(xAxis));
            if (a < start) a += 2 * Math.PI;
            if (a > end) a = (a - end < start + 2 * Math.PI - a) ? end : start;
            var p = Evaluate(a, false);
            return new IntersectionResult { XYZPoint = p, Parameter = a, Distance = p.DistanceTo(point) };
        }
        /// <summary>
        /// Always 25 evenly spaced points in this stub, whatever the arc's size, unlike Revit,
        /// whose point count depends on the curve and its tessellation tolerance.
        /// </summary>
        public override IList<XYZ> Tessellate() => Enumerable.Range(0, 25).Select(i => Evaluate(i / 24.0, true)).ToList();
        /// <summary>
        /// Only the center and axes are transformed while the radius is kept, so a scaling
        /// transform leaves the arc's size unchanged here, unlike Revit, which applies the full
        /// transform to the curve.
        /// </summary>
        public override Curve CreateTransformed(Transform t) => new Arc(t.OfPoint(center), radius, start, end, t.OfVector(xAxis), t.OfVector(yAxis));
        public override Curve CreateReversed() => new Arc(center, radius, -end, -start, xAxis, yAxis.Negate());
    }

    public partial class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
        }
        private Transform() { }
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform Identity => new();
        public double Scale => BasisX.GetLength();
        public static Transform CreateTranslation(XYZ vector) => new() { Origin = vector };
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var k = axis.Normalize();
            XYZ Rot(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            var t = new Transform { BasisX = Rot(XYZ.BasisX), BasisY = Rot(XYZ.BasisY), BasisZ = Rot(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        public Transform Multiply(Transform right) => new()
        {
            BasisX = OfVector(right.BasisX), BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ), Origin = OfPoint(right.Origin)
        };
        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);
    }

    public partial class Plane : GeometryObject
    {
        private Plane(XYZ origin, XYZ normal, XYZ xVec)
        {
            Origin = origin; Normal = normal.Normalize(); XVec = xVec.Normalize(); YVec = Normal.CrossProduct(XVec);
        }
        public XYZ Origin { get; }
        public XYZ Normal { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            var n = normal.Normalize();
            var x = Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ.CrossProduct(n) : n.CrossProduct(XYZ.BasisX).CrossProduct(n);
            return new Plane(origin, n, x);
        }
        public static Plane CreateByThreePoints(XYZ point1, XYZ point2, XYZ point3)
        {
            var n = (point2 - point1).CrossProduct(point3 - point1);
            if (n.IsZeroLength()) throw new Exceptions.ArgumentException("The points are collinear.");
            return new Plane(point1, n, point2 - point1);
        }
        public void Project(XYZ point, out UV uv, out double distance)
        {
            var v = point - Origin;
            uv = new UV(v.DotProduct(XVec), v.DotProduct(YVec));
            distance = Math.Abs(v.DotProduct(Normal));
        }
    }

    public partial class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
    }

    public abstract partial class Location
    {
        public Element Owner { get; internal set; }
        public bool Move(XYZ translation) { Moved(Transform.CreateTranslation(translation)); return true; }
        public bool Rotate(Line axis, double angle) { Moved(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin)); return true; }
        internal abstract void Moved(Transform transform);
        protected void Changing(Action undo) => Owner?.Document?.Record(undo, Owner);
    }

    public partial class LocationCurve : Location
    {
        private Curve curve;
        public LocationCurve(Curve curve) { this.curve = curve; }
        public Curve Curve
        {
            get => curve.CreateTransformed(Transform.Identity);
            set { var old = curve; Changing(() => curve = old); curve = value; }
        }
        internal override void Moved(Transform t) => Curve = curve.CreateTransformed(t);
    }

    public partial class LocationPoint : Location
    {
        private XYZ point;
        private double rotation;
        public LocationPoint(XYZ point, double rotation = 0) { this.point = point; this.rotation = rotation; }
        public XYZ Point
        {
            get => point;
            set { var old = point; Changing(() => point = old); point = value; }
        }
        public double Rotation
        {
            get => rotation;
            internal set { var old = rotation; Changing(() => rotation = old); rotation = value; }
        }
        internal override void Moved(Transform t)
        {
            Point = t.OfPoint(point);
            var x = t.OfVector(XYZ.BasisX);
            if (Math.Abs(x.Z) < 1e-9) Rotation = rotation + Math.Atan2(x.Y, x.X);
            (Owner as FamilyInstance)?.Transformed(t);
        }
    }

    public static partial class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) => document.GetElement(elementId).Location?.Move(translation);
        public static void MoveElements(Document document, ICollection<ElementId> elementIds, XYZ translation)
        {
            foreach (var id in elementIds) MoveElement(document, id, translation);
        }
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) => document.GetElement(elementId).Location?.Rotate(axis, angle);
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementId, XYZ translation)
        {
            var source = document.GetElement(elementId);
            var copy = (Element)source.GetType().GetMethod("MemberwiseClone", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(source, null);
            copy.CopyFrom(source, source.Name);
            copy.Location = source.Location switch
            {
                LocationCurve lc => new LocationCurve(lc.Curve),
                LocationPoint lp => new LocationPoint(lp.Point, lp.Rotation),
                _ => null
            };
            (copy as MEPCurve)?.CopiedFrom();
            (copy as FamilyInstance)?.CopiedFrom();
            copy.Location?.Move(translation);
            return new List<ElementId> { copy.Id };
        }
    }
}

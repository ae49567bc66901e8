/*
 * Holds a point where MEP curves meet together with the ids of the curves there, and tests whether
 * that point lies on a pipe's line. Equality and hashing look only at the point's coordinates, so
 * instances match regardless of their curve lists.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data
{
    public class MEPCurvesIntersection
    {
        public XYZ IntersectionPoint { get; set; }
        public List<ElementId> MEPCurveIds { get; set; } = new List<ElementId>();

        public bool IsOn(MEPCurve pipe)
        {
            Line pipeCurve = ((pipe as MEPCurve).Location as LocationCurve).Curve as Line;

            // The point is on the pipe when its projection onto the line lands back on it within
            // Revit's default tolerance.
            return IntersectionPoint.IsAlmostEqualTo(pipeCurve.Project(IntersectionPoint).XYZPoint);
        }

        public override int GetHashCode()
        {
            int x = this.IntersectionPoint.X.GetHashCode();
            int y = this.IntersectionPoint.Y.GetHashCode();
            int z = this.IntersectionPoint.Z.GetHashCode();

            // Equal coordinates always give equal sums, which keeps hashing consistent with
            // Equals.
            return (x + y + z).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            MEPCurvesIntersection point = obj as MEPCurvesIntersection;

            if (point == null)
            {
                return false;
            }
            // Coordinates are compared exactly, not with the tolerance IsOn uses.
            return IntersectionPoint.X == point.IntersectionPoint.X
                && IntersectionPoint.Y == point.IntersectionPoint.Y
                && IntersectionPoint.Z == point.IntersectionPoint.Z;
        }

        public static bool operator == (MEPCurvesIntersection lhs, MEPCurvesIntersection rhs)
        {
            // ReferenceEquals is used so the null checks do not call back into this operator.
            if (ReferenceEquals(lhs, rhs))
                return true;

            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
                return false;

            return lhs.Equals(rhs);
        }

        public static bool operator != (MEPCurvesIntersection lhs, MEPCurvesIntersection rhs)
        {
            return !(lhs == rhs);
        }
    }
}

using Autodesk.Revit.DB;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    ///     Class that represents position of hanger element.
    /// </summary>
    public class HangerPosition
    {
        /// <summary>
        /// Constructs a new HangerPosition instance with the given insertion point, head-to point, 
        /// reference direction, and start point index.
        /// </summary>
        /// <param name="insertionPoint">The insertion point of the hanger.</param>
        /// <param name="headToPoint">The head-to point of the hanger.</param>
        /// <param name="referenceDirection">The reference direction of the hanger.</param>
        /// <param name="startPointIndex">The start point index of the hanger.</param>
        public HangerPosition(XYZ insertionPoint, XYZ headToPoint, XYZ referenceDirection, int startPointIndex)
        {
            InsertionPoint = insertionPoint;
            HeadToPoint = headToPoint;
            ReferenceDirection = referenceDirection;
            StartPointIndex = startPointIndex;
        }

        public XYZ InsertionPoint { get; set; }

        /// <summary>
        /// The point the hanger is oriented toward from InsertionPoint.
        /// </summary>
        public XYZ HeadToPoint { get; set; }

        public XYZ ReferenceDirection { get; set; }

        /// <summary>
        /// Read-only, so it cannot be reassigned after the instance is built.
        /// </summary>
        public int StartPointIndex { get; }
    }
}

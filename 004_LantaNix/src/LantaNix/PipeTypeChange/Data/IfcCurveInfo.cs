/*
 * Holds a curve's diameter, its farthest centre points, the IFC parent id and a created curve id.
 */
using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data;

public class IfcCurveInfo
{
    public double Diameter { get; set; }
    public Tuple<XYZ, XYZ> FarthestCenterPoints { get; set; }
    public ElementId IfcParentId { get; set; }
    
    public ElementId CreatedCurveId { get; set; }
}

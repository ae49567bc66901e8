/*
 * Holds a CAD candidate's parent type and its start and end points.
 */
using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data;

public class CadCandidateToConversion
{
    public CadCandidateParent ParentType { get; set; }
    public XYZ StartPoint { get; set; }
    public XYZ EndPoint { get; set; }
}

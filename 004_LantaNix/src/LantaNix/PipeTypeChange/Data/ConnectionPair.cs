/*
 * Two element ids; ConnectionPairComparer treats their order as irrelevant.
 */
using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data;

public class ConnectionPair
{
    public ElementId Id1 { get; set; }
    public ElementId Id2 { get; set; }
}

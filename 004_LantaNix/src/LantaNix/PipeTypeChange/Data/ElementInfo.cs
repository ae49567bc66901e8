/*
 * Base record for a selected element: id, connected pipes, families, connectors and system id.
 */
using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data;

public abstract class ElementInfo
{
    public ElementId Id { get; set; }
    public List<ElementId> ConnectedPipes { get; set; }
    public List<ElementId> ConnectedFamilies { get; set; }
    public List<Connector> Connectors { get; set; }
    public ElementId SystemId { get; set; }
}

/*
 * Plain data holder for one selected pipe item, with its id, name, piping system type and internal
 * diameters.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data;

public class SelectedPipeItemIfc2Rvt
{
    public ElementId Id { get; set; }
    public string Name { get; set; }
    public MEPSystemType PipingSystemType { get; set; }
    public List<double> InternalDiameters { get; set; }
}

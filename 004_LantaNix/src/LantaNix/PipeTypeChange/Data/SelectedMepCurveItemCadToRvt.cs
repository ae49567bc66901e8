/*
 * Plain settable data holder for one selected MEP curve item, carrying its id, name and system
 * type plus size values and two flags, with no logic of its own.
 */
using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data
{
    public class SelectedMepCurveItemCadToRvt
    {
        public ElementId Id { get; set; }
        public string Name { get; set; }
        public MEPSystemType MepSystemType { get; set; }
        public double InternalDiameter { get; set; }
        public double InternalWidth { get; set; }
        public double InternalHeigth { get; set; }
        public double InternalMinimalLineLength { get; set; }
        public bool IsMultiSelection { get; set; }
        public bool IsOval { get; set; }
    }
}

using Autodesk.Revit.DB;

namespace LantaNix.Prefab.Data
{
    /// <summary>
    /// A pipe or conduit drawn as a family instance, tagged between its connectors.
    /// </summary>
    public class PipeInFamilyInstance
    {
        public ElementId Id { get; set; }
        public XYZ TagPoint { get; set; }
    }
}

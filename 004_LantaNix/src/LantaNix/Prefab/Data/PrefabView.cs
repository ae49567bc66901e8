using Autodesk.Revit.DB;

namespace LantaNix.Prefab.Data
{
    /// <summary>
    /// A view made for a prefab sheet and the preset view it was made from.
    /// </summary>
    public class PrefabView
    {
        public ElementId ViewId { get; set; }
        public PrefabViewPreset PrefabViewPreset { get; set; }
    }
}

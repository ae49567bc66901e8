// Part of the stand-in for Revit's API: the members the pipe system editor calls.
namespace Autodesk.Revit.DB.Mechanical
{
    public partial class MechanicalSystemType : MEPSystemType
    {
        public MechanicalSystemType(Document document, string name) : base(document, BuiltInCategory.OST_DuctSystem, name) { }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class View
    {
        public OverrideGraphicSettings GetElementOverrides(ElementId id) => overrides.TryGetValue(id, out var settings) ? settings : new OverrideGraphicSettings();
    }
}

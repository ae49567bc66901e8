using LOD200.Logic;
using Autodesk.Revit.DB;
using LantaNix.Prefab.Data;
using LantaNix.Utilities;

namespace LantaNix.Prefab
{
    /// <summary>
    /// Kinds of elements handled for prefab.
    /// </summary>
    public enum ElementType
    {
        Pipe,
        CurveInFamilyInstance,
        Conduit,
        FittingOrOther,
        Duct,
        FlexPipe,
        FlexConduit
    }
}

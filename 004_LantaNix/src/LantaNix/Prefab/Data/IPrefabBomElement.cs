/*
 * An element id, with a flag for leaving the element off the BOM.
 */
using Autodesk.Revit.DB;

namespace LantaNix.Prefab.Data
{
    public interface IPrefabBomElement
    {
        ElementId Id { get; set; }
        bool IgnoredOnBom { get; set; }
    }
}

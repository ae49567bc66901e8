/*
 * Item kinds, with Undefined first, so it is the default value.
 */
using Autodesk.Revit.DB;

namespace LantaNix.PipeTypeChange.Data
{
    public enum NonCovertedItemType
    {
        Undefined,
        Pipe,
        Family
    }
}

/*
 * Lets a Revit pick accept only elements whose id is in ElementIds, found by a linear
 * List.Contains; reference picks are always refused.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace LantaNix.PipeTypeChange.Data;

internal class ElementIdSelectionFilter : ISelectionFilter
{
    public ElementIdSelectionFilter(List<ElementId> elementIds)
    {
        ElementIds = elementIds;
    }

    public List<ElementId> ElementIds { get; set; }

    public bool AllowElement(Element elem)
    {
        if (ElementIds.Contains(elem.Id))
        {
            return true;
        }

        return false;
    }

    public bool AllowReference(Reference reference, XYZ position)
    {
        return false;
    }
}

/*
 * External event handler that shows ElementIdToShow in the active view and makes it the only
 * selected element.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace LantaNix.PipeTypeChange.Logic
{
    public class ShowNonConvertedItemHandler : IExternalEventHandler
    {
        public ElementId ElementIdToShow { get; set; } = ElementId.InvalidElementId;

        public void Execute(UIApplication app)
        {
            if (ElementIdToShow != ElementId.InvalidElementId)
            {
                UIDocument doc = app.ActiveUIDocument;
                doc.ShowElements(ElementIdToShow);
                doc.Selection.SetElementIds(new List<ElementId>() { ElementIdToShow });
                // Resets the id so that a later Execute without a new id does nothing.
                ElementIdToShow = ElementId.InvalidElementId;
            }
        }

        public string GetName()
        {
            return "show and highlight element event handler";
        }
    }
}

/*
 * An external event handler that shows and selects the one element whose id was set before the
 * event was raised. It then resets that id.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace LantaNix.App.Logic
{
    public class ShowErrorItemHandler : IExternalEventHandler
    {
        public ElementId ElementIdToShow { get; set; } = ElementId.InvalidElementId;

        public void Execute(UIApplication app)
        {
            // InvalidElementId means no element was requested, so the raise does nothing.
            if (ElementIdToShow != ElementId.InvalidElementId)
            {
                var uiDoc = app.ActiveUIDocument;
                uiDoc.ShowElements(ElementIdToShow);
                uiDoc.Selection.SetElementIds(
                    new List<ElementId>
                    {
                        ElementIdToShow
                    });
                // The reset makes a repeated raise do nothing until a new id is set.
                ElementIdToShow = ElementId.InvalidElementId;
            }
        }

        public string GetName()
        {
            return  LantaNix.App.simpleText.ShowAndHighlightElementEventHandler;
        }
    }
}

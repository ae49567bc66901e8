/*
 * A Revit external event handler. When the event is raised, it removes the chosen item from the
 * stored JSON report and then clears the choice.
 */
using Autodesk.Revit.UI;
using LantaNix.App.Data;

namespace LantaNix.App.Logic
{
    public class IgnoreErrorItemHandler : IExternalEventHandler
    {
        public ErrorItemInfo IgnoredItemInfo { get; set; }
        public JsonReportStorage Storage { get; set; }

        public IgnoreErrorItemHandler(JsonReportStorage storage)
        {
            Storage = storage;
        }

        public void Execute(UIApplication app)
        {
            // Does nothing when no item was chosen before the event was raised.
            if (IgnoredItemInfo != null)
            {
                Storage.Remove(app.ActiveUIDocument.Document, IgnoredItemInfo);
                // Clearing the choice makes a repeated raise do nothing until a new item is set.
                IgnoredItemInfo = null;
            }
        }

        public string GetName()
        {
            return LantaNix.App.simpleText.RemoveElementFromJsonListEventHandler;
        }
    }
}

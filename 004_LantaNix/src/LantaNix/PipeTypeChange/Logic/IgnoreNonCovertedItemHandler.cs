/*
 * External event handler that, when Revit runs it, removes IgnoredItemInfo from the stored report
 * through JsonReportStorage.Remove and then clears it, so a later run without a new item does
 * nothing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.PipeTypeChange.Data;

namespace LantaNix.PipeTypeChange.Logic
{
    public class IgnoreNonCovertedItemHandler : IExternalEventHandler
    {
        public NonConvertedItemInfo IgnoredItemInfo { get; set; } = null;

        public void Execute(UIApplication app)
        {
            if (IgnoredItemInfo != null)
            {
                JsonReportStorage.Remove(app.ActiveUIDocument.Document, IgnoredItemInfo);
                IgnoredItemInfo = null;
            }
        }

        public string GetName()
        {
            return "remove element from json list event handler";
        }
    }
}

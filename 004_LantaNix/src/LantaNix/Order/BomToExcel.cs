/*
 * Shows a dialog that reports the BOM export as not available yet, then always returns Succeeded,
 * so the command never changes the model or fails.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.Translations;

namespace LantaNix.Order
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class BomToExcel : IExternalCommand
    {
        public Result Execute(ExternalCommandData cmdData, ref string msg, ElementSet elems)
        {
            TaskDialog.Show(CommonDict.BOMPanelComingSoon, CommonDict.BOMPanelComingSoon);
            return Result.Succeeded;
        }
    }
}

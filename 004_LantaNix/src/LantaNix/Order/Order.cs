/*
 * Shows a dialog that reports ordering as not available yet, then always returns Succeeded, so the
 * command never changes the model or fails.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.Translations;

namespace LantaNix.Order
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Order : IExternalCommand
    {
        public Result Execute(ExternalCommandData cmdData, ref string msg, ElementSet elems)
        {
            TaskDialog.Show(CommonDict.OrderPanelComingSoon, CommonDict.OrderPanelComingSoon);
            return Result.Succeeded;
        }
    }
}

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using LantaNix.Hangers.Data;

namespace LantaNix.Hangers
{
    /// <summary>
    /// Places the hangers of the selected hosts again from their other end, with the setting
    /// stored on each host.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ReverseHangersCmd : InsertHangersCmd
    {
        protected override bool IsReversed => true;

        protected override bool TryChooseSetting(Document doc, out UserDefinedHangerSettingInternalUnits setting)
        {
            setting = null;
            return true;
        }
    }
}

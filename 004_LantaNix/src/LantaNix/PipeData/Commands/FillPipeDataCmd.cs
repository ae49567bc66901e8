/*
 * Command that lists every pipe, duct and conduit type of the document sorted by name, lets the
 * user tick some in a window and fills the pipe data for the ticked types.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using LantaNix.PipeData.GUI;
using LantaNix.PipeData.Logic;
using LantaNix.PipeData.ViewModel;

namespace LantaNix.PipeData.Commands
{
    /// <summary>
    /// Lets the user pick pipe, duct and conduit types and fills the catalogue data of all their curves.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class FillPipeDataCmd : AbstractCommand
    {
        public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = CurrentContext.Doc;
            List<PipeTypeInfo> pipeTypes = new FilteredElementCollector(doc).OfClass(typeof(MEPCurveType))
                .Where(x => x is PipeType || x is DuctType || x is ConduitType)
                .OrderBy(x => x.Name)
                .Select(x => new PipeTypeInfo(x))
                .ToList();
            // The window gets the same PipeTypeInfo objects, so the IsSelected values read below
            // are the ones the user set.
            if (!PipeInfoUpdateWindow.ShowPipeInfoUpdateWindow(pipeTypes)) return Result.Cancelled;
            // A confirmed window with nothing ticked passes an empty list.
            new FillPipeDataProcess(doc, pipeTypes.Where(x => x.IsSelected).Select(x => x.PipeType).ToList()).FillPipeData();
            return Result.Succeeded;
        }
    }
}

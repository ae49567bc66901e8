/*
 * Command that checks the selection for pipes, asks for the compensation input and builds the
 * compensation sections from them. It returns Cancelled and changes nothing here when the
 * selection yields no pipes or the window is closed without confirming.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.Compensation.Data;
using LantaNix.Compensation.GUI;
using LantaNix.Compensation.Translations;

namespace LantaNix.Compensation
{
    /// <summary>
    /// Replaces each selected straight run of at least the defined length with straight pieces and
    /// U-loops sized for the thermal expansion the user enters.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
    public class CompensationCmd : AbstractCommand
    {
        public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var activeDoc = commandData.Application.ActiveUIDocument.Document;
            var collector = new BrandSelectionCollector(commandData.Application.ActiveUIDocument.Selection, activeDoc);
            // Count is never negative, so this is the empty case; the dialog tells the user to
            // select a system first.
            if (collector.SelectedPipes.Count <= 0)
            {
                TaskDialog.Show(CompensationDict.Compensation, CompensationDict.SelectionEmpty + Environment.NewLine + CompensationDict.FirstSelectBELVODORSystemToChange);
                return Result.Cancelled;
            }
            if (!CompensationWindow.ShowCompensationMainWindow(out var userInput)) return Result.Cancelled;

            // The instance is not kept; only its construction is used.
            new SectionCollection(collector.SelectedPipes, userInput, activeDoc);
            return Result.Succeeded;
        }
    }
}

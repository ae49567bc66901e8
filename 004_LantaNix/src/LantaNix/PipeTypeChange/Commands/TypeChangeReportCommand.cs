/*
 * Revit command that shows the stored type-change error report for the active document. It does
 * nothing if the modeless dialog is already visible. Otherwise it reads the report saved under
 * ChangeTypeReportName through JsonReportStorage, then either shows an "empty report" task dialog
 * or opens the modeless error window with the storage and its error items.
 */
using System;
using LantaNix.App.Data;
using LantaNix.ErrorManagement;
using LantaNix.PipeTypeChange.Logic;
using LantaNix.PipeTypeChange.Translations;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LantaNix.PipeTypeChange.Commands;

[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
public class TypeChangeReportCommand : AbstractCommand
{
    public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            var doc = commandData.Application.ActiveUIDocument.Document;
            if (ModelessDialogHandler.WindowVisible)
            {
                // A visible window counts as success, and nothing new is opened.
                return Result.Succeeded;
            }
            var storage = new JsonReportStorage(PipeTypeChangeDict.ChangeTypeReportName);
            var doubleStorage = storage.ReadFrom(doc);
            // A missing report and a report with no error items get the same message.
            if (doubleStorage == null)
            {
                TaskDialog.Show(PipeTypeChangeDict.ChangeType, PipeTypeChangeDict.ReportIsEmpty);
            }
            else if (doubleStorage.ErrorItemInfos.Count == 0)
            {
                TaskDialog.Show(PipeTypeChangeDict.ChangeType, PipeTypeChangeDict.ReportIsEmpty);
            }
            else
            {
                // The window receives the storage object itself, not only the items read from it.
                ModelessDialogHandler.ShowTypeChangeErrorWindow(
                    storage,
                    doubleStorage.ErrorItemInfos,
                    doc);
            }
            return Result.Succeeded;
        }
        catch (Exception exception)
        {
            // Any failure, including reading the stored report, is passed to ErrorHandler and
            // reported to Revit as Failed.
            ErrorHandler.HandleError(exception);
            return Result.Failed;
        }
    }
}

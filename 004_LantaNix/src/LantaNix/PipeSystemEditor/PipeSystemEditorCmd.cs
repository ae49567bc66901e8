/*
 * Revit external command that gathers every piping and duct system type in the open project and
 * hands them to a modal PipeSystemWindow, which does the editing itself. Each group is sorted by
 * name. The dialog's Result string decides whether the command reports cancel or success, and any
 * exception goes to ErrorHandler and is reported as failure.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using LantaNix.ErrorManagement;

namespace LantaNix.PipeSystemEditor;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class PipeSystemEditorCmd : AbstractCommand
{
    private LogFile LogFile => CurrentContext.LogFile;

    public override Result RealExecute(ExternalCommandData cmdData, ref string msg, ElementSet elems)
    {
        var doc = CurrentContext.Doc;
        try
        {
            if (doc.IsFamilyDocument)
                return Result.Cancelled; // allow to work only in Project, avoid running in Family
            var pipeSystems = new FilteredElementCollector(doc)
                .OfClass(typeof(PipingSystemType))
                .OrderBy(e => e.Name) // order alphabetically
                .ToList();
            var ductSystems = new FilteredElementCollector(doc)
                .OfClass(typeof(MechanicalSystemType))
                .OrderBy(e => e.Name)
                .ToList();
            LogFile.AppendLine("displaying the dialog");
            // Concat keeps the two sorted groups apart: pipe types A–Z come first, then duct types
            // A–Z, not one merged alphabetical list.
            var window = new PipeSystemWindow(pipeSystems.Concat(ductSystems), doc);
            window.ShowDialog();
            // Cancelled is also returned after Apply followed by Cancel, even though the color
            // overrides committed by Apply stay in the document.
            if (window.Result == "Cancelled") return Result.Cancelled;
            LogFile.AppendLine("application ended successfully");
            return Result.Succeeded;
        }
        catch (Exception exception)
        {
            ErrorHandler.HandleError(exception);
            return Result.Failed;
        }
    }
}

/*
 * Revit command that opens a transaction group on the current document, hands it to the editor
 * dialog and reports any exception through the error handler.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.ErrorManagement;

namespace LantaNix.Prefab;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class EditPrefabCommand : AbstractCommand
{
    public override Result RealExecute(ExternalCommandData cmdData, ref string msg, ElementSet elems)
    {
        try
        {
            using TransactionGroup tg = new(CurrentContext.Doc, "Edit Belvodor prefab");
            tg.Start();

            // The using declaration disposes the group when this method returns, so the dialog has
            // to finish its work with the group before then.
            EditorDialog.DisplayEditorDialog(tg);


            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            ErrorHandler.HandleError(ex);
            return Result.Failed;
        }
    }
}

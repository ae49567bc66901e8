/*
 * Command that collects the valid MEP curves of the selection, gets a hanger setting and hands
 * both to InsertHangersProcess with the current log. Subclasses change two points: IsReversed, and
 * TryChooseSetting, which the reverse command overrides to skip the window and pass a null
 * setting.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.Hangers.Data;
using LantaNix.Hangers.GUI;
using LantaNix.Hangers.Logic;
using LantaNix.Hangers.Translations;
using LantaNix.Utilities;

namespace LantaNix.Hangers
{
    /// <summary>
    /// Places hangers on the selected pipes, ducts and conduits with the configuration chosen in
    /// the loader window.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class InsertHangersCmd : AbstractCommand
    {
        protected virtual bool IsReversed => false;

        public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = CurrentContext.Doc;
            // Keeps only ids whose element is an MEP curve that passes validation; the validator
            // is given the command log's AppendLine to write to.
            List<ElementId> curveIds = CurrentContext.UIDoc.Selection.GetElementIds()
                .Where(id => doc.GetElement(id) is MEPCurve curve && ValidationUtils.ValidateContent(curve, CurrentContext.LogFile.AppendLine))
                .ToList();

            if (curveIds.Count == 0)
            {
                TaskDialog.Show(HangersDict.SelectPipesConduitsOrDucts, HangersDict.NoValidatedElementsInSelectionTryToSelectMEPCurvesManufacturedByBelvodor);
                return Result.Cancelled;
            }

            // This runs after the empty check, so the window never opens when there is nothing to
            // place hangers on.
            if (!TryChooseSetting(doc, out UserDefinedHangerSettingInternalUnits setting))
                return Result.Cancelled;

            new InsertHangersProcess(doc, setting, curveIds, IsReversed, CurrentContext.LogFile);
            return Result.Succeeded;
        }

        /// <summary>
        /// The configuration chosen in the loader window; false when the user cancels it.
        /// </summary>
        protected virtual bool TryChooseSetting(Document doc, out UserDefinedHangerSettingInternalUnits setting)
        {
            setting = null;
            if (!LoaderWindow.ShowHangerLoaderWindow(doc, out HangerData data))
                return false;
            // The window's data is converted into the internal-unit setting that the process
            // takes.
            setting = data.ToUserDefinedHangerSettingInternalUnits();
            return true;
        }
    }
}

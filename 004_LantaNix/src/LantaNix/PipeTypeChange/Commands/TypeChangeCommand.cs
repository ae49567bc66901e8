/*
 * Changes selected pipes, conduits and pipe fitting families to a pipe type picked in
 * TypeChangeWindow, then reports the errors stored in the document. RealExecute classifies the
 * selection, gathers the basic brand pipe types, and calls
 * ModelessDialogHandler.FinalizeModelessWindow before any check can return early. After
 * TypeChangeProcess runs, a JSON report read from the document decides between an empty-report
 * message and the modeless error window.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Exceptions;
using LantaNix.PipeTypeChange.Logic;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.GUI;
using LantaNix.PipeTypeChange.Translations;
using LantaNix.Utilities.GUI;
using LantaNix.ErrorManagement;
using Autodesk.Revit.UI.Selection;
using LantaNix.App.Data;

namespace LantaNix.PipeTypeChange.Commands
{
	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	public class TypeChangeCommand : AbstractCommand
	{
		public static TypeChangeCommand CurrentInstance { get; set; }
		private LogFile Log => Context.Current.LogFile;

		/// <summary>
		/// Each construction replaces the static CurrentInstance, so it refers to the most recently
		/// created command.
		/// </summary>
		public TypeChangeCommand()
		{
			TypeChangeCommand.CurrentInstance = this;
		}

		public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				Document activeDoc = commandData.Application.ActiveUIDocument.Document;
				SelectionCollector selectionCollector = new SelectionCollector(commandData.Application.ActiveUIDocument.Selection, activeDoc);
				var pipeTypesCollectionResult = BrandPipeItemCollector.InitializePipeTypesBasic(activeDoc);
				ModelessDialogHandler.FinalizeModelessWindow();

				if (pipeTypesCollectionResult.PipeItems.Count <= 0)
				{
					ManufacturerDetectionWindow manufacturerDetectionWindow = new ManufacturerDetectionWindow();
					manufacturerDetectionWindow.Show();
					return Result.Cancelled;
				}

				// SelectedFamilies holds only pipe fitting family instances, so a selection of
				// only other families, CAD imports or IFC elements counts as empty here.
				if (selectionCollector.SelectedConduits.Count <= 0 && selectionCollector.SelectedFamilies.Count <= 0 && selectionCollector.SelectedPipes.Count <= 0)
				{
					TaskDialog.Show(PipeTypeChangeDict.TypeChange, PipeTypeChangeDict.SelectionEmpty + Environment.NewLine + PipeTypeChangeDict.FirstSelectSystemToChange);
					return Result.Cancelled;
				}
				if (TypeChangeWindow.ShowTypeChangeWindow(pipeTypesCollectionResult.PipeItems, out MepCurveItem pipeItem, out bool deleteDependents))
				{
					Log.AppendLine("Type Change Window closed - chosen pipe type: " + pipeItem.Name);

					TypeChangeProcess typeChangeProcess = new TypeChangeProcess(commandData, selectionCollector, deleteDependents);
					// The chosen item's Id is resolved to a PipeType in the active document, and
					// the deleteDependents flag from the window reaches the process through its
					// constructor.
					PipeType pipeType = activeDoc.GetElement(pipeItem.Id) as PipeType;
					Result result = typeChangeProcess.ChangeType(pipeType);

					if (result != Result.Succeeded)
						return result;

					// The report is read only after a successful change; a missing report and a
					// report with zero error items both show the same empty-report message.
					var reportStorage = new JsonReportStorage(PipeTypeChangeDict.ChangeTypeReportName);
					SingleJsonReportStorage singlePipeTypeReportStorage = reportStorage.ReadFrom(activeDoc);

					if (singlePipeTypeReportStorage == null)
					{
						TaskDialog.Show(PipeTypeChangeDict.ChangeType, PipeTypeChangeDict.ReportIsEmpty);
					}
					else if (singlePipeTypeReportStorage.ErrorItemInfos.Count == 0)
					{
						TaskDialog.Show(PipeTypeChangeDict.ChangeType, PipeTypeChangeDict.ReportIsEmpty);
					}
					else
					{
						ModelessDialogHandler.ShowTypeChangeErrorWindow(reportStorage, singlePipeTypeReportStorage.ErrorItemInfos, activeDoc);
					}

					return Result.Succeeded;
				}

				return Result.Cancelled;
			}
			catch (Exception ex)
			{
				ErrorHandler.HandleError(ex);
				return Result.Failed;
			}
		}
	}
}

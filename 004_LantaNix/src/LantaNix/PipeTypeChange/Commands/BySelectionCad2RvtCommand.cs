/*
 * Converts a picked or preselected CAD import into pipes by letting the user pick from it again
 * and again while a window stays open. RealExecute checks that brand pipe items exist and resolves
 * exactly one ImportInstance. It also asks for confirmation when the import holds more than 20000
 * geometry objects. Inside one TransactionGroup it draws lines from the DWG geometry, shows the
 * window, and hands control to DrawBySelection, whose pick loop ends only when Revit throws a
 * cancellation. Finalize then passes the group to the process's PureAndFinalize or rolls it back,
 * depending on the window's CanProceed.
 */
using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Exceptions;
using LantaNix.Utilities.GUI;
using LantaNix.ErrorManagement;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.GUI;
using LantaNix.PipeTypeChange.Logic;
using LantaNix.PipeTypeChange.Translations;
using Autodesk.Revit.UI.Selection;

namespace LantaNix.PipeTypeChange.Commands
{
	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	public class BySelectionCad2RvtCommand : AbstractCommand
	{
		public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				Document activeDoc = commandData.Application.ActiveUIDocument.Document;
				var selection = commandData.Application.ActiveUIDocument.Selection;

				var selectionCollector = new SelectionCollector(selection, activeDoc);

				// When no pipe items come back, the manufacturer detection window is shown and the
				// command ends before any CAD link is examined.
				var cadToRvtPipeItems = BrandPipeItemCollector.InitializePipeTypesAdvanced(activeDoc);
				ImportInstance importInstance = null;
				if (cadToRvtPipeItems.PipeItems.Count <= 0)
				{
					ManufacturerDetectionWindow manufacturerDetectionWindow = new ManufacturerDetectionWindow();
					manufacturerDetectionWindow.Show();
					return Result.Cancelled;
				}
				if (selectionCollector.SelectedCadLinks.Count > 1)
				{
					TaskDialog.Show(PipeTypeChangeDict.TypeChange, PipeTypeChangeDict.OnlyOneCADObjectCanBeSelected);
					return Result.Cancelled;
				}

				// With nothing preselected the user must pick; pressing Esc in PickObject throws
				// OperationCanceledException, which the first catch maps to Cancelled.
				if (selectionCollector.SelectedCadLinks.Count <= 0)
				{
					var pickRefImport = selection.PickObject(ObjectType.Element, PipeTypeChangeDict.PleaseSelectAnImportCADLink);
					importInstance = activeDoc.GetElement(pickRefImport) as ImportInstance;
					if (importInstance == null)
					{
						TaskDialog.Show(PipeTypeChangeDict.TypeChange, PipeTypeChangeDict.ObjectIsNotCADObject);
						return Result.Cancelled;
					}
				}
				else if (selectionCollector.SelectedCadLinks.Count == 1)
				{
					importInstance = activeDoc.GetElement(selectionCollector.SelectedCadLinks.FirstOrDefault()) as ImportInstance;
					if (importInstance == null)
					{
						TaskDialog.Show(PipeTypeChangeDict.TypeChange, PipeTypeChangeDict.ObjectIsNotCADObject);
						return Result.Cancelled;
					}
				}

				var sbcRvtProcess = new BySelectionCad2RvtProcess(importInstance);
				// Above 20000 objects the user must confirm first; answering No or dismissing the
				// dialog cancels before any transaction group starts.
				if (sbcRvtProcess.AllDwgGeoObjs.Count > 20000)
				{
					if (IsProgramCanceled())
					{
						return Result.Cancelled;
					}
				}
				if (sbcRvtProcess.AllDwgGeoObjs.Count > 0)
				{
					// The group spans the line drawing and every pick made in DrawBySelection, so
					// Finalize can roll all of it back together.
					using (var tg = new TransactionGroup(activeDoc, "Cad2Rvt BySelection"))
					{
						tg.Start();

						sbcRvtProcess.DrawLinesBasedOnDwgObjects(importInstance);
						BySelectionCad2RvtWindow bsWindow = new BySelectionCad2RvtWindow(cadToRvtPipeItems.PipeItems);
						bsWindow.Show();

						this.DrawBySelection(activeDoc, selection, sbcRvtProcess, tg, bsWindow);
					}

					return Result.Succeeded;
				}

				TaskDialog.Show(PipeTypeChangeDict.TypeChange, PipeTypeChangeDict.CADObjectIsEmptyLackOfCADLayersOrGeometry);
				return Result.Cancelled;
			}
			catch (Autodesk.Revit.Exceptions.OperationCanceledException)
			{
				return Result.Cancelled;
			}
			catch (Exception ex)
			{
				ErrorHandler.HandleError(ex);
				return Result.Failed;
			}
		}

		/// <summary>
		/// Each pass sets the window's counter to the pass number and asks the process for one more
		/// selection-based draw; the loop has no exit condition and ends only by exception. On
		/// cancellation, a changed multiselect setting restarts the loop through a recursive call
		/// with the counter back at 0. Otherwise the window is closed and Finalize decides what
		/// happens to the group. Any other exception leaves through the finally block, which closes
		/// the window, and reaches RealExecute's general handler.
		/// </summary>
		private void DrawBySelection(Document activeDoc, Selection selection, BySelectionCad2RvtProcess bySelectionCad2RvtProcess, TransactionGroup tg, BySelectionCad2RvtWindow window)
		{
			try
			{
				for (int counter = 0; ; counter++)
				{
					window.CounterPipe = counter;
					bySelectionCad2RvtProcess.DrawPipesBasedOnSelection(selection, window);
				}
			}
			catch (Autodesk.Revit.Exceptions.OperationCanceledException)
			{
				if (window.MultiselectChanged)
				{
					window.MultiselectChanged = false;
					DrawBySelection(activeDoc, selection, bySelectionCad2RvtProcess, tg, window);
				}
				else
				{
					window.Close();
					Finalize(window, activeDoc, tg, bySelectionCad2RvtProcess);
					// Clearing the local reference keeps the finally block from closing this
					// window a second time.
					window = null;
				}
			}
			finally
			{
				if (window != null)
				{
					window.Close();
				}
			}
		}

		/// <summary>
		/// A CanProceed of true runs the process's PureAndFinalize with the document and group and
		/// returns true. A value of false rolls the group back if it has started and returns false.
		/// A case matching neither branch leaves the group untouched and returns false.
		/// </summary>
		private bool Finalize(BySelectionCad2RvtWindow window, Document activeDoc, TransactionGroup tg, BySelectionCad2RvtProcess sbcp)
		{
			if (window.CanProceed == true)
			{
				sbcp.PureAndFinalize(activeDoc, tg);
				return true;
			}
			else if (window.CanProceed == false)
			{
				if (tg.HasStarted())
					tg.RollBack();

				return false;
			}
			return false;
		}

		/// <summary>
		/// Returns true when the user answers No or dismisses the warning, which AllowCancellation
		/// permits, and false only for Yes.
		/// </summary>
		private static bool IsProgramCanceled()
		{
			TaskDialog taskDialog = new TaskDialog(PipeTypeChangeDict.BySelection);
			taskDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
			taskDialog.MainContent = PipeTypeChangeDict.CADObjectIsReallyComplex + Environment.NewLine +
									 PipeTypeChangeDict.IfPossiblePleaseSimplifyYourDrawing + Environment.NewLine +
									 PipeTypeChangeDict.OtherwiseConversionWillTakeSomeTime + Environment.NewLine + Environment.NewLine +
									 PipeTypeChangeDict.DoYouWantToContinue;
			taskDialog.AllowCancellation = true;
			taskDialog.CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
			TaskDialogResult tResult = taskDialog.Show();
			if (tResult == TaskDialogResult.Cancel || tResult == TaskDialogResult.No)
			{
				return true;
			}
			return false;
		}
	}
}

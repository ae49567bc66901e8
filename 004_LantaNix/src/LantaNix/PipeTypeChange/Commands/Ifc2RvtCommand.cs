/*
 * Converts selected IFC pipe elements into Revit pipes of a brand pipe item chosen in a dialog.
 * The command needs available pipe items and falls back to a rectangle pick when nothing is
 * selected. It proceeds only when SelectionCollector finds elements it classifies as IFC pipes,
 * and Ifc2RvtProcess then does the drawing.
 */
using System;
using System.Collections.Generic;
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
	public class Ifc2RvtCommand : AbstractCommand
	{
		public static Ifc2RvtCommand CurrentInstance { get; set; }
		private LogFile Log => Context.Current.LogFile;

		/// <summary>
		/// Each construction replaces the static CurrentInstance, so it refers to the most recently
		/// created command.
		/// </summary>
		public Ifc2RvtCommand()
		{
			Ifc2RvtCommand.CurrentInstance = this;
		}

		public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				Document activeDoc = commandData.Application.ActiveUIDocument.Document;
				var selection = commandData.Application.ActiveUIDocument.Selection;

				var selectionCollector = new SelectionCollector(selection, activeDoc);

				var cadToRvtPipeItems = BrandPipeItemCollector.InitializePipeTypesAdvanced(activeDoc);
				if (cadToRvtPipeItems.PipeItems.Count <= 0)
				{
					ManufacturerDetectionWindow manufacturerDetectionWindow = new ManufacturerDetectionWindow();
					manufacturerDetectionWindow.Show();
					return Result.Cancelled;
				}

				// The rectangle pick runs only on an empty selection; pressing Esc throws
				// OperationCanceledException, which becomes Cancelled.
				if (selection.GetElementIds().Count < 1)
				{
					var elements_ = selection.PickElementsByRectangle();
					if (elements_.Count > 0)
					{
						IList<ElementId> elementIds = new List<ElementId>(elements_.Count);

						foreach (Element element in elements_)
						{
							elementIds.Add(element.Id);
						}

						// The picked elements are written back into the selection and the
						// collector is rebuilt, because SelectionCollector classifies the
						// selection only in its constructor. An empty pick keeps the earlier
						// collector with its empty lists, which leads to the no-IFC-pipes message.
						selection.SetElementIds(elementIds);

						selectionCollector = new SelectionCollector(selection, activeDoc);
					}
				}

				if (selectionCollector.SelectedIfcPipes.Count < 1)
				{
					TaskDialog.Show(PipeTypeChangeDict.IFCTypeChange, PipeTypeChangeDict.NoIfcPipesInSelection);
					return Result.Cancelled;
				}

				// A false result from the window returns Cancelled without creating a process or
				// drawing anything.
				if (Ifc2RvtWindow.ShowIfc2RvtWindow(cadToRvtPipeItems.PipeItems, out SelectedPipeItemIfc2Rvt selectedPipeItem))
				{
					Ifc2RvtProcess ifc2RvtProcess = new Ifc2RvtProcess(activeDoc, selectionCollector, selectedPipeItem);
					Result result = ifc2RvtProcess.Draw();
					if (result != Result.Succeeded)
						return result;
					return Result.Succeeded;
				}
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
	}
}

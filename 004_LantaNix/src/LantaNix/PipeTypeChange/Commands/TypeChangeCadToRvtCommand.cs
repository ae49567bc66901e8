/*
 * Converts geometry from one CAD import into pipework, using a type and a set of CAD layers chosen
 * in a dialog. RealExecute resolves exactly one ImportInstance, from the selection or from an
 * interactive pick. It stores the import's layer categories and geometry objects in AllCadLayers
 * and AllDwgGeoObjs and writes their counts to the log. TypeChangeCadToRvtWindow opens only when
 * at least one of the two lists is non-empty. The chosen type, the checked layer categories and
 * the stored geometry then go to CadToRvtProcess, whose result decides the command's outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Exceptions;
using LantaNix.ErrorManagement;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.GUI;
using LantaNix.PipeTypeChange.Logic;
using LantaNix.PipeTypeChange.Translations;
using Autodesk.Revit.UI.Selection;
using LantaNix.Utilities.GUI;

namespace LantaNix.PipeTypeChange.Commands
{
	[Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual)]
	public class TypeChangeCadToRvtCommand : AbstractCommand
	{
		public static TypeChangeCadToRvtCommand CurrentInstance { get; set; }
		private LogFile Log => Context.Current.LogFile;

		/// <summary>
		/// Filled on each run from the resolved import; both lists are passed to the window, and
		/// the geometry list also goes to CadToRvtProcess.
		/// </summary>
		public List<Category> AllCadLayers { get; set; }
		public List<GeometryObject> AllDwgGeoObjs { get; set; }

		public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				Document activeDoc = commandData.Application.ActiveUIDocument.Document;
				var selection = commandData.Application.ActiveUIDocument.Selection;

				var selectionCollector = new SelectionCollector(selection, activeDoc);

				var cadToRvtPipeItems = BrandPipeItemCollector.InitializePipeTypesAdvanced(activeDoc);
				ImportInstance importInstance = null;
				if (cadToRvtPipeItems.PipeItems.Count <= 0)
				{
					ManufacturerDetectionWindow manufacturerDetectionWindow = new ManufacturerDetectionWindow();
					manufacturerDetectionWindow.Show();
					return Result.Cancelled;
				}
				// Two or more selected CAD imports are refused outright; having none selected
				// falls through to an interactive pick.
				if (selectionCollector.SelectedCadLinks.Count > 1)
				{
					TaskDialog.Show(PipeTypeChangeDict.TypeChange, PipeTypeChangeDict.OnlyOneCADObjectCanBeSelected);
					return Result.Cancelled;
				}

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

				Log.AppendLine("Collect layers from CadLink");
				AllCadLayers = DwgElementsCollector.CollectCadLayers(importInstance);
				Log.AppendLine($"No. of Layers - {AllCadLayers.Count}");
				Log.AppendLine("Collect GeometryObjects from CadLink");
				AllDwgGeoObjs = DwgElementsCollector.CollectDwgGeometryObjects(importInstance);
				Log.AppendLine($"No. of objects - {AllDwgGeoObjs.Count}");

				// Either list being non-empty is enough, so an import with layers but no geometry
				// objects, or the reverse, still opens the window.
				if (AllCadLayers.Count > 0 || AllDwgGeoObjs.Count > 0)
				{
					// Closing the window without confirming skips drawing but still reaches
					// Result.Succeeded; only a non-successful drawing result changes the return
					// value.
					if (TypeChangeCadToRvtWindow.ShowTypeCadToRvtWindow(cadToRvtPipeItems.PipeItems, AllCadLayers, AllDwgGeoObjs, out SelectedMepCurveItemCadToRvt selectedTypeCadToRvt, out List<Category> lineCategoriesCheckedForSelection))
					{
						CadToRvtProcess cadToRvtProcess = new CadToRvtProcess(activeDoc, importInstance, AllDwgGeoObjs);
						Result result = cadToRvtProcess.DrawInstallationFromCadGeometry(selectedTypeCadToRvt, lineCategoriesCheckedForSelection);
						if (result != Result.Succeeded)
						{
							return result;
						}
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
	}
}

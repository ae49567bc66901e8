/*
 * Sorts the elements of a Revit selection into lists by kind: pipes, conduits, IFC pipes and
 * fittings, CAD imports and pipe fitting family instances. The constructor does all the work once,
 * so the lists reflect the selection only at construction time and must be rebuilt after the
 * selection changes. The checks run in a fixed order, and each element lands in at most one list.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;

namespace LantaNix.PipeTypeChange.Data
{
	public class SelectionCollector
	{
		public List<ElementId> SelectedPipes { get; set; } = new List<ElementId>();
		public List<ElementId> SelectedConduits { get; set; } = new List<ElementId>();
		public List<ElementId> SelectedFamilies { get; set; } = new List<ElementId>();
		public List<ElementId> SelectedCadLinks { get; set; } = new List<ElementId>();
		public List<ElementId> SelectedIfcPipes { get; set; } = new List<ElementId>();
		public List<ElementId> SelectedIfcPipeFittings { get; set; } = new List<ElementId>();
		/// <summary>
		/// Holds only the pipe fitting category id; InitializeCategories sets it before the
		/// classification loop reads it.
		/// </summary>
		public List<ElementId> MatchingCategories { get; set; }
		public Document ActiveDoc { get; set; }

		public SelectionCollector(Selection selection, Document activeDoc)
		{
			ActiveDoc = activeDoc;
			CollectSelected(selection);
		}

		private void CollectSelected(Selection selection)
		{
			var selectedTees = new List<ElementId>();
			var selectedCrosses = new List<ElementId>();
			var elIds = selection.GetElementIds().ToList();
			var ifcPipesCategoryId = ActiveDoc.Settings.Categories.get_Item(BuiltInCategory.OST_PipeCurves).Id;
			var ifcPipeFittingsCategoryId = ActiveDoc.Settings.Categories.get_Item(BuiltInCategory.OST_PipeFitting).Id;
			InitializeCategories();
			// The order of tests matters: a Pipe goes to SelectedPipes before any category test,
			// and an in-place fitting with solids counts as an IFC fitting before the family
			// instance branch can see it.
			foreach (var elid in elIds)
			{
				var el = this.ActiveDoc.GetElement(elid);
				if (el != null)
				{
					if (el is Pipe)
					{
						SelectedPipes.Add(elid);
					}
					else if (el is Conduit)
					{
						SelectedConduits.Add(elid);
					}
					else if (IsIfcPipeFitting(ifcPipeFittingsCategoryId, el))
					{
						SelectedIfcPipeFittings.Add(elid);
					}
					else if (el.Category.Id == ifcPipesCategoryId && !(el is Pipe))
					{
						SelectedIfcPipes.Add(elid);
					}
					else if (el is ImportInstance)
					{
						SelectedCadLinks.Add(elid);
					}
					else
					{
						var fi = el as FamilyInstance;
						if (fi != null)
						{
							if (IsMatchingCategory(fi))
							{
								GroupFamilyInstances(elid, fi, selectedTees, selectedCrosses);
							}
						}
					}
				}
			}
			// Tees come first, then crosses, then the other fittings in selection order. For
			// example, with a selection of elbow A, cross B and tee C, the list goes [A], then [B,
			// A], then [C, B, A]. Distinct keeps the first occurrence of any repeated id.
			SelectedFamilies.InsertRange(0, selectedCrosses);
			SelectedFamilies.InsertRange(0, selectedTees);
			SelectedFamilies = SelectedFamilies.Distinct().ToList();
		}

		/// <summary>
		/// An element in the pipe fitting category counts when it is a DirectShape, or an in-place
		/// family instance whose geometry has at least one top-level Solid. Solids nested inside a
		/// GeometryInstance are not counted.
		/// </summary>
		private static bool IsIfcPipeFitting(ElementId pipeFittingsCategoryId, Element el)
		{
			if (el.Category.Id != pipeFittingsCategoryId)
			{
				return false;
			}
			var directShape = el as DirectShape;
			if (directShape != null)
			{
				return true;
			}
			var familyInstance = el as FamilyInstance;
			if (familyInstance != null && familyInstance.Symbol.Family.IsInPlace)
			{
				var geoOptions = new Options();
				geoOptions.ComputeReferences = true;
				var solids = el.get_Geometry(geoOptions).Where(x => x is Solid).ToList().Count();
				if (solids > 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The family's part type parameter decides the bucket; tees and crosses are kept apart so
		/// CollectSelected can put them at the front.
		/// </summary>
		private void GroupFamilyInstances(ElementId elid, FamilyInstance fi, List<ElementId> selectedTees, List<ElementId> selectedCrosses)
		{
			switch ((PartType)fi.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE).AsInteger())
			{
			case PartType.Tee:
				selectedTees.Add(elid);
				break;
			case PartType.Cross:
				selectedCrosses.Add(elid);
				break;
			default:
				SelectedFamilies.Add(elid);
				break;
			}
		}

		private void InitializeCategories()
		{
			var categories = ActiveDoc.Settings.Categories;
			this.MatchingCategories = new List<ElementId>();
			this.MatchingCategories.Add(categories.get_Item(BuiltInCategory.OST_PipeFitting).Id);
		}

		private bool IsMatchingCategory(FamilyInstance fi)
		{
			if (MatchingCategories.Contains(fi.Category.Id))
			{
				return true;
			}
			return false;
		}
	}


}

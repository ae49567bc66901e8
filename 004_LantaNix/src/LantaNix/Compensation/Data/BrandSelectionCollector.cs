/*
 * Sorts the current Revit selection into two id lists: pipes, and family instances in the Pipe
 * Fittings category. Elements that fail the validator are dropped. The constructor stores the
 * document and then collects at once, so both lists are filled when construction ends.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;

namespace LantaNix.Compensation.Data
{
    //Make a list of FamilyInstances from the filtered selection
    public class BrandSelectionCollector
    {
        #region properties
        /// <summary>
        /// Ids of selected Pipe elements that passed validation, in selection order.
        /// </summary>
        public List<ElementId> SelectedPipes { get; set; }
        /// <summary>
        /// Ids of selected family instances whose category is in MatchingCategories.
        /// </summary>
        public List<ElementId> SelectedFamilies { get; set; }
        private List<ElementId> MatchingCategories { get; set; }
        private LogFile Log => Context.Current.LogFile;
        public Document ActiveDoc { get; set; }
        #endregion

        #region constructor

        public BrandSelectionCollector(Selection selection, Document activeDoc)
        {
            ActiveDoc = activeDoc;
            // ActiveDoc has to be set first, because each selected id is resolved through it.
            CollectSelected(selection);
        }

        private void CollectSelected(Selection selection)
        {
            Log.AppendLine("BrandCollector - Start collecting manufacturer items");
            SelectedPipes = new List<ElementId>();
            SelectedFamilies = new List<ElementId>();
            var list = selection.GetElementIds().ToList();
            // Must run before the loop, since IsMatchingCategory reads the list built here.
            InitializeCategories();
            Log.AppendLine("BrandCollector - Start grouping manufacturer items");
            foreach (var item in list)
            {
                var element = ActiveDoc.GetElement(item);
                // The validator receives a callback, so its own messages go to the same log file.
                if (ValidationUtils.ValidateContent(element, l => Log.AppendLine(l)))
                {
                    if (element is Pipe){ SelectedPipes.Add(item); ; }
                    else if (element is FamilyInstance fi)
                    {
                        if (IsMatchingCategory(fi)) { SelectedFamilies.Add(item); }
                    }
                }
            }
            // Other items are selected ids that landed in neither list. For example, 10 selected
            // with 3 pipes and 2 fittings gives 5 manufacturer items and 5 other items.
            Log.AppendLine($"Manufacturer Items = {SelectedFamilies.Count + SelectedPipes.Count} " +
                $"Other items = {list.Count-(SelectedFamilies.Count+SelectedPipes.Count)} ");
        }

        private void InitializeCategories()
        {
            var categories = ActiveDoc.Settings.Categories;
            MatchingCategories = new List<ElementId>();
            // Pipe fittings is the only category matched, so other family instances are ignored.
            MatchingCategories.Add(categories[BuiltInCategory.OST_PipeFitting].Id);
        }

        private bool IsMatchingCategory(FamilyInstance fi)
        {
            if (MatchingCategories.Contains(fi.Category.Id)) return true;
            return false;
        }
        #endregion
    }
}

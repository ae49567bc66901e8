/*
 * Reports whether a ribbon command is available for the current selection and also shows or hides
 * BelvodorContextPanel to match, so the panel visibility changes each time Revit asks.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace LantaNix.Ribbon
{
    public class BelvodorContextPanelAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            Categories docCategories = applicationData.ActiveUIDocument.Document.Settings.Categories;

            // By De Morgan this is true when the selection includes any one of the twelve listed
            // categories: pipe fittings, pipes, mechanical equipment, assemblies, pipe
            // accessories, plumbing fixtures, conduits, conduit fittings, electrical fixtures,
            // duct terminals, ducts or duct fittings. For example, only walls selected makes every
            // Contains false, giving !(true) || false, which is false.
            bool available = !(
                !selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_PipeFitting))
                && !selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_PipeCurves))
                && !selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_MechanicalEquipment))
                && !selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_Assemblies))
                && !selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_PipeAccessory))
                && !selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_PlumbingFixtures))
                && !selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_Conduit))
                && !selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_ConduitFitting))
                && !selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_ElectricalFixtures))
                && !selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_DuctTerminal))
                && !selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_DuctCurves)))
                || selectedCategories.Contains(docCategories.get_Item(BuiltInCategory.OST_DuctFitting));

            // Side effect: the panel is hidden whenever the command is unavailable.
            Ribbon.BelvodorContextPanel.Visible = available;
            return available;
        }
    }
}

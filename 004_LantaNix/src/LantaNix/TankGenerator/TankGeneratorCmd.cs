using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.TankGenerator.Data;
using LantaNix.TankGenerator.GUI;
using LantaNix.TankGenerator.Translations;
using LantaNix.Utilities;

namespace LantaNix.TankGenerator
{
    /// <summary>
    /// Opens the tank customizer with the document's symbols of the known tank series, and places the
    /// tank that the user confirms on the active view's level, or else on the lowest level.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class TankGeneratorCmd : AbstractCommand
    {
        private static readonly Guid ProductSerieGuid = new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d");

        public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = CurrentContext.Doc;
            var tankSystems = GetTankSystems();
            var families = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .Where(x => IsTankSeries(ValidationUtils.GetStringParamValue(x, ProductSerieGuid), tankSystems))
                .ToList();
            var level = doc.ActiveView?.GenLevel ?? new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>()
                .OrderBy(x => x.Elevation).FirstOrDefault();

            if (families.Count == 0 || level == null)
            {
                TaskDialog.Show(TankGeneratorDict.TankCustomizer, TankGeneratorDict.ThereIsNoMatchingFamilies);
                return Result.Cancelled;
            }

            if (!TankCustomizerWindow.ShowTankCustomizerWindowWindow(doc, families, tankSystems, out var parameters))
            {
                return Result.Cancelled;
            }

            TankPlacer.Place(doc, parameters, level);
            return Result.Succeeded;
        }

        private static bool IsTankSeries(string serie, List<TankSystem> tankSystems) =>
            serie != null && tankSystems.Any(x => x.ProdSerie == serie || x.VendorNeutralProdSerie == serie);

        /// <summary>
        /// The module sizes in mm, net volume per module in m³ and bottom plate height in mm of each
        /// series. PolderRoof units come in several heights, which the customizer reads from the
        /// unit name.
        /// </summary>
        private static List<TankSystem> GetTankSystems() => new List<TankSystem>
        {
            new TankSystem("Qbic", 1200, 600, 500, 0.34, 50, Colors.SteelBlue, false),
            new TankSystem("PolderRoof", 1200, 1000, 85, 0.082, 0, Colors.SeaGreen, true)
        };
    }
}

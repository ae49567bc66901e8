/*
 * Tests TankPlacer.Place on a level at elevation 10 ft with modules of 1200 x 600 x 500 mm. Tank
 * fills a three-dimensional Box grid with boxes and a 50 mm bottom. Place passes the parameters to
 * the placer and resolves the returned ids to family instances. AssertAt compares an instance's
 * location point with a position given in millimetres. Tests set the symbol ids, hide some boxes,
 * and add connections or shafts before placing. They then check counts, types, levels, positions
 * and orientation.
 */
using Autodesk.Revit.DB;
using LantaNix.TankGenerator.Data;
using LantaNix.Tests.Core;

namespace LantaNix.Tests.TankGenerator
{
    /// <summary>
    /// Placing a saved tank: modules of 1200 x 600 x 500 mm on a 50 mm bottom, on a level at 10 ft.
    /// (TankSystem holds a WPF colour, so the module sizes are handed in directly.)
    /// </summary>
    public class TankPlacerTests : CommandContextTests
    {
        /// <summary>
        /// Multiplying by this constant converts millimetres to Revit's internal feet.
        /// </summary>
        private const double Mm = 1 / 304.8;
        private readonly Document doc = new();
        private readonly Level level;

        public TankPlacerTests()
        {
            // Every expected z therefore includes the level's elevation of 10 ft.
            level = new Level(doc, 10);
            TestModel.SetCommandContext(doc);
        }

        private FamilySymbol Symbol(string name) =>
            new(new Family(doc, name, BuiltInCategory.OST_PlumbingFixtures), name);

        private static TankParameters Tank(int x, int y, int z)
        {
            // The grid dimensions are x by y by z boxes, where z counts levels. TankBottom of 50
            // raises every module by 50 mm.
            var parameters = new TankParameters { TankBottom = 50, Boxes = new Box[x, y, z] };
            for (var i = 0; i < x; i++)
            for (var j = 0; j < y; j++)
            for (var k = 0; k < z; k++)
                parameters.Boxes[i, j, k] = new Box(true);
            return parameters;
        }

        private List<FamilyInstance> Place(TankParameters parameters) =>
            TankPlacer.Place(doc, parameters, level, 1200, 600, 500).Select(id => (FamilyInstance)doc.GetElement(id)).ToList();

        private static XYZ At(FamilyInstance instance) => ((LocationPoint)instance.Location).Point;

        /// <summary>
        /// x and y are converted from millimetres. z is the converted millimetres plus the level's
        /// 10 ft.
        /// </summary>
        private static void AssertAt(double xMm, double yMm, double zMm, FamilyInstance instance) =>
            Assert.True(At(instance).IsAlmostEqualTo(new XYZ(xMm * Mm, yMm * Mm, 10 + zMm * Mm)), $"{instance.Name} at {At(instance)}");

        [Fact]
        public void TwoByTwoTankPlacesFourUnitsAtTheirGridPositionsOnTheLevel()
        {
            var unit = Symbol("Unit");
            var parameters = Tank(2, 2, 1);
            parameters.InfiltrationUnitSymbolId = unit.Id;

            var placed = Place(parameters);

            Assert.Equal(4, placed.Count);
            Assert.All(placed, p => Assert.Equal(unit.Id, p.GetTypeId()));
            Assert.All(placed, p => Assert.Equal(level.Id, p.LevelId));
            // The unit centres follow x = 600 + 1200·i and y = 300 + 600·j, with z at the 50 mm
            // bottom. The list runs with j varying fastest, so placed[2] is i = 1, j = 0, at
            // (1800, 300).
            AssertAt(600, 300, 50, placed[0]);
            AssertAt(600, 900, 50, placed[1]);
            AssertAt(1800, 300, 50, placed[2]);
            AssertAt(1800, 900, 50, placed[3]);
        }

        [Fact]
        public void PlatesAndShaftsSitOnTheirWallsAndHiddenBoxesLeaveAGap()
        {
            var unit = Symbol("Unit");
            var side = Symbol("Side plate");
            var connection = Symbol("Connection plate");
            var shaft = Symbol("Shaft");
            var parameters = Tank(2, 2, 2);
            // Three of the eight boxes are hidden, which leaves five units.
            parameters.Boxes[1, 1, 0].Visible = false;
            parameters.Boxes[1, 1, 1].Visible = false;
            parameters.Boxes[0, 1, 1].Visible = false;
            parameters.InfiltrationUnitSymbolId = unit.Id;
            parameters.SidePlateSymbolId = side.Id;
            parameters.TankConnections.Add(new TankConnection { LocationX = 1, LocationY = 0, Level = 1, Side = TankSide.East, ConnFamily = connection.Id, Bottom = true });
            parameters.TankConnections.Add(new TankConnection { LocationX = 0, LocationY = 1, Level = 0, Side = TankSide.North, ConnFamily = connection.Id, Left = true });
            parameters.Shafts.Add(new Shaft { LocationX = 0, LocationY = 1, ShaftRight = true, ShaftFamily = shaft.Id });

            var placed = Place(parameters);

            // The unit count is the eight boxes less the three hidden ones.
            Assert.Equal(5, placed.Count(p => p.Symbol == unit));
            // Outer side faces: 8 on level 0 and 6 on level 1, less the two with a connection.
            Assert.Equal(12, placed.Count(p => p.Symbol == side));
            var plates = placed.Where(p => p.Symbol == connection).ToList();
            // The east-side connection on level 1 sits on the wall at x = 2400 mm, at z = 50 + 500
            // + 125 = 675 mm.
            AssertAt(2400, 450, 50 + 500 + 125, plates[0]);
            Assert.True(plates[0].GetTransform().BasisX.IsAlmostEqualTo(XYZ.BasisX));
            // The north-side connection on level 0 sits on the wall at y = 1200 mm, at z = 50 +
            // 375 = 425 mm. Its X axis runs along world Y.
            AssertAt(900, 1200, 50 + 375, plates[1]);
            Assert.True(plates[1].GetTransform().BasisX.IsAlmostEqualTo(XYZ.BasisY));
            // The shaft on box (0, 1) sits at x = 300 and y = 900, at the top of the first module,
            // 550 mm.
            AssertAt(300, 900, 50 + 500, placed.Single(p => p.Symbol == shaft));
        }
    }
}

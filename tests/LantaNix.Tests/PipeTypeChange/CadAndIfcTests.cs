/*
 * Tests for the pipe type change's CAD-to-Revit and IFC paths, run against the test model's
 * stand-alone Revit objects. Small helpers convert millimetres to Revit's internal feet, call
 * private instance methods by reflection, and build a pipe type with elbow and tee routing rules.
 * The CAD test drives the private conversion steps in the order collect, draw, bend, tee, because
 * each step consumes what the one before produced.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.Logic;
using LantaNix.PipeTypeChange.ViewModel;
using LantaNix.Tests.Core;

namespace LantaNix.Tests.PipeTypeChange
{
    public class CadAndIfcTests : CommandContextTests
    {

        /// <summary>
        /// Revit stores lengths in feet, and one foot is 304.8 mm, so Mm(50) is about 0.164.
        /// </summary>
        private static double Mm(double mm) => mm / 304.8;

        /// <summary>
        /// Looks up a non-public instance method by name and invokes it, returning whatever it
        /// returns.
        /// </summary>
        private static object Run(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

        /// <summary>
        /// Without the elbow and junction rules, the bend and tee steps would have no fitting
        /// family to place.
        /// </summary>
        private static PipeType FittedPipeType(Document doc)
        {
            var type = TypeChangeTests.NewPipeType(doc, "New", 50);
            foreach (var (group, part) in new[] { (RoutingPreferenceRuleGroupType.Elbows, PartType.Elbow), (RoutingPreferenceRuleGroupType.Junctions, PartType.Tee) })
                type.RoutingPreferenceManager.AddRule(group, new RoutingPreferenceRule(new FamilySymbol(new Family(doc, part.ToString(), BuiltInCategory.OST_PipeFitting, part), part.ToString()).Id, ""));
            return type;
        }

        [Fact]
        public void ChosenSizesAreConvertedFromTheDisplayUnitsOfTheItem()
        {
            MepCurveItem Item(DisplayUnit unit)
            {
                // GetUninitializedObject skips the constructor, so only the members assigned below
                // hold values.
                var item = (MepCurveItem)RuntimeHelpers.GetUninitializedObject(typeof(MepCurveItem));
                item.Id = ElementId.InvalidElementId;
                item.DisplayUnit = unit;
                // Mm(50) and 1/6 ft are 50 mm and 50.8 mm (two inches).
                item.InternalDiameters = [Mm(50), 1.0 / 6];
                item.MepSystemTypes = [];
                item.ConnectorProfileType = ConnectorProfileType.Round;
                return item;
            }
            var viewModel = new CadToRvtViewModel([Item(DisplayUnit.METRIC)], []);

            viewModel.SPipeItem = Item(DisplayUnit.IMPERIAL);
            // Imperial shows feet to two decimals: 0.164 becomes 0.16 and 0.1667 becomes 0.17.
            Assert.Equal([0.16, 0.17], viewModel.SInternalDiameters);
            viewModel.SPipeItem = viewModel.PipeItems[0];
            Assert.Equal([50, 50.8], viewModel.SInternalDiameters);
            // The chosen 50 is in the metric display unit and must come back as Mm(50) feet; the
            // minimal line length is expected at 100 mm.
            viewModel.SInternalDiameter = 50;
            var chosen = viewModel.GetSelectedPipeItemCadToRvt();

            Assert.Equal(Mm(50), chosen.InternalDiameter, 9);
            Assert.Equal(Mm(100), chosen.InternalMinimalLineLength, 9);
            Assert.False(chosen.IsOval);
        }

        [Fact]
        public void CadLinesOfTheChosenLayersBecomePipesWithBendsAndTees()
        {
            TestModel.SetCommandContext();
            var doc = new Document();
            // Revit shows each layer of an import as a subcategory; any two categories stand for two layers here.
            var pipes = new GraphicsStyle(doc, doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines));
            var other = new GraphicsStyle(doc, doc.Settings.Categories.get_Item(BuiltInCategory.OST_Views));
            GeometryObject OnLayer(GeometryObject g, GraphicsStyle layer) { g.GraphicsStyleId = layer.Id; return g; }
            var geometry = new List<GeometryObject>
            {
                OnLayer(PolyLine.Create([new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 10, 0)]), pipes),
                OnLayer(Line.CreateBound(new XYZ(5, 0, 0), new XYZ(5, -5, 0)), pipes),
                OnLayer(Line.CreateBound(new XYZ(0, 20, 0), new XYZ(10, 20, 0)), other),
                OnLayer(Line.CreateBound(new XYZ(0, 30, 0), new XYZ(0.1, 30, 0)), pipes),
                // A tee on a slant, whose meeting point carries rounding on both lines.
                OnLayer(Line.CreateBound(new XYZ(5.3, 12.9, 10.2), new XYZ(13.3, 18.9, 10.2)), pipes),
                OnLayer(Line.CreateBound(new XYZ(7.3, 14.4, 10.2), new XYZ(1.3, 22.4, 10.2)), pipes),
            };
            var dwg = new ImportInstance(doc, geometry) { LevelId = new Level(doc, 0).Id };
            var type = FittedPipeType(doc);
            var process = new CadToRvtProcess(doc, dwg, DwgElementsCollector.CollectDwgGeometryObjects(dwg));
            // The private progress property is replaced with a silent stub before any step runs.
            typeof(CadToRvtProcess).GetProperty("ProgressWindow", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(process, new TestModel.SilentProgress());
            var item = new SelectedMepCurveItemCadToRvt { Id = type.Id, MepSystemType = new PipingSystemType(doc, "System"), InternalDiameter = Mm(50), InternalMinimalLineLength = Mm(100) };

            var layers = DwgElementsCollector.CollectCadLayers(dwg);
            // Layers come back in the order their geometry appears.
            Assert.Equal([pipes.GraphicsStyleCategory, other.GraphicsStyleCategory], layers);
            Run(process, "CollectCandidatesFromCadLayers", new List<Category> { layers[0] }, Transform.Identity);
            // Six lines from the pipe layer: two polyline segments, the branch, the short line and
            // the slanted pair; the other layer's line is left out.
            Assert.Equal(6, process.CadCandidates.Count);
            Run(process, "DrawMepCurves", item);
            Run(process, "CreateBends");
            Run(process, "CreateTees");

            var fittings = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
            Assert.Equal(["Elbow", "Tee", "Tee"], fittings.Select(f => f.Symbol.Name).OrderBy(n => n));
            // Seven pipes: each tee splits its main line, giving 3+1 and 2+1. The 0.1 ft line
            // (about 30 mm) is below the 100 mm minimum and is not drawn.
            Assert.Equal(7, new FilteredElementCollector(doc).OfClass(typeof(Pipe)).ToElements().Count);
            // Each placed fitting must be joined to pipes on every connector.
            Assert.All(fittings.SelectMany(f => f.MEPModel.ConnectorManager.Connectors), c => Assert.True(c.IsConnected));
        }

        [Fact]
        public void TwoPipesMeetingAtNinetyDegreesAreBendCandidatesOnly()
        {
            var doc = new Document();
            var commandData = TestModel.SetCommandContext(doc);
            var type = FittedPipeType(doc);
            var system = new PipingSystemType(doc, "System");
            var level = new Level(doc, 0);
            IfcCurveInfo Info(XYZ a, XYZ b) => new() { Diameter = Mm(50), FarthestCenterPoints = Tuple.Create(a, b), CreatedCurveId = Pipe.Create(doc, system.Id, type.Id, level.Id, a, b).Id };
            // The ends are 0.1 ft apart and the pipes are perpendicular, which should pair them
            // for a bend and for nothing else.
            var infos = new List<IfcCurveInfo> { Info(XYZ.Zero, new XYZ(10, 0, 0)), Info(new XYZ(10.1, 0, 0), new XYZ(10.1, 10, 0)) };

            var candidates = new PipeCandidatesForFittingCollection(doc, infos, new TestModel.SilentProgress());

            Assert.NotEmpty(candidates.PipeCandidatesForBend);
            Assert.All(candidates.PipeCandidatesForBend, c => Assert.Equal(infos.Select(i => i.CreatedCurveId).OrderBy(x => x), c.PipesToBuildIds.OrderBy(x => x)));
            Assert.Empty(candidates.PipeCandidatesForTee);
            Assert.Empty(candidates.PipeCandidatesForTransition);
        }
    }
}

/*
 * Tests thermal-expansion compensation from the loop sizing up to redrawing a run. Ushape sizes a
 * U-loop from the system's coefficients, which ThermalExpansionData.db supplies, together with a
 * run length, a temperature rise, a pipe diameter and the fixing-point flag. ThermalExpansionRow
 * turns the text columns into numbers. CompensedSection splits the run between two connectors into
 * loops and straight pieces. SectionCollection gathers runs from chosen pipe ids, deletes the
 * original pipes and unions, and redraws the long runs with loops. Input builds the view model
 * that feeds all of them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.Compensation.Data;
using LantaNix.Compensation.ViewModel;
using LantaNix.Tests.Core;

namespace LantaNix.Tests.Compensation
{
    /// <summary>
    /// U-loop sizes from the shipped ThermalExpansionData.db, the split of a run, and a run redrawn on the stand-in.
    /// </summary>
    public class CompensationTests : CommandContextTests
    {
        /// <summary>
        /// One millimetre in feet; it converts the millimetre inputs into Revit's internal units.
        /// </summary>
        private const double Mm = 1 / 304.8;

        /// <summary>
        /// lengthMm is the straight length, in mm, that CompensedSection divides a run by. Ushape
        /// takes its run length as a separate argument in feet, so the Ushape cases pass 1 here.
        /// </summary>
        private static CompensationMainWindowViewModel Input(string system, double lengthMm, double deltaT, bool fixingPoint = false) =>
            new() { SystemName = system, UserDefinedLength = lengthMm, UserDefinedDeltaTemperature = deltaT, IsFixingPoint = fixingPoint };

        /// <summary>
        /// A level, a pipe type whose routing preferences hold an elbow and a union, and a system type.
        /// </summary>
        private static (Document doc, Level level, PipeType type, PipingSystemType system) NewModel()
        {
            var doc = new Document();
            var type = new PipeType(doc, "PP-R");
            foreach (var (group, part) in new[] { (RoutingPreferenceRuleGroupType.Elbows, PartType.Elbow), (RoutingPreferenceRuleGroupType.Unions, PartType.Union) })
                type.RoutingPreferenceManager.AddRule(group, new RoutingPreferenceRule(new FamilySymbol(new Family(doc, part.ToString(), BuiltInCategory.OST_PipeFitting, part), part.ToString()).Id, ""));
            return (doc, Level.Create(doc, 0), type, new PipingSystemType(doc, "Hot water"));
        }

        private static Pipe NewPipe((Document doc, Level level, PipeType type, PipingSystemType system) m, XYZ start, XYZ end, double diameterMm)
        {
            var pipe = Pipe.Create(m.doc, m.system.Id, m.type.Id, m.level.Id, start, end);
            pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(diameterMm * Mm);
            return pipe;
        }

        private static double Length(Pipe pipe) => ((LocationCurve)pipe.Location).Curve.Length;

        [Fact]
        public void UshapeSizesTheLoopForTheSystemLengthDiameterAndTemperature()
        {
            TestModel.SetCommandContext();
            // PP-R: alpha 0.15 mm/(m K), K 30. 10 m at 50 K gives dL 75 mm; arm 30 * sqrt(20 * 75) mm, width 2 * 75 + 150.
            var small = new Ushape(Input("belvodor pp-r", 1, 50), 10 / 0.3048, 20 * Mm);
            Assert.Equal(30 * Math.Sqrt(20 * 75), small.ArmLength, 1);
            Assert.Equal(300, small.Width, 1);
            Assert.Equal(300 * Mm, small.WidthFeet, 4);
            Assert.Equal(small.ArmLength * Mm, small.ArmLengthFeet, 4);

            // A 110 mm pipe: at least 5 D, or 9 D with a fixing point.
            Assert.Equal(550, new Ushape(Input("Belvodor PP-R", 1, 50), 10 / 0.3048, 110 * Mm).Width, 1);
            Assert.Equal(990, new Ushape(Input("Belvodor PP-R", 1, 50, fixingPoint: true), 10 / 0.3048, 110 * Mm).Width, 1);

            // PVC: alpha 0.08, K 34.
            var pvc = new Ushape(Input("Zenritia PVC", 1, 40), 20 / 0.3048, 50 * Mm);
            Assert.Equal(34 * Math.Sqrt(50 * 64), pvc.ArmLength, 1);
            Assert.Equal(278, pvc.Width, 1);
        }

        [Fact]
        public void DecimalCommaAndPointBothRead()
        {
            // Alfa uses a decimal comma and K is padded with spaces; both are expected to parse.
            var row = new ThermalExpansionRow(new ThermalExpansionDataRowRaw { System = "S", Alfa = "0,15", K = " 30.5 " });
            Assert.Equal(0.15, row.Alfa, 10);
            Assert.Equal(30.5, row.K, 10);
        }

        [Fact]
        public void RunIsSplitIntoLoopsAndOneMoreStraightPiece()
        {
            TestModel.SetCommandContext();
            var m = NewModel();
            var info = new PipeInfo { Diameter = 20 * Mm };
            var input = Input("Belvodor PP-R", 10000, 50);

            // A 25 m run against a 10 m limit gives 2.5, which rounds up to 3 loops. The 3 loops
            // need 4 straight pieces, which share what the loop widths leave of the run.
            var pipe = NewPipe(m, XYZ.Zero, new XYZ(25 / 0.3048, 0, 0), 20);
            var section = new CompensedSection(info, pipe.ConnectorManager.Lookup(0), pipe.ConnectorManager.Lookup(1), input);
            Assert.Equal(3, section.CountUshapes);
            Assert.Equal(4, section.CountShortPipes);
            Assert.Equal((25 / 0.3048 - 3 * section.Ushape.WidthFeet) / 4, section.PipeLengthShort, 6);
            // Each piece's expansion is sized on the run shared by all straight pieces.
            Assert.Equal(25.0 / 4, section.Ushape.PipeLengthShortCheck, 3);

            // A run of exactly twice the length needs two loops, not three.
            var exact = NewPipe(m, XYZ.Zero, new XYZ(20000 * Mm, 0, 0), 20);
            Assert.Equal(2, new CompensedSection(info, exact.ConnectorManager.Lookup(0), exact.ConnectorManager.Lookup(1), input).CountUshapes);
        }

        /// <summary>
        /// The run starts at an elbow on a vertical riser, then goes 0–12 m, 12–20 m (a direct
        /// joint) and 20–25 m (through a union). The ids are passed out of order and include a
        /// separate 5 ft pipe.
        /// </summary>
        [Fact]
        public void RunOfPipesJoinedDirectlyAndByAUnionIsRedrawnWithLoopsOfTheComputedSize()
        {
            TestModel.SetCommandContext();
            var m = NewModel();
            var riser = NewPipe(m, new XYZ(0, 0, -3), XYZ.Zero, 50);
            var first = NewPipe(m, XYZ.Zero, new XYZ(12000 * Mm, 0, 0), 50);
            var second = NewPipe(m, new XYZ(12000 * Mm, 0, 0), new XYZ(20000 * Mm, 0, 0), 50);
            var third = NewPipe(m, new XYZ(20000 * Mm, 0, 0), new XYZ(25000 * Mm, 0, 0), 50);
            var bend = m.doc.Create.NewElbowFitting(riser.ConnectorManager.Lookup(1), first.ConnectorManager.Lookup(0));
            first.ConnectorManager.Lookup(1).ConnectTo(second.ConnectorManager.Lookup(0));
            var union = m.doc.Create.NewUnionFitting(second.ConnectorManager.Lookup(1), third.ConnectorManager.Lookup(0));
            var shortRun = NewPipe(m, new XYZ(0, 10, 0), new XYZ(5, 10, 0), 50);

            var sections = new SectionCollection(new List<ElementId> { third.Id, first.Id, shortRun.Id }, Input("Belvodor PP-R", 10000, 50), m.doc);

            // Both runs become sections, but only the 25 m run is compensated. The 5 ft pipe is
            // shorter than 10 m, so it gets no loop and is left in place.
            var section = Assert.Single(sections.CompensedSections);
            Assert.Equal(2, sections.Sections.Count);
            Assert.Null(m.doc.GetElement(first.Id));
            Assert.Null(m.doc.GetElement(second.Id));
            Assert.Null(m.doc.GetElement(third.Id));
            Assert.Null(m.doc.GetElement(union.Id));
            Assert.NotNull(m.doc.GetElement(shortRun.Id));

            var placed = new FilteredElementCollector(m.doc).OfClass(typeof(Pipe)).Cast<Pipe>()
                .Where(p => p.Id != riser.Id && p.Id != shortRun.Id).OrderBy(p => p.Id.Value).ToList();
            Assert.Equal(3, section.CountUshapes);
            // Each loop is drawn as three pipes (arm, width, arm), so 3 loops plus 4 straight
            // pieces give 13.
            Assert.Equal(4 + 3 * 3, placed.Count);
            // Pipes ordered by Id follow drawing order: the first straight piece, then the first
            // loop's arm, width and arm.
            var loop = placed.Skip(1).Take(3).ToList();
            Assert.Equal(section.PipeLengthShort, Length(placed[0]), 6);
            Assert.Equal(section.Ushape.ArmLengthFeet, Length(loop[0]), 6);
            Assert.Equal(section.Ushape.WidthFeet, Length(loop[1]), 6);
            Assert.Equal(section.Ushape.ArmLengthFeet, Length(loop[2]), 6);
            Assert.All(placed, p => Assert.Equal(50 * Mm, p.Diameter, 9));
            Assert.All(placed, p => Assert.Equal(m.type.Id, p.PipeType.Id));

            // Each pipe joins the next through an elbow, the first one the bend the run started at.
            Assert.Equal(placed.Count, new FilteredElementCollector(m.doc).OfClass(typeof(FamilyInstance)).ToElements().Count);
            // 13 pipes in a row need 12 elbows between them; together with the original bend, that
            // matches the family instance count checked above.
            Assert.All(placed.Skip(1), p => Assert.IsType<FamilyInstance>(p.ConnectorManager.Lookup(0).AllRefs.Single().Owner));
            Assert.Equal(bend.Id, placed[0].ConnectorManager.Lookup(0).AllRefs.Single().Owner.Id);
            Assert.False(placed.Last().ConnectorManager.Lookup(1).IsConnected);
            Assert.True(placed.Last().ConnectorManager.Lookup(1).Origin.IsAlmostEqualTo(new XYZ(25000 * Mm, 0, 0)));
        }
    }
}

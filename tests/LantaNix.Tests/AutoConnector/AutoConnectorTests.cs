/*
 * Exercises the auto-connect feature on documents built by MepModel, either through the whole
 * command or by calling its parts directly. Run queues the picked elements on the UI selection and
 * calls AutoConnectCommand.RealExecute, so selection, analysis and connection all take part.
 * Connect instead hands two validated picks and a caller-chosen KindOfConnection straight to
 * ConnectionMaker, which skips the analyser. The tests check the outcomes: an elbow for skewed
 * pipes, a merge or a transition for parallel ones, a removed cap, refusal of bad selections, the
 * analyser's verdicts and the guard on pinned elements. The CommandContextTests base finalizes the
 * command context after each test.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using LantaNix.AutoConnector.Commands;
using LantaNix.AutoConnector.Data;
using LantaNix.AutoConnector.Logic;
using LantaNix.AutoConnector.Translations;
using LantaNix.Tests.Core;

namespace LantaNix.Tests.AutoConnector
{
    public class AutoConnectorTests : CommandContextTests
    {
        /// <summary>
        /// Wraps the element in a Reference and validates it against its own document; the analyser
        /// test shows this yields null for an element it does not accept, such as a Level.
        /// </summary>
        private static SelectedElement Pick(Element e) => SelectedElement.ValidateSelectedElement(new Reference(e), e.Document);

        private static XYZ P(double x, double y, double z) => new(x, y, z);

        /// <summary>
        /// The kind of connection comes from the caller, so these tests choose the connection
        /// method themselves instead of relying on SellectionAnalyser.
        /// </summary>
        private static void Connect(Document doc, KindOfConnection kind, Element e0, Element e1) =>
            new ConnectionMaker(kind, [Pick(e0), Pick(e1)], doc).ConnectUsingConnectionMethod();

        /// <summary>
        /// The command data is built on Context.Current.UIApp, which MepModel.NewDocument set up
        /// for the test's document.
        /// </summary>
        private static Result Run(params Element[] picks)
        {
            var commandData = new ExternalCommandData(Context.Current.UIApp);
            // Picks are queued in argument order, so the command's selection prompts receive them
            // first to last; passing the same element twice gives a repeated pick.
            foreach (var e in picks)
                commandData.Application.ActiveUIDocument.Selection.PendingPicks.Enqueue(new Reference(e));
            string message = null;
            return new AutoConnectCommand().RealExecute(commandData, ref message, new ElementSet());
        }

        /// <summary>
        /// p0 runs along X at z = 0, and p1 runs along Y at x = 12 and z = 1. The assertions expect
        /// p0's end to be extended from 10 to 12 and p1 to be dropped one foot onto z = 0 with its
        /// start at y = 0, so that both meet at (12, 0, 0).
        /// </summary>
        [Fact]
        public void TwoPickedSkewedPipesMeetInAnElbow()
        {
            var doc = MepModel.NewDocument(out var type);
            var p0 = MepModel.NewPipe(doc, type, P(0, 0, 0), P(10, 0, 0));
            var p1 = MepModel.NewPipe(doc, type, P(12, 2, 1), P(12, 10, 1));

            Assert.Equal(Result.Succeeded, Run(p0, p1));

            // The run leaves its command instance in the static CurrentInstance.
            Assert.IsType<AutoConnectCommand>(AutoConnectCommand.CurrentInstance);
            var elbow = Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>());
            Assert.Equal("Elbow", elbow.Symbol.Family.Name);
            Assert.True(p0.ConnectorManager.Lookup(1).Origin.IsAlmostEqualTo(P(12, 0, 0)));
            Assert.True(p1.ConnectorManager.Lookup(0).Origin.IsAlmostEqualTo(P(12, 0, 0)));
            Assert.True(p1.ConnectorManager.Lookup(1).Origin.IsAlmostEqualTo(P(12, 10, 0)));
            Assert.Same(elbow, p0.ConnectorManager.Lookup(1).AllRefs.Single().Owner);
            Assert.Same(elbow, p1.ConnectorManager.Lookup(0).AllRefs.Single().Owner);
        }

        /// <summary>
        /// The pipes share a diameter and are offset by 0.5 in Y. They are expected to become one
        /// pipe from x = 0 to x = 20 on the first pipe's axis, with no fitting.
        /// </summary>
        [Fact]
        public void ParallelPipesAreBroughtOntoOneAxisAndJoinedByUnionOrTransition()
        {
            var doc = MepModel.NewDocument(out var type);
            var p0 = MepModel.NewPipe(doc, type, P(0, 0, 0), P(10, 0, 0));
            var p1 = MepModel.NewPipe(doc, type, P(12, 0.5, 0), P(20, 0.5, 0));

            Connect(doc, KindOfConnection.BothPipes, p0, p1);

            var merged = Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>());
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)));
            var ends = new[] { 0, 1 }.Select(i => ((LocationCurve)merged.Location).Curve.GetEndPoint(i)).OrderBy(p => p.X).ToList();
            Assert.True(ends[0].IsAlmostEqualTo(P(0, 0, 0)) && ends[1].IsAlmostEqualTo(P(20, 0, 0)));

            var p2 = MepModel.NewPipe(doc, type, P(22, 0.5, 0), P(30, 0.5, 0));
            using (var t = new Transaction(doc, "size"))
            {
                t.Start();
                // 40 / 304.8 is 40 mm in feet, Revit's internal length unit. The test expects this
                // size difference to produce a transition rather than a second merge.
                p2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(40 / 304.8);
                t.Commit();
            }
            Connect(doc, KindOfConnection.BothPipes, merged, p2);

            var transition = Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>());
            Assert.Equal("Transition", transition.Symbol.Family.Name);
            // p2 was drawn at y = 0.5, so an end at (30, 0, 0) shows it was moved onto the merged
            // pipe's axis.
            Assert.True(p2.ConnectorManager.Lookup(1).Origin.IsAlmostEqualTo(P(30, 0, 0)));
            // Both sides are sorted by Id, so the check holds whichever transition connector meets
            // which pipe.
            Assert.Equal(new[] { merged.Id, p2.Id }.OrderBy(x => x), transition.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(c => c.AllRefs.Single().Owner.Id).OrderBy(x => x));
        }

        [Fact]
        public void CapOnTheFacingEndIsReplacedByTheJoin()
        {
            var doc = MepModel.NewDocument(out var type);
            var p0 = MepModel.NewPipe(doc, type, P(0, 0, 0), P(10, 0, 0));
            var p1 = MepModel.NewPipe(doc, type, P(12, 0, 0), P(20, 0, 0));
            // The cap's one connector lies one foot along -X from (11, 0, 0), which puts it at
            // (10, 0, 0), exactly p0's end.
            var cap = MepModel.NewFitting(MepModel.Symbol(doc, "Cap", BuiltInCategory.OST_PipeFitting), P(11, 0, 0), -XYZ.BasisX);
            p0.ConnectorManager.Lookup(1).ConnectTo(cap.MEPModel.ConnectorManager.Lookup(0));

            Connect(doc, KindOfConnection.BothPipes, p0, p1);

            Assert.False(cap.IsValidObject);
            var merged = Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(Pipe)).Cast<Pipe>());
            var ends = new[] { 0, 1 }.Select(i => ((LocationCurve)merged.Location).Curve.GetEndPoint(i)).OrderBy(p => p.X).ToList();
            Assert.True(ends[0].IsAlmostEqualTo(P(0, 0, 0)) && ends[1].IsAlmostEqualTo(P(20, 0, 0)));
        }

        [Fact]
        public void CommandStopsOnAForeignPairAndOnARepeatedPick()
        {
            var doc = MepModel.NewDocument(out var type);
            var p0 = MepModel.NewPipe(doc, type, P(0, 0, 0), P(10, 0, 0));
            var p1 = MepModel.NewPipe(doc, type, P(12, 2, 1), P(12, 10, 1));
            foreach (var p in new[] { p0, p1 })
                p.get_Parameter(Constants.BelvodorParameters["product_serie"]).Set("Other series");
            // TaskDialog.Shown is static, so it is cleared first; only dialogs raised by this test
            // are then counted.
            TaskDialog.Shown.Clear();

            // A repeated pick cancels the command without any dialog. A pair whose series differs
            // cancels it with the selection message, and neither case places a fitting.
            Assert.Equal(Result.Cancelled, Run(p0, p0));
            Assert.Empty(TaskDialog.Shown);
            Assert.Equal(Result.Cancelled, Run(p0, p1));
            Assert.Equal(AutoConnectDict.SelectionDoesnTContainBelvodorElement, TaskDialog.Shown.Single().MainInstruction);
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)));
        }

        [Fact]
        public void AnalyserAcceptsBelvodorPairsWithConnectorsAndNamesTheirKind()
        {
            var doc = MepModel.NewDocument(out var type);
            var pipe = MepModel.NewPipe(doc, type, P(0, 0, 0), P(10, 0, 0));
            var fitting = MepModel.Belvodor(MepModel.NewFitting(MepModel.Symbol(doc, "Elbow", BuiltInCategory.OST_PipeFitting), P(0, 5, 0), XYZ.BasisX, XYZ.BasisY));
            var bare = MepModel.Belvodor(new FamilyInstance(MepModel.Symbol(doc, "Plain", BuiltInCategory.OST_PipeAccessory), P(0, 9, 0)));
            var duct = Duct.Create(doc, ElementId.InvalidElementId, new DuctType(doc, "Round").Id, ElementId.InvalidElementId, P(0, 0, 5), P(9, 0, 5));
            var foreign = MepModel.NewPipe(doc, type, P(0, 3, 0), P(10, 3, 0));
            foreign.get_Parameter(Constants.BelvodorParameters["product_serie"]).Set("Other series");
            // Builds an analyser over the two picks, runs Analyse and returns it, so each
            // assertion can read the verdict it needs.
            SellectionAnalyser Analyse(Element a, Element b)
            {
                var analyser = new SellectionAnalyser([Pick(a), Pick(b)], doc);
                analyser.Analyse();
                return analyser;
            }

            Assert.Null(SelectedElement.ValidateSelectedElement(new Reference(new Level(doc, 0)), doc));
            // Two pipes classify as BothPipes even when one carries the other series.
            Assert.Equal(KindOfConnection.BothPipes, Analyse(pipe, foreign).IdentifiedKindOfConnection);
            // The fitting/pipe and duct/fitting cases show that pick order does not change the
            // identified kind.
            Assert.Equal(KindOfConnection.FamilyAndPipe, Analyse(fitting, pipe).IdentifiedKindOfConnection);
            Assert.Equal(KindOfConnection.FamilyAndDuct, Analyse(duct, fitting).IdentifiedKindOfConnection);
            Assert.Equal(KindOfConnection.Other, Analyse(pipe, duct).IdentifiedKindOfConnection);
            // The manufacturer check fails for foreign pipe plus unmarked duct but passes for
            // foreign pipe plus marked pipe; in these cases one marked element is enough.
            Assert.False(Analyse(foreign, duct).IsManufacturerValidated);
            Assert.True(Analyse(foreign, pipe).IsManufacturerValidated);
            // The plain accessory was created without connectors, so the pair fails the connector
            // check.
            Assert.False(Analyse(fitting, bare).ElementsHaveConnectors);
        }

        [Fact]
        public void CurveIsBroughtOntoTheFittingConnectorUnlessAnElementIsPinned()
        {
            var doc = MepModel.NewDocument(out var type);
            // The socket's connector sits one foot along +X from (9, 0, 0), at (10, 0, 0). The
            // pipe starts two feet away and 0.5 off that axis.
            var fitting = MepModel.Belvodor(MepModel.NewFitting(MepModel.Symbol(doc, "Socket", BuiltInCategory.OST_PipeFitting), P(9, 0, 0), XYZ.BasisX));
            var pipe = MepModel.NewPipe(doc, type, P(12, 0.5, 0), P(20, 0.5, 0));

            // With the pipe pinned, the connection is refused with a dialog and the pipe stays
            // unconnected.
            pipe.Pinned = true;
            Connect(doc, KindOfConnection.FamilyAndPipe, fitting, pipe);
            Assert.Equal("Unpin element(s) before connection", TaskDialog.Shown.Last().MainInstruction);
            Assert.False(pipe.ConnectorManager.Lookup(0).IsConnected);

            pipe.Pinned = false;
            Connect(doc, KindOfConnection.FamilyAndPipe, fitting, pipe);
            var start = pipe.ConnectorManager.Lookup(0);
            // Once unpinned, the pipe is moved onto the connector's axis and its start is extended
            // to (10, 0, 0). Its far end keeps x = 20 and drops to y = 0.
            Assert.True(start.Origin.IsAlmostEqualTo(P(10, 0, 0)));
            Assert.True(pipe.ConnectorManager.Lookup(1).Origin.IsAlmostEqualTo(P(20, 0, 0)));
            Assert.Same(fitting, start.AllRefs.Single().Owner);
        }
    }
}

/*
 * Tests the pipe type change feature, covering diameter mapping, fitting symbol lookup through
 * routing preferences, warning handling on commit, rebuilding a bend after retyping, and the
 * report command. Helpers build pipe types whose single segment holds the given sizes, add fitting
 * rules limited to a primary size range, and create pipes whose diameters are given in
 * millimetres. Most tests set the command context before building elements. The bend test sets it
 * afterwards, with the built document. That test calls three private steps of TypeChangeProcess by
 * reflection, in the order ManageObjects, DisconnectAllConnectors, RestoreObjects.
 */
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using LantaNix.App.Data;
using LantaNix.PipeTypeChange.Commands;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.Logic;
using LantaNix.PipeTypeChange.Translations;
using LantaNix.Tests.Core;
using LantaNix.Utilities;

namespace LantaNix.Tests.PipeTypeChange
{
    public class TypeChangeTests : CommandContextTests
    {

        /// <summary>
        /// Revit keeps lengths in feet, and a foot is 304.8 mm, so Mm(50) is about 0.16404 ft.
        /// </summary>
        private static double Mm(double mm) => mm / 304.8;

        internal static PipeType NewPipeType(Document doc, string name, params double[] sizesMm)
        {
            var segment = new PipeSegment(doc, name + " segment");
            // Each size uses the same value for its nominal, inner and outer diameter.
            foreach (var size in sizesMm) segment.AddSize(new MEPSize(Mm(size), Mm(size), Mm(size), true, true));
            var type = new PipeType(doc, name);
            // The segment, and so its sizes, reaches the type only through this Segments rule.
            type.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Segments, new RoutingPreferenceRule(segment.Id, ""));
            return type;
        }

        /// <summary>
        /// The default range of 0 to 1000 mm lets a rule cover every diameter these tests use.
        /// </summary>
        private static FamilySymbol AddFitting(PipeType type, RoutingPreferenceRuleGroupType group, PartType partType, string name, double minMm = 0, double maxMm = 1000)
        {
            var symbol = new FamilySymbol(new Family(type.Document, name, BuiltInCategory.OST_PipeFitting, partType), name);
            var rule = new RoutingPreferenceRule(symbol.Id, "");
            // The criterion limits the rule to a diameter range, which lets two elbow rules split
            // the sizes between them.
            rule.AddCriterion(new PrimarySizeCriterion(Mm(minMm), Mm(maxMm)));
            type.RoutingPreferenceManager.AddRule(group, rule);
            return symbol;
        }

        private static Pipe NewPipe(PipeType type, XYZ start, XYZ end, double diameterMm)
        {
            var doc = type.Document;
            // Every pipe gets a fresh piping system type and a level at elevation 0.
            var pipe = Pipe.Create(doc, new PipingSystemType(doc, "System").Id, type.Id, new Level(doc, 0).Id, start, end);
            // Setting a parameter needs an open transaction, so the diameter is set inside its own
            // short one.
            using var t = new Transaction(doc, "size");
            t.Start();
            pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(Mm(diameterMm));
            t.Commit();
            return pipe;
        }

        [Fact]
        public void DiametersMapToTheNextSizeOfTheNewTypeAndToTheLowerOneWhenPreferred()
        {
            TestModel.SetCommandContext();
            var doc = new Document();
            var oldType = NewPipeType(doc, "Old", 65);
            var newType = NewPipeType(doc, "New", 50, 80);
            // Three 1 ft pipes are created at y = 0, 1 and 2, with diameters of 50, 65 and 100 mm
            // in that order.
            var pipes = new[] { 50, 65, 100 }.Select((d, i) => NewPipe(oldType, new XYZ(0, i, 0), new XYZ(1, i, 0), d).Id).ToList();

            // The last argument chooses rounding. With new sizes 50 and 80, a 65 mm pipe maps up
            // to 80 or down to 50. An exact match of 50 stays 50. A 100 mm pipe, above the largest
            // size, falls to 80 in both modes.
            var higher = new PipeDiameterFromToCollector(doc, pipes, [], newType, false).CollectPipesDiametersFromTo();
            var lower = new PipeDiameterFromToCollector(doc, pipes, [], newType, true).CollectPipesDiametersFromTo();

            // The precision of 9 decimal places absorbs rounding from the millimetre-to-foot
            // conversion.
            Assert.Equal(Mm(50), higher[Mm(50)], 9);
            Assert.Equal(Mm(80), higher[Mm(65)], 9);
            Assert.Equal(Mm(50), lower[Mm(65)], 9);
            Assert.Equal(Mm(80), higher[Mm(100)], 9);
            Assert.Equal(Mm(80), lower[Mm(100)], 9);
        }

        [Fact]
        public void FittingSymbolIsTheRoutingRuleForItsPartAndMappedSize()
        {
            TestModel.SetCommandContext();
            var doc = new Document();
            var newType = NewPipeType(doc, "New", 50, 80);
            // The two elbow rules meet at 60 mm: the small elbow covers 0 to 60 and the large one
            // covers 60 to 200.
            var small = AddFitting(newType, RoutingPreferenceRuleGroupType.Elbows, PartType.Elbow, "Elbow small", 0, 60);
            var large = AddFitting(newType, RoutingPreferenceRuleGroupType.Elbows, PartType.Elbow, "Elbow large", 60, 200);
            var oldElbow = new FamilySymbol(new Family(doc, "Old elbow", BuiltInCategory.OST_PipeFitting, PartType.Elbow), "Old elbow");
            var oldTap = new FamilySymbol(new Family(doc, "Old tap", BuiltInCategory.OST_PipeFitting, PartType.TapPerpendicular), "Old tap");
            // Revit requires a symbol to be active before instances of it are placed.
            oldElbow.Activate();
            oldTap.Activate();
            FamilyInstance Fitting(FamilySymbol symbol, double diameterMm)
            {
                var fi = doc.Create.NewFamilyInstance(XYZ.Zero, symbol, (Element)null, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                // The connector's diameter is the size the finder looks up in its diameter map.
                fi.MEPModel.ConnectorManager.AddConnector(XYZ.Zero, XYZ.BasisX, Domain.DomainPiping, Mm(diameterMm));
                return fi;
            }

            // The 65 mm fitting maps to 50 mm, which falls in the small elbow's range. The 70 mm
            // fitting maps to 80 mm, which falls in the large elbow's range.
            var finder = new FamilySymbolFinder(doc, newType, new Dictionary<double, double> { [Mm(65)] = Mm(50), [Mm(70)] = Mm(80) });

            Assert.Equal(small.Id, finder.GetConvertToSymbol(Fitting(oldElbow, 65), out var partType).Id);
            Assert.Equal(PartType.Elbow, partType);
            // The new type has no rule for the tap's part type, so no symbol is found.
            Assert.Null(finder.GetConvertToSymbol(Fitting(oldTap, 65), out _));
            // This finder maps only 70 mm, to 80 mm, which sends the elbow to the large rule.
            var withLargeMapping = new FamilySymbolFinder(doc, newType, new Dictionary<double, double> { [Mm(70)] = Mm(80) });
            Assert.Equal(large.Id, withLargeMapping.GetConvertToSymbol(Fitting(oldElbow, 70), out _).Id);
        }

        [Fact]
        public void WarningSwallowerDeletesTheKnownWarningsAndRollsBackOnOthers()
        {
            var doc = new Document();
            TestModel.SetCommandContext(doc);
            (TransactionStatus, bool, bool) Commit(params FailureDefinitionId[] failures)
            {
                using var t = new Transaction(doc, "change");
                t.Start();
                var level = new Level(doc, 0);
                // Each id is posted as a failure inside the open transaction, so the commit has to
                // deal with it.
                foreach (var id in failures) doc.PostFailure(new FailureMessage(id));
                var swallower = t.CommitWithOptions();
                // The level was created in the same transaction, so IsValidObject being false
                // shows that the whole change was rolled back.
                return (t.GetStatus(), swallower.IsCancelled, level.IsValidObject);
            }
            // These are the three failure ids that the commit is expected to delete without
            // cancelling.
            var known = new[] { BuiltInFailures.FamilyFailures.CustomFittingCreated, BuiltInFailures.InaccurateFailures.InaccurateLine, new FailureDefinitionId(new Guid("9833e258-1f18-408d-a41f-9de241cf8ffe")) };

            Assert.Equal((TransactionStatus.Committed, false, true), Commit());
            Assert.Equal((TransactionStatus.Committed, false, true), Commit(known));
            // A single unknown id, freshly generated, cancels the commit and rolls back
            // everything, known warnings included.
            Assert.Equal((TransactionStatus.RolledBack, true, false), Commit([.. known, new FailureDefinitionId(Guid.NewGuid())]));
        }

        [Fact]
        public void RestorerRebuildsTheBendBetweenTwoRetypedPipes()
        {
            var doc = new Document();
            var oldType = NewPipeType(doc, "Old", 50);
            var oldElbow = AddFitting(oldType, RoutingPreferenceRuleGroupType.Elbows, PartType.Elbow, "Old elbow");
            var newType = NewPipeType(doc, "New", 50);
            var newElbow = AddFitting(newType, RoutingPreferenceRuleGroupType.Elbows, PartType.Elbow, "New elbow");
            // p1 ends at (10, 0, 0), where p2 starts, so p1's connector 1 meets p2's connector 0
            // at the corner.
            var p1 = NewPipe(oldType, XYZ.Zero, new XYZ(10, 0, 0), 50);
            var p2 = NewPipe(oldType, new XYZ(10, 0, 0), new XYZ(10, 10, 0), 50);
            FamilyInstance bend;
            using (var t = new Transaction(doc, "bend"))
            {
                t.Start();
                bend = doc.Create.NewElbowFitting(p1.ConnectorManager.Lookup(1), p2.ConnectorManager.Lookup(0));
                // The bend is given p1's piping system type, copied from the pipe.
                bend.AddParameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM, p1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId());
                t.Commit();
            }
            var commandData = TestModel.SetCommandContext(doc);
            var selection = commandData.Application.ActiveUIDocument.Selection;
            selection.SetElementIds([p1.Id, p2.Id, bend.Id]);

            var process = new TypeChangeProcess(commandData, new SelectionCollector(selection, doc), false) { ProgressWindow = new TestModel.SilentProgress() };
            // The old-to-new diameter map is supplied directly. Here it maps 50 mm to 50 mm,
            // because both types hold only that size.
            process.PipesDiametersFromTo = new PipeDiameterFromToCollector(doc, [p1.Id, p2.Id], [bend.Id], newType, false).CollectPipesDiametersFromTo();
            foreach (var step in new[] { "ManageObjects", "DisconnectAllConnectors", "RestoreObjects" })
            {
                var method = typeof(TypeChangeProcess).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance);
                // Steps that take no parameters are invoked with an empty argument array; the
                // others receive the new pipe type.
                method.Invoke(process, method.GetParameters().Length == 0 ? [] : [newType]);
            }

            Assert.All(new[] { p1, p2 }, p => Assert.Equal(newType.Id, p.PipeType.Id));
            // The original bend is deleted. Replacements maps its old id to the id of the rebuilt
            // fitting.
            Assert.Null(doc.GetElement(bend.Id));
            var rebuilt = (FamilyInstance)doc.GetElement(process.Replacements[bend.Id]);
            Assert.Equal(newElbow.Id, rebuilt.Symbol.Id);
            // Both sides are sorted, so the order in which the connected pipes are reported does
            // not matter.
            Assert.Equal(new[] { p1.Id, p2.Id }.OrderBy(x => x), rebuilt.GetInterconnectedPipesFrom().OrderBy(x => x));
            Assert.Empty(process.NonConvertedItemInfos);
        }

        [Fact]
        public void ReportCommandSaysEmptyUntilAReportIsStored()
        {
            var doc = new Document();
            var commandData = TestModel.SetCommandContext(doc);
            string message = null;

            // No report is stored yet, so the command shows a dialog whose main instruction is
            // ReportIsEmpty.
            Assert.Equal(Result.Succeeded, new TypeChangeReportCommand().RealExecute(commandData, ref message, new ElementSet()));
            Assert.Equal(PipeTypeChangeDict.ReportIsEmpty, TaskDialog.Shown.Last().MainInstruction);

            var pipe = NewPipe(NewPipeType(doc, "Old", 50), XYZ.Zero, XYZ.BasisX, 50);
            using (var t = new Transaction(doc, "report"))
            {
                t.Start();
                // One pipe error is stored in the document under the report name, inside a
                // transaction.
                new JsonReportStorage(PipeTypeChangeDict.ChangeTypeReportName).Save(doc, [new ErrorItemInfo(ErrorItemType.Pipe, pipe.Id, pipe.Name, PipeTypeChangeDict.ConversionFailed)]);
                t.Commit();
            }
            // The dialog count is recorded so the second run can be shown to open no new dialog.
            var shown = TaskDialog.Shown.Count;
            try
            {
                Assert.Equal(Result.Succeeded, new TypeChangeReportCommand().RealExecute(commandData, ref message, new ElementSet()));
                Assert.Equal(shown, TaskDialog.Shown.Count);
                Assert.Single(new JsonReportStorage(PipeTypeChangeDict.ChangeTypeReportName).ReadFrom(doc).ErrorItemInfos);
            }
            finally
            {
                // The error list can't open here: the handler keeps its window service and saves its log.
                typeof(ModelessDialogHandler).GetProperty("TypeChangeErrorWindow", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                // Deletes every log file whose name starts with the handler's name followed by an
                // underscore.
                foreach (var log in Directory.GetFiles(ErrorManagement.Log.LogsDirectory, nameof(ModelessDialogHandler) + "_*")) File.Delete(log);
            }
        }
    }
}

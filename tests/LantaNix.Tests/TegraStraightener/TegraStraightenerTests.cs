/*
 * Tests the private steps of TegraStraightenerCmd, which find flagged chambers in a selection and
 * stand them upright, by calling them through reflection on a freshly built model. Each test
 * builds a chamber type with shared parameters, places a chamber and tilts it about the Y axis. It
 * then runs Straighten, which sets the command's private properties in the same order the command
 * uses before straightening inside one transaction. The tests check the chamber's final
 * orientation, connector positions, pipe slope and invert flag.
 */
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.TegraStraightener;
using LantaNix.Tests.AutoConnector;
using LantaNix.Utilities;
using LantaNix.Tests.Core;

namespace LantaNix.Tests.TegraStraightener
{
    /// <summary>
    /// The command opens its progress window first, which needs WPF, so its steps are run here
    /// one by one, as RealExecute runs them, with a silent progress dialog.
    /// </summary>
    public class TegraStraightenerTests : CommandContextTests
    {

        private static XYZ P(double x, double y, double z) => new(x, y, z);

        /// <summary>
        /// A chamber type: flagged as chamber, naming "Invert" as its invert parameter.
        /// </summary>
        private static FamilySymbol ChamberType(Document doc)
        {
            // The parameters must come from a shared parameter file, so one is written to a
            // temporary path, opened, and bound as type parameters on the pipe accessory category.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "*GROUP\tID\tNAME\nGROUP\t1\tTegra\n*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\n" +
                "PARAM\teea007bb-3d91-4dab-91d3-89a40955d226\tIsChamber\tINTEGER\t\t1\t1\nPARAM\t40c9b340-39e2-472d-be96-a622603844db\tInvertName\tTEXT\t\t1\t1\n");
            doc.Application.SharedParametersFilename = file;
            var categories = new CategorySet();
            categories.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_PipeAccessory));
            // Single throws unless the file defines exactly one group, which is why the text
            // declares only the Tegra group.
            foreach (var definition in doc.Application.OpenSharedParameterFile().Groups.Single().Definitions)
                doc.ParameterBindings.Insert(definition, new TypeBinding(categories));
            // The definitions are already bound by now, so the temporary file can be deleted
            // without losing them.
            File.Delete(file);
            var symbol = MepModel.Symbol(doc, "Chamber", BuiltInCategory.OST_PipeAccessory);
            // These GUIDs must match the ones written into the file above, or get_Parameter finds
            // no parameter to set.
            symbol.get_Parameter(new Guid("eea007bb-3d91-4dab-91d3-89a40955d226")).Set(1);
            symbol.get_Parameter(new Guid("40c9b340-39e2-472d-be96-a622603844db")).Set("Invert");
            return symbol;
        }

        private static FamilyInstance TiltedChamber(FamilySymbol symbol, double angle)
        {
            var chamber = MepModel.NewFitting(symbol, XYZ.Zero, -XYZ.BasisX, XYZ.BasisX);
            // The invert flag starts at 0 so the tests can tell whether straightening changed it.
            chamber.AddParameter("Invert", 0);
            // Rotating about a line through the origin along Y tilts the chamber's Z axis away
            // from vertical by angle radians. An angle near PI leaves it almost upside down.
            ElementTransformUtils.RotateElement(symbol.Document, chamber.Id, Line.CreateUnbound(XYZ.Zero, XYZ.BasisY), angle);
            return chamber;
        }

        /// <summary>
        /// Args are passed through as the array itself, so Invoke writes any out parameters back
        /// into that same array.
        /// </summary>
        private static object Call(TegraStraightenerCmd command, string method, params object[] args) =>
            typeof(TegraStraightenerCmd).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(command, args);

        /// <summary>
        /// Finds the chambers and the lowest element of the selection, then straightens inside one
        /// transaction; returns the chambers found and the straightened count.
        /// </summary>
        private static (List<ElementId> chambers, int straightened) Straighten(Document doc, params Element[] selection)
        {
            var command = new TegraStraightenerCmd();
            var ids = selection.Select(e => e.Id).ToList();
            void Set(string property, object value) =>
                typeof(TegraStraightenerCmd).GetProperty(property, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, value);
            // The silent dialog replaces the WPF window, and it is set first because the later
            // steps report progress through it.
            Set("ProgressWindow", new TestModel.SilentProgress());
            Set("LowestElementId", Call(command, "GetLowestElementId", ids));
            var chambers = new List<ElementId>();
            // GetChambersIds fills the list it is given rather than returning one, so the list is
            // created here and stored afterwards.
            Call(command, "GetChambersIds", ids, chambers);
            Set("ChamberIds", chambers);
            using var t = new Transaction(doc, "Straighten Chambers");
            t.Start();
            // The null slot receives the method's second, out-style argument. Passing args as an
            // object array keeps that value readable after the call.
            var args = new object[] { chambers, null };
            // The method name must be spelled exactly as it is in the command, since reflection
            // looks it up by this string.
            var straightened = (int)Call(command, "StreightenChambers", args);
            t.Commit();
            return (chambers, straightened);
        }

        [Fact]
        public void TiltedChamberStandsUpAndItsNetworkShiftsToTheLowestPipe()
        {
            var doc = MepModel.NewDocument(out var type);
            var chamber = TiltedChamber(ChamberType(doc), 0.2);
            var connectors = chamber.MEPModel.ConnectorManager;
            var upper = MepModel.NewPipe(doc, type, P(-6, 0, 0.5), connectors.Lookup(0).Origin);
            var lower = MepModel.NewPipe(doc, type, connectors.Lookup(1).Origin, P(6, 0, -0.5));
            upper.ConnectorManager.Lookup(1).ConnectTo(connectors.Lookup(0));
            lower.ConnectorManager.Lookup(0).ConnectTo(connectors.Lookup(1));
            // Both the lower pipe's start and the upper pipe's slope are captured before
            // straightening, so the test can check that the network moves rigidly around the
            // lowest pipe.
            var lowerStart = lower.ConnectorManager.Lookup(0).Origin;
            var upperSlope = InformationUtils.GetSlope(upper);

            var (chambers, straightened) = Straighten(doc, upper, chamber, lower);

            Assert.Equal([chamber.Id], chambers);
            Assert.Equal(1, straightened);
            Assert.True(chamber.GetTransform().BasisZ.IsAlmostEqualTo(XYZ.BasisZ));
            Assert.True(lower.ConnectorManager.Lookup(0).Origin.IsAlmostEqualTo(lowerStart));
            Assert.True(connectors.Lookup(1).Origin.IsAlmostEqualTo(lowerStart));
            Assert.True(connectors.Lookup(0).Origin.IsAlmostEqualTo(upper.ConnectorManager.Lookup(1).Origin));
            // With the chamber upright, connector 0 sits 2 units toward -X from connector 1, at
            // the same height.
            Assert.True(connectors.Lookup(0).Origin.IsAlmostEqualTo(connectors.Lookup(1).Origin - 2 * XYZ.BasisX));
            Assert.Equal(upperSlope, InformationUtils.GetSlope(upper), 6);
            Assert.True(connectors.Lookup(0).IsConnected && connectors.Lookup(1).IsConnected);
            Assert.Equal(0, chamber.LookupParameter("Invert").AsInteger());
        }

        [Fact]
        public void ChamberTippedDownwardTurnsToMinusZAndIsMarkedInverted()
        {
            var doc = MepModel.NewDocument(out _);
            var symbol = ChamberType(doc);
            var chamber = TiltedChamber(symbol, Math.PI - 0.2);
            // The Tee's type never has the chamber flag set, so it stays out of the chamber list
            // even though it is part of the selection.
            var plain = MepModel.NewFitting(MepModel.Symbol(doc, "Tee", BuiltInCategory.OST_PipeAccessory), P(3, 0, -1), XYZ.BasisX);

            var (chambers, straightened) = Straighten(doc, chamber, plain);

            Assert.Equal([chamber.Id], chambers);
            Assert.Equal(1, straightened);
            Assert.True(chamber.GetTransform().BasisZ.IsAlmostEqualTo(-XYZ.BasisZ));
            Assert.Equal(1, chamber.LookupParameter("Invert").AsInteger());
        }
    }
}

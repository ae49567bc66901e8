/*
 * Tests that two system fixers act only on nested parts whose parent valve belongs to a chosen
 * piping system. The Valves helper builds two valves, each carrying system parameters and each
 * with one nested child whose SuperComponent is that valve. One valve is in the chosen system and
 * the other is in a second system. One test checks the view overrides on the nested parts. The
 * other checks the system values copied onto them, read through Constants.BelvodorParameters.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.PipeSystemEditor;
using LantaNix.Tests.AutoConnector;
using LantaNix.Tests.Core;

namespace LantaNix.Tests.PipeSystemEditor
{
    public class PipeSystemEditorTests : CommandContextTests
    {
        /// <summary>
        /// Two Belvodor valves with one nested part each: one in the given system, one in another.
        /// </summary>
        private static (FamilyInstance nestedIn, FamilyInstance nestedOut) Valves(Document doc, PipingSystemType system)
        {
            // This second system owns the valve whose nested part must come through both fixers
            // unchanged.
            var other = new PipingSystemType(doc, "Other");
            var symbol = MepModel.Symbol(doc, "Valve", BuiltInCategory.OST_PipeAccessory);
            var nestedSymbol = MepModel.Symbol(doc, "Handle", BuiltInCategory.OST_PipeFitting);
            // Only the valve gets the system type id, the system name (the type name plus " 1")
            // and the classification. The returned child gets none of them, so any value it shows
            // afterwards was copied from its parent.
            FamilyInstance Valve(PipingSystemType s)
            {
                var valve = MepModel.Belvodor(new FamilyInstance(symbol, XYZ.Zero));
                valve.AddParameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM, s.Id);
                valve.AddParameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM, s.Name + " 1");
                valve.AddParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "Domestic Cold Water");
                // The nested child is returned rather than the valve, because both tests inspect
                // the children.
                return new FamilyInstance(nestedSymbol, XYZ.Zero) { SuperComponent = valve };
            }
            return (Valve(system), Valve(other));
        }

        [Fact]
        public void NestedPartsInAChosenSystemTakeItsLineStyleInTheView()
        {
            var doc = MepModel.NewDocument(out _);
            var system = new PipingSystemType(doc, "Cold water") { LineColor = new Color(0, 0, 255), LineWeight = 5 };
            var (nestedIn, nestedOut) = Valves(doc, system);
            var view = new View(doc, ViewType.FloorPlan, "Level 1");

            // One system and one view are passed, each as a single-element collection.
            new SystemColorFixer().FixSystemColor([system.Id], [view]);

            var settings = view.GetElementOverrides(nestedIn.Id);
            Assert.Equal(255, settings.ProjectionLineColor.Blue);
            Assert.Equal(5, settings.ProjectionLineWeight);
            // The part under the other system gets no override, so its projection line colour
            // stays null.
            Assert.Null(view.GetElementOverrides(nestedOut.Id).ProjectionLineColor);
        }

        [Fact]
        public void NestedPartsInAChosenSystemGetTheSystemParameters()
        {
            var doc = MepModel.NewDocument(out _);
            var system = new PipingSystemType(doc, "Cold water");
            var (nestedIn, nestedOut) = Valves(doc, system);

            new SystemParametersFixer().AddSysParameter([system.Id]);

            // The null-conditional makes Value return null when the element lacks the parameter,
            // which the last assertion relies on.
            string Value(Element e, string name) => e.get_Parameter(Constants.BelvodorParameters[name])?.AsString();
            Assert.Equal("Cold water 1", Value(nestedIn, "BelvodorSystemName"));
            Assert.Equal("Domestic Cold Water", Value(nestedIn, "BelvodorSystemClassification"));
            // The type value is the system type's own name, while the system name carries the
            // valve's "Cold water 1".
            Assert.Equal("Cold water", Value(nestedIn, "BelvodorSystemType"));
            Assert.Null(Value(nestedOut, "BelvodorSystemName"));
        }
    }
}

/*
 * Tests switching a model between branded and vendor-neutral content. SwitchLOD(false) replaces
 * brand text in type names, type parameters, pipe segments, fitting families and schedules and
 * flags the changed elements, and SwitchLOD(true) brings the brand values back. For each test the
 * constructor binds shared parameters from a temporary file and creates branded elements and a
 * filtered, sorted schedule. It then runs the command's private preparation steps by reflection,
 * so CompatibleSystems and IncompatibleSystems are filled before the test starts.
 */
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using LantaNix.App;
using LantaNix.LOD200.Translations;
using LantaNix.PipeData.Data;
using LantaNix.PipeData.Logic;
using LantaNix.Tests.Core;
using LantaNix.Utilities;
using LOD200.Commands;

namespace LantaNix.Tests.LOD200
{
    /// <summary>
    /// A model with a pipe type (and a pipe), a duct type, a conduit type, a fitting family and a pipe
    /// schedule of known series, plus a pipe type of a series the replace settings don't know.
    /// </summary>
    public class VendorNeutralTests : CommandContextTests
    {
        /// <summary>
        /// These are the shared parameter GUIDs for the series on types, the fitting LOD state and
        /// the general description; the same GUIDs are written into the temporary parameter file.
        /// </summary>
        private static readonly Guid Serie = new("bdd0bf55-494a-49e3-9be0-c9ec4444374d");
        private static readonly Guid LodState = new("640e43a6-969d-45fe-9579-394fbd4b50f7");
        private static readonly Guid GeneralDescription = new("a186a6b0-bf28-4645-9b48-1d4953b1858f");

        /// <summary>
        /// Every field is rebuilt for each test, since xUnit creates a new instance of the class
        /// for every test method.
        /// </summary>
        private readonly Document doc = new();
        private readonly PipeType pipeType, unknownType;
        private readonly PipeSegment segment;
        private readonly Pipe pipe;
        private readonly DuctType ductType;
        private readonly ConduitType conduitType;
        private readonly Family fitting;
        private readonly FamilySymbol fittingSymbol;
        private readonly ViewSchedule schedule;
        private readonly SwitchCommand command;

        public VendorNeutralTests()
        {
            // Writes a shared parameter file with four definitions, loads it and keeps the
            // definitions, then binds them and deletes the file.
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[]
            {
                "*GROUP\tID\tNAME", "GROUP\t1\tTest", "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP",
                $"PARAM\t{Serie}\tproduct_serie\tTEXT\t\t1",
                $"PARAM\t{GeneralDescription}\tgeneral_description\tTEXT\t\t1",
                "PARAM\t506cda0f-2d06-4e59-91a7-1a4f2cbde4fa\titem_description\tTEXT\t\t1",
                $"PARAM\t{LodState}\tlod_state\tINTEGER\t\t1",
            });
            doc.Application.SharedParametersFilename = file;
            var definitions = doc.Application.OpenSharedParameterFile().Groups["Test"].Definitions;
            var categories = new CategorySet();
            foreach (var c in new[] { BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_Conduit, BuiltInCategory.OST_PipeFitting })
                categories.Insert(doc.Settings.Categories.get_Item(c));
            // The series is a type parameter on pipes, ducts, conduits and fittings, while the two
            // descriptions are instance parameters on the same categories.
            doc.ParameterBindings.Insert(definitions["product_serie"], new TypeBinding(categories));
            doc.ParameterBindings.Insert(definitions["general_description"], new InstanceBinding(categories));
            doc.ParameterBindings.Insert(definitions["item_description"], new InstanceBinding(categories));
            var fittings = new CategorySet();
            fittings.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_PipeFitting));
            // lod_state is bound as a type parameter on pipe fittings only.
            doc.ParameterBindings.Insert(definitions["lod_state"], new TypeBinding(fittings));
            File.Delete(file);

            // The segment carries brand text in its name and description and is linked to the pipe
            // type only through a routing preference rule.
            segment = new PipeSegment(doc, "Belvodor PP-R - SDR 6") { Description = "Belvodor PP-R pipe" };
            pipeType = Branded(new PipeType(doc, "Belvodor PP-R 20"), "BELVODOR", "Belvodor PP-R");
            pipeType.RoutingPreferenceManager.AddRule(RoutingPreferenceRuleGroupType.Segments, new RoutingPreferenceRule(segment.Id, ""));
            // This type's series is unknown to the replace settings, so it is expected to stay
            // branded.
            unknownType = Branded(new PipeType(doc, "Belvodor PB 16"), "BELVODOR", "Belvodor PB");
            ductType = Branded(new DuctType(doc, "Belvodor Air round"), "BELVODOR", "Belvodor Air");
            conduitType = Branded(new ConduitType(doc, "Zenritia Conduit 20"), "ZENRITIA", "Zenritia Conduit");
            fitting = new Family(doc, "Belvodor PP-R Elbow", BuiltInCategory.OST_PipeFitting, PartType.Elbow);
            // The fitting's brand values sit on its symbol, while its family carries the brand
            // only in its name.
            fittingSymbol = Branded(new FamilySymbol(fitting, "20"), "BELVODOR", "Belvodor PP-R");
            fittingSymbol.get_Parameter(LodState).Set(0);
            pipe = Pipe.Create(doc, new PipingSystemType(doc, "Water").Id, pipeType.Id, Level.Create(doc, 0).Id, XYZ.Zero, new XYZ(10, 0, 0));

            // The schedule filters on the series text and on a length above 3 ft and sorts by
            // length descending. A restore can then be checked for the filter values and sort
            // order, not only the name.
            schedule = ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_PipeCurves));
            schedule.Name = "BELVODOR pipes";
            var definition = schedule.Definition;
            var serieField = definition.AddField(new SchedulableField(ScheduleFieldType.ElementType, SharedParameterElement.Lookup(doc, Serie).Id));
            var lengthField = definition.AddField(new SchedulableField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.CURVE_ELEM_LENGTH)));
            definition.AddFilter(new ScheduleFilter(serieField.FieldId, ScheduleFilterType.Equal, "Belvodor PP-R"));
            definition.AddFilter(new ScheduleFilter(lengthField.FieldId, ScheduleFilterType.GreaterThan, 3));
            definition.AddSortGroupField(new ScheduleSortGroupField(lengthField.FieldId, ScheduleSortOrder.Descending));

            // Sets up the command context and the pipe data updater before the command, which
            // works on this document as ActiveDoc.
            TestModel.SetCommandContext(doc);
            _ = new PipeDataUpdater(new AddInId(Guid.NewGuid()));
            command = new SwitchCommand { ActiveDoc = doc };
            // Runs SearchVendorSystems and then DetectAndRemoveNotFinishedVendorSystems by
            // reflection, so the system lists are filled before each test.
            Invoke("SearchVendorSystems");
            Invoke("DetectAndRemoveNotFinishedVendorSystems");
        }

        private static T Branded<T>(T type, string manufacturer, string serie) where T : ElementType
        {
            type.AddParameter(BuiltInParameter.ALL_MODEL_MANUFACTURER, manufacturer);
            type.AddParameter(BuiltInParameter.ALL_MODEL_URL, "www.example.com/" + manufacturer);
            type.AddParameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, serie + " type");
            type.get_Parameter(Serie).Set(serie);
            return type;
        }

        /// <summary>
        /// Calls a private instance method of SwitchCommand with no arguments and returns its
        /// result, which is null for a void method.
        /// </summary>
        private object Invoke(string method) => typeof(SwitchCommand).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(command, null);

        private static string Value(Element e, BuiltInParameter p) => e.get_Parameter(p).AsString();

        [Fact]
        public void HideWritesNeutralValuesAndRestoreBringsTheBrandBack()
        {
            // Three series are known and the PB series is reported as incompatible. While the
            // brand is shown, GetInitialIsHiddenState returns true.
            Assert.Equal(new[] { "Belvodor Air", "Belvodor PP-R", "Zenritia Conduit" }, command.CompatibleSystems.OrderBy(s => s));
            Assert.Equal(new[] { "Belvodor PB" }, command.IncompatibleSystems);
            Assert.True((bool?)Invoke("GetInitialIsHiddenState"));

            // Passing false hides the brand.
            Assert.Equal(Result.Succeeded, command.SwitchLOD(false));

            // The brand part of each name becomes neutral text, so a type named after its series
            // plus 20 becomes "PP-R pipe system 20". Manufacturer and URL are emptied, and the
            // type comments get the neutral series.
            Assert.Equal(("PP-R pipe system 20", "", "", "PP-R pipe system type"), (pipeType.Name, Value(pipeType, BuiltInParameter.ALL_MODEL_MANUFACTURER),
                Value(pipeType, BuiltInParameter.ALL_MODEL_URL), Value(pipeType, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)));
            Assert.Equal(("PP-R pipe system - SDR 6", ""), (segment.Name, segment.Description));
            Assert.Equal(("Ventilation duct system round", "Ventilation duct system"), (ductType.Name, ductType.get_Parameter(Serie).AsString()));
            Assert.Equal(("Conduit system 20", ""), (conduitType.Name, Value(conduitType, BuiltInParameter.ALL_MODEL_MANUFACTURER)));
            Assert.Equal(("PP-R pipe system Elbow", "PP-R pipe system", ""), (fitting.Name, fittingSymbol.get_Parameter(Serie).AsString(), Value(fittingSymbol, BuiltInParameter.ALL_MODEL_URL)));
            // The schedule loses the brand from its name, its series filter gets the neutral
            // series, and its title is turned off.
            Assert.Equal(("pipes", "PP-R pipe system", false), (schedule.Name, schedule.Definition.GetFilters()[0].GetStringValue(), schedule.Definition.ShowTitle));
            // The type of the unknown series keeps its name and manufacturer.
            Assert.Equal(("Belvodor PB 16", "BELVODOR"), (unknownType.Name, Value(unknownType, BuiltInParameter.ALL_MODEL_MANUFACTURER)));
            foreach (Element e in new Element[] { pipeType, ductType, conduitType, fitting, schedule })
                Assert.True(e.GetBoolValue(SchemaBoolFields.IsManufacturerHidden));
            // After hiding, the same check returns false.
            Assert.False((bool?)Invoke("GetInitialIsHiddenState"));

            // Counts the dialogs shown so far, so only those from the restore are searched for a
            // rename-conflict report.
            var shown = TaskDialog.Shown.Count;
            // Passing true restores the brand values, including the schedule's numeric filter and
            // its sort order.
            Assert.Equal(Result.Succeeded, command.SwitchLOD(true));

            Assert.Equal(("Belvodor PP-R 20", "BELVODOR", "www.example.com/BELVODOR", "Belvodor PP-R type"), (pipeType.Name, Value(pipeType, BuiltInParameter.ALL_MODEL_MANUFACTURER),
                Value(pipeType, BuiltInParameter.ALL_MODEL_URL), Value(pipeType, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)));
            Assert.Equal(("Belvodor PP-R - SDR 6", "Belvodor PP-R pipe"), (segment.Name, segment.Description));
            Assert.Equal(("Belvodor Air round", "Belvodor Air"), (ductType.Name, ductType.get_Parameter(Serie).AsString()));
            Assert.Equal(("Zenritia Conduit 20", "ZENRITIA"), (conduitType.Name, Value(conduitType, BuiltInParameter.ALL_MODEL_MANUFACTURER)));
            Assert.Equal(("Belvodor PP-R Elbow", "Belvodor PP-R"), (fitting.Name, fittingSymbol.get_Parameter(Serie).AsString()));
            var filters = schedule.Definition.GetFilters();
            Assert.Equal(("BELVODOR pipes", "Belvodor PP-R", 3, true), (schedule.Name, filters[0].GetStringValue(), filters[1].GetIntegerValue(), schedule.Definition.ShowTitle));
            Assert.Equal(ScheduleSortOrder.Descending, schedule.Definition.GetSortGroupFields().Single().SortOrder);
            foreach (Element e in new Element[] { pipeType, ductType, conduitType, fitting, schedule })
                Assert.False(e.GetBoolValue(SchemaBoolFields.IsManufacturerHidden));
            Assert.DoesNotContain(TaskDialog.Shown.Skip(shown), d => d.Title == LOD200Dict.RenameConflicts);
        }

        [Fact]
        public void HideRunsOnAModelWithoutTheDescriptionParameters()
        {
            // Removing the general_description parameter element from the model must not stop
            // hiding.
            doc.Delete(SharedParameterElement.Lookup(doc, GeneralDescription).Id);

            Assert.Equal(Result.Succeeded, command.SwitchLOD(false));
            Assert.Equal("PP-R pipe system 20", pipeType.Name);
        }

        [Fact]
        public void RestoreRefillsThePipesOfARestoredType()
        {
            // FillPipeData is turned on so that restoring refills pipes. The segment gets a
            // one-record catalogue, and the pipe is filled once before hiding.
            AppSettings.FillPipeData = true;
            segment.StoreObjectInElement(new SegmentData { PipeRecords = new[] { new PipeRecord { Do = 50, L = 4000, Description = "PP-R 20x3.4 4m" } } });
            DocPipeDataCache.CacheIfNeeded(doc, new[] { pipe });
            PipeDataUpdater.This.UpdateSinglePipe(doc, pipe, false);

            // Hiding and then restoring the type must leave the pipe's item description filled
            // from the segment's catalogue again.
            command.SwitchLOD(false);
            command.SwitchLOD(true);
            AppSettings.FillPipeData = false;

            Assert.Equal("PP-R 20x3.4 4m", pipe.get_Parameter(Constants.BelvodorParameters["item_description"]).AsString());
        }

        [Fact]
        public void RestoreReportsOnlyTheNamesThatClash()
        {
            // After hiding, a new type takes the original branded name, so restoring the hidden
            // type clashes with it.
            command.SwitchLOD(false);
            new PipeType(doc, "Belvodor PP-R 20");

            command.SwitchLOD(true);

            // The restored type gets a 1 appended to its name, and the report lists only that type
            // together with its class name.
            Assert.Equal("Belvodor PP-R 201", pipeType.Name);
            var report = TaskDialog.Shown.Last(d => d.Title == LOD200Dict.RenameConflicts);
            Assert.Equal(" - Belvodor PP-R 201      (PipeType)", report.MainContent);
        }
    }
}

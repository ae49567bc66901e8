/*
 * Tests hanger placement on pipes: the spacing rules, hanger positions along a pipe, which level a
 * hanger head attaches to, writing a placed hanger's parameters and stored settings, and reading
 * and writing the hanger settings file. Most tests first call TestModel.SetCommandContext and then
 * build pipes in a fresh Document. The Build helper runs the steps in placement order: it derives
 * the curve values, finds the spacing, counts the hangers and then builds the info for one hanger
 * index.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using LantaNix.ErrorManagement;
using LantaNix.Hangers;
using LantaNix.Hangers.Data;
using LantaNix.Hangers.Logic;
using LantaNix.Tests.Core;
using Newtonsoft.Json;

namespace LantaNix.Tests.Hangers
{
    public class HangersTests : CommandContextTests
    {
        /// <summary>
        /// Creates a pipe of a new PVC pipe type between two points, with an invalid system id and
        /// level id. Lengths are in feet, Revit's internal unit, so XYZ(10, 0, 0) as the end gives
        /// a 10 ft pipe.
        /// </summary>
        private static Pipe NewPipe(Document doc, XYZ start, XYZ end) =>
            Pipe.Create(doc, ElementId.InvalidElementId, new PipeType(doc, "PVC").Id, ElementId.InvalidElementId, start, end);

        /// <summary>
        /// Sets user-defined spacing of 4 ft, keeps 1 ft from each curve end and gives a head
        /// distance range of 0.5 to 5 ft. The ids are the levels hangers may attach to; calling
        /// with no ids leaves the list empty.
        /// </summary>
        private static UserDefinedHangerSettingInternalUnits Setting(params long[] attachTo) => new()
        {
            SpacingMethod = SpacingMethod.DefinedByUser, SpacingDistance = 4, DistanceFromCurveEndPoints = 1,
            MinDistance = 0.5, MaxDistance = 5, AttachHangersTo = attachTo.ToList()
        };

        /// <summary>
        /// Builds the info for one hanger index the way placement does. The spacing comes from the
        /// setting and the count from the curve length and that spacing, and both go to
        /// HangerInfoBuilder with the command's log file. The symbol stays null when no family is
        /// placed.
        /// </summary>
        private static HangerInfo Build(Pipe pipe, UserDefinedHangerSettingInternalUnits setting, int index, FamilySymbol symbol = null)
        {
            var values = new HangerValuesToInsert(pipe);
            var spacing = SpacingCalculator.FindSpacingForSpecifiedCurve(values, setting);
            var count = SpacingCalculator.CalcNoOfHangers(values.CurveLength, spacing);
            return HangerInfoBuilder.Build(symbol, pipe, values, count, index, setting, false, 0, Context.Current.LogFile);
        }

        [Fact]
        public void InsertCommandWithoutMepCurvesInSelectionCancels()
        {
            // The command context holds no MEP curves to hang, so the command returns Cancelled.
            var commandData = TestModel.SetCommandContext();
            string message = null;
            Assert.Equal(Result.Cancelled, new InsertHangersCmd().RealExecute(commandData, ref message, new ElementSet()));
        }

        [Fact]
        public void SpacingFollowsTheChosenMethod()
        {
            TestModel.SetCommandContext();
            var doc = new Document();
            var pipe = NewPipe(doc, XYZ.Zero, new XYZ(10, 0, 0));
            // 110 / 304.8 converts 110 mm to feet; the vertical pipe keeps its default diameter,
            // which the Auto case below treats as 50 mm.
            pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(110 / 304.8);
            var horizontal = new HangerValuesToInsert(pipe);
            var vertical = new HangerValuesToInsert(NewPipe(doc, XYZ.Zero, new XYZ(0, 0, 10)));
            Assert.True(vertical.IsVerticalCurve);

            var equal = new UserDefinedHangerSettingInternalUnits { SpacingMethod = SpacingMethod.Equal, NumberOfHangers = 4 };
            // Equal spacing divides the length by the number of hangers: 10 ft / 4 = 2.5 ft.
            Assert.Equal(2.5, SpacingCalculator.FindSpacingForSpecifiedCurve(horizontal, equal), 9);
            // The count rounds up: 10 ft / 3 ft = 3.33, giving 4 hangers.
            Assert.Equal(4, SpacingCalculator.CalcNoOfHangers(horizontal.CurveLength, 3));
            var odd = new HangerValuesToInsert(NewPipe(doc, XYZ.Zero, new XYZ(3.41, 0, 0)));
            var thirteen = new UserDefinedHangerSettingInternalUnits { SpacingMethod = SpacingMethod.Equal, NumberOfHangers = 13 };
            // Uses an uneven length: 3.41 / 13 is not exact in floating point, yet dividing the
            // length by that spacing must give back exactly 13 hangers.
            Assert.Equal(13, SpacingCalculator.CalcNoOfHangers(odd.CurveLength, SpacingCalculator.FindSpacingForSpecifiedCurve(odd, thirteen)));

            var byUser = new UserDefinedHangerSettingInternalUnits { SpacingMethod = SpacingMethod.DefinedByUser, SpacingDistance = 3 };
            // User-defined spacing is taken as given, whatever the curve.
            Assert.Equal(3, SpacingCalculator.FindSpacingForSpecifiedCurve(horizontal, byUser));

            // Each pipe takes the first row at or above its outside diameter: 110 mm the 125 mm row, 50 mm the 50 mm row.
            var auto = new UserDefinedHangerSettingInternalUnits
            {
                SpacingMethod = SpacingMethod.Auto,
                HangerSettingsDataRows = [new(50 / 304.8, 1, 2), new(125 / 304.8, 3, 6), new(160 / 304.8, 5, 10)]
            };
            // Horizontal curves take a row's second value, so the 125 mm row gives 3.
            Assert.Equal(3, SpacingCalculator.FindSpacingForSpecifiedCurve(horizontal, auto));
            // Vertical curves take the third value, so the 50 mm row gives 2.
            Assert.Equal(2, SpacingCalculator.FindSpacingForSpecifiedCurve(vertical, auto));
            auto.HangerSettingsDataRows = [new(32 / 304.8, 1, 2), new(50 / 304.8, 3, 6)];
            // When no row is at or above 110 mm, the result is 1, the horizontal value of the
            // first row.
            Assert.Equal(1, SpacingCalculator.FindSpacingForSpecifiedCurve(horizontal, auto));
        }

        [Fact]
        public void HangerPositionAddsTheEndOffsetAndPullsBackPastTheEnd()
        {
            TestModel.SetCommandContext();
            var pipe = NewPipe(new Document(), XYZ.Zero, new XYZ(12, 0, 0));
            var setting = Setting();

            // Positions start at the end offset and step by the spacing: 1 + 1 × 4 = 5 ft for
            // index 1.
            Assert.True(Build(pipe, setting, 1).HangerPosition.InsertionPoint.IsAlmostEqualTo(new XYZ(5, 0, 0)));
            var last = Build(pipe, setting, 3);
            // Index 3 would fall at 1 + 3 × 4 = 13 ft, past the end of the 12 ft pipe, so it is
            // pulled back to the end offset from the far end: 12 − 1 = 11 ft.
            Assert.True(last.HangerPosition.InsertionPoint.IsAlmostEqualTo(new XYZ(11, 0, 0)));
            // With no levels to attach to, the mounting distance is 0.0033.
            Assert.Equal(0.0033, last.HangerValuesToInsert.MountingDistance);
            // A sloped pipe is measured from its lower end.
            Assert.Equal(1, Build(NewPipe(new Document(), new XYZ(0, 0, 1), new XYZ(12, 0, 0)), setting, 1).HangerPosition.StartPointIndex);
        }

        [Fact]
        public void HeadGoesToTheNearestLevelWithinTheDistanceRange()
        {
            TestModel.SetCommandContext();
            var doc = new Document();
            var pipe = NewPipe(doc, XYZ.Zero, new XYZ(10, 0, 0));
            var tooClose = new Level(doc, 0.2);
            var far = new Level(doc, 3);
            var near = new Level(doc, 1.5);
            var tooFar = new Level(doc, 9);
            var radius = pipe.Diameter / 2;

            // Levels at 0.2 ft and 9 ft lie outside the 0.5 to 5 ft range from Setting. Of the two
            // levels inside it, 1.5 ft is nearer than 3 ft, and the ids are passed so that this
            // level is neither first nor last.
            var info = Build(pipe, Setting(tooClose.Id.Value, far.Id.Value, near.Id.Value, tooFar.Id.Value), 1);

            // The head goes straight up to the chosen level above the hanger position. The
            // insertion point sits on top of the pipe, one radius above its axis, and the mounting
            // distance is the gap between them: 1.5 − radius.
            Assert.True(info.HangerPosition.HeadToPoint.IsAlmostEqualTo(new XYZ(5, 0, 1.5)));
            Assert.True(info.HangerPosition.InsertionPoint.IsAlmostEqualTo(new XYZ(5, 0, radius)));
            Assert.Equal(1.5 - radius, info.HangerValuesToInsert.MountingDistance, 9);
        }

        [Fact]
        public void PlacementOnAPipeWritesTheHangerParametersAndTheStoredInfo()
        {
            TestModel.SetCommandContext();
            var doc = new Document();
            var pipe = NewPipe(doc, XYZ.Zero, new XYZ(10, 0, 0));
            var level = new Level(doc, 3);
            var symbol = new FamilySymbol(new Family(doc, "Hanger", BuiltInCategory.OST_PipeAccessory), "M10");
            // A temporary shared parameter file defines, in a group named Hangers, the two length
            // parameters the hanger writes. Each definition is then bound as an instance parameter
            // to the family's category, so the placed instance has them.
            var file = Path.GetTempFileName();
            File.WriteAllLines(file, ["*GROUP\tID\tNAME", "GROUP\t1\tHangers",
                "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE",
                "PARAM\t2a476e91-13ea-4774-bc3b-5980ed9cb7d6\tMountingDistance\tLENGTH\t\t1\t1\t\t1",
                "PARAM\t2ae48cee-4bf3-4ad9-be5f-92b44af51e5f\tCurveLength\tLENGTH\t\t1\t1\t\t1"]);
            doc.Application.SharedParametersFilename = file;
            var categories = new CategorySet();
            categories.Insert(symbol.Category);
            foreach (var definition in doc.Application.OpenSharedParameterFile().Groups["Hangers"].Definitions)
                doc.ParameterBindings.Insert(definition, new InstanceBinding(categories));

            // Activating the symbol, placing the instance and writing the parameters and stored
            // info all happen inside one transaction.
            using var transaction = new Transaction(doc, "Hangers");
            transaction.Start();
            symbol.Activate();
            var info = Build(pipe, Setting(level.Id.Value), 1, symbol);
            // The hanger is hosted on a face of the pipe at the computed insertion point. It is
            // then turned about the pipe axis using the end that its position is measured from.
            var instance = doc.Create.NewFamilyInstance(FaceSelector.SelectFaceFromElement(pipe), info.HangerPosition.InsertionPoint, info.HangerPosition.ReferenceDirection, symbol);
            HangerPositionCalculator.RotatePlaneBasedFamilyOnCurveAxis(instance, info.HangerPosition.StartPointIndex);
            ParameterValuesEditor.SetParametersToHanger(info, instance);
            // The stored info links the hanger instance to its host pipe and keeps the setting it
            // was built with, including the level ids.
            JsonHangerInfoStorage.Save(pipe, [new JsonHangerInfo { InstanceId = instance.Id.Value, HostCurveId = pipe.Id.Value, UserDefinedHangerSettingInternalUnits = info.UserDefinedHangerSettingInternalUnits }]);
            transaction.Commit();

            Assert.Equal(pipe.Id, instance.Host.Id);
            // The mounting distance is the level height of 3 ft less the pipe radius, and the
            // curve length is the 10 ft of the pipe.
            Assert.Equal(3 - pipe.Diameter / 2, instance.get_Parameter(new Guid("2a476e91-13ea-4774-bc3b-5980ed9cb7d6")).AsDouble(), 9);
            Assert.Equal(10, instance.get_Parameter(new Guid("2ae48cee-4bf3-4ad9-be5f-92b44af51e5f")).AsDouble(), 9);
            var stored = JsonHangerInfoStorage.ReadFrom(pipe).JsonHangerInfos.Single();
            Assert.Equal(instance.Id.Value, stored.InstanceId);
            Assert.Equal([level.Id.Value], stored.UserDefinedHangerSettingInternalUnits.AttachHangersTo);
        }

        [Fact]
        public void SettingsFilesAreReadAndWritten()
        {
            // Reads the shipped settings file directly with Newtonsoft.Json and checks the chosen
            // configuration and that its chosen settings have rows.
            var pack = JsonConvert.DeserializeObject<HangerDataPack>(File.ReadAllText(Path.Combine(BelvodorApp.AddInFilesDirectory, "hangersettings.json")));
            var configuration = pack.ChosenData;
            Assert.Equal("Belvodor_Default_Configuration", configuration.Name);
            Assert.Equal("Belvodor_AS+_Sitech+_PVC", configuration.ChosenSettingsName);
            Assert.NotEmpty(configuration.ChosenHangerSettingsData.HangerSettingsDataRows);

            // TryGetFromFile and SaveToFile work on the shipped file, so this test changes that
            // file on disk.
            var table = HangerSettingsDataTable.TryGetFromFile();
            var original = new HangerSettingsData(table.HangerDataList[0], true);
            try
            {
                // Adds a row, saves, and reads the file back through a new HangerSettingsDataPack
                // for entry 0. The row checked for is a separate new object, so containment is
                // tested with HangerSettingsDataRowComparer.
                table.HangerDataList[0].HangerSettingsDataTable.Add(new HangerSettingsDataRow(999, 5000, 9000));
                table.SaveToFile();
                Assert.Contains(new HangerSettingsDataRow(999, 5000, 9000), new HangerSettingsDataPack(0).HangerSettingsDataRows, new HangerSettingsDataRowComparer());
            }
            finally
            {
                // The entry built before the change is put back and saved in finally, so the
                // shipped file is rewritten even when the assertion fails.
                table.HangerDataList[0] = original;
                table.SaveToFile();
            }
        }
    }
}

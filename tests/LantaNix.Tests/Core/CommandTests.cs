using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.App;
using LantaNix.ErrorManagement;
using LantaNix.Statistics;
using Newtonsoft.Json;

namespace LantaNix.Tests.Core
{
    public class CommandTests
    {
        private class LicensedProbe : AbstractCommand
        {
            public bool Ran;
            public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
            {
                Ran = true;
                return Result.Succeeded;
            }
        }

        private class UngatedProbe : AbstractCommand
        {
            public bool Fail;
            public string LogPath;
            public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
            {
                LogPath = Context.Current.LogFile.FilePath;
                if (Fail) throw new InvalidOperationException("probe failure");
                return Result.Succeeded;
            }

            protected override bool Initialize(ExternalCommandData commandData)
            {
                InitialzieNonDocumentContext();
                return true;
            }
        }

        [Fact]
        public void InactiveAccountCancelsTheCommandWithTheReason()
        {
            var command = new LicensedProbe();
            string message = null;

            var result = command.Execute(TestModel.NewCommandData(), ref message, new ElementSet());

            Assert.Equal(Result.Cancelled, result);
            Assert.False(command.Ran);
            Assert.Equal(simpleText.LantaNixNotActive, TaskDialog.Shown.Last().Title);
            Assert.Null(Context.Current);
        }

        [Fact]
        public void FailedRunKeepsItsLogAndGoodRunDeletesIt()
        {
            string message = null;
            var good = new UngatedProbe();
            Assert.Equal(Result.Succeeded, good.Execute(TestModel.NewCommandData(), ref message, new ElementSet()));
            Assert.False(File.Exists(good.LogPath));

            var bad = new UngatedProbe { Fail = true };
            bad.Execute(TestModel.NewCommandData(), ref message, new ElementSet());
            Assert.True(Context.Current.ErrorRun);
            Assert.Contains("probe failure", File.ReadAllText(bad.LogPath));
            Assert.Equal("probe failure", TaskDialog.Shown.Last().MainInstruction);
            File.Delete(bad.LogPath);
            Context.Current = null;
        }

        [Fact]
        public void StatsLoggerCountsRunsPerCommandAndDay()
        {
            var path = StatsLogger.GetDayFilePath(DateTime.Today);
            File.Delete(path);

            StatsLogger.SubmitAssumedFailureRun("Probe");
            StatsLogger.SubmitAssumedFailureRun("Probe");
            StatsLogger.SubmitSuccessfulRun("Probe");

            var runs = JsonConvert.DeserializeObject<DailyStatsLog>(File.ReadAllText(path)).Commands["Probe"];
            Assert.Equal(2, runs.AssumedFailureRuns);
            Assert.Equal(1, runs.SuccessfulRuns);
            File.Delete(path);
        }
    }
}

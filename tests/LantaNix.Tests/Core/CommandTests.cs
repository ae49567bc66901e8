/*
 * Tests the shared command wrapper, the run log and the daily statistics file. An inactive account
 * is expected to cancel a command and show the reason as the dialog title, keep the caller's UI
 * culture and leave no context behind. A successful run leaves the log count unchanged, while a
 * failing one keeps its log and marks the context as an error run. StatsLogger is checked to count
 * runs per command in a file for each day. This class does not derive from CommandContextTests, so
 * the tests clear the context and delete files themselves.
 */
using System.Globalization;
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
        [Fact]
        public void InactiveAccountCancelsTheCommandWithTheReason()
        {
            string message = null;
            var uiCulture = CultureInfo.CurrentUICulture;
            // fr-FR is set before the run and checked afterwards to show the command leaves the UI
            // culture as it found it; the test then restores the original culture itself.
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");

            var result = new LantaNix.TegraStraightener.TegraStraightenerCmd().Execute(TestModel.NewCommandData(), ref message, new ElementSet());

            Assert.Equal("fr-FR", CultureInfo.CurrentUICulture.Name);
            CultureInfo.CurrentUICulture = uiCulture;
            Assert.Equal(Result.Cancelled, result);
            Assert.Equal(simpleText.LantaNixNotActive, TaskDialog.Shown.Last().Title);
            Assert.Null(Context.Current);
        }

        [Fact]
        public void FailedRunKeepsItsLogAndGoodRunDeletesIt()
        {
            string message = null;
            // The folder may not exist yet, so the count falls back to 0; a good run must leave it
            // unchanged.
            var logsBefore = Directory.Exists(Log.LogsDirectory) ? Directory.GetFiles(Log.LogsDirectory).Length : 0;

            Assert.Equal(Result.Succeeded, new LantaNix.Utilities.DebugCommand().Execute(TestModel.NewCommandData(), ref message, new ElementSet()));
            Assert.Equal(logsBefore, Directory.GetFiles(Log.LogsDirectory).Length);

            // Without an open document the command fails.
            new LantaNix.Utilities.DebugCommand().Execute(new ExternalCommandData(new UIApplication((UIDocument)null)), ref message, new ElementSet());
            Assert.True(Context.Current.ErrorRun);
            Assert.Contains(nameof(NullReferenceException), File.ReadAllText(Context.Current.LogFile.FilePath));
            Assert.Equal(LantaNix.Translations.CommonDict.LantaNix, TaskDialog.Shown.Last().Title);
            // The kept log and the context are removed here, because no base class finalizes them.
            File.Delete(Context.Current.LogFile.FilePath);
            Context.Current = null;
        }

        [Fact]
        public void StatsLoggerCountsRunsPerCommandAndDay()
        {
            var path = StatsLogger.GetDayFilePath(DateTime.Today);
            // The day file is deleted before and after the test, so the counts start from zero and
            // nothing is left behind.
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

/*
 * Runs at start-up. Day statistics are sent first, and only when the settings allow it; error logs
 * are then handled either way. A file is deleted only after the server replies with Success true,
 * so a failed send leaves it for the next start.
 */
using Autodesk.Revit.UI;
using LantaNix.App;
using LantaNix.Communication;
using LantaNix.ErrorManagement;
using LantaNix.Translations;
using LantaNix.Utilities;
using Newtonsoft.Json;

namespace LantaNix.Statistics
{
    /// <summary>
    /// At start-up, sends the day logs of earlier days when statistics are allowed, and offers to
    /// send the error logs that failed runs left in the Logs folder.
    /// </summary>
    public static class OnStartupDataSender
    {
        public static async Task RunAsync()
        {
            try
            {
                if (AppSettings.SendStatistics)
                    await SendDailyStatsAsync();
                await HandleUnsentErrorLogsAsync();
            }
            catch (Exception ex)
            {
                // Any exception ends both steps; it is written to the current log file if one
                // exists and is not rethrown.
                Context.Current?.LogFile?.AppendExceptionDetails(ex);
            }
        }

        private static async Task SendDailyStatsAsync()
        {
            if (!Directory.Exists(StatsLogger.StatsDirectory)) return;
            // Today's file is skipped because StatsLogger may still be adding to it during this
            // run.
            var today = StatsLogger.GetDayFilePath(DateTime.Today);
            foreach (var file in Directory.GetFiles(StatsLogger.StatsDirectory, "*.json").Where(f => f != today))
            {
                // A file that does not parse as JSON throws here, which also stops the files that
                // follow it.
                var dayLog = JsonConvert.DeserializeObject<DailyStatsLog>(File.ReadAllText(file));
                var response = await BelvodorRequest.GetResponseAsync(dayLog);
                // The property pattern treats a null response the same as a failed one, so the
                // file is kept.
                if (response is { Success: true })
                    File.Delete(file);
            }
        }

        private static async Task HandleUnsentErrorLogsAsync()
        {
            var unsent = GetUnsentErrorLogs();
            if (unsent.Count == 0) return;

            // Yes sends the logs. No leads to a second question, which offers to delete them
            // without sending.
            if (GuiUtils.ShowWarningDialogYesNo(CommonDict.UnsentErrorLogs, CommonDict.OopsLooksLikeSomethingWrongHappendLastTimeYouRanLantaNixDoYouWishToSendErrorLogsToBelvodor) == TaskDialogResult.Yes)
            {
                foreach (var file in unsent)
                {
                    var response = await BelvodorRequest.GetResponseAsync(LogJson.CreateFrom(Path.GetFileName(file), File.ReadAllText(file)));
                    if (response is { Success: true })
                        File.Delete(file);
                }
            }
            else if (GuiUtils.ShowWarningDialogYesNo(CommonDict.NiewysłaneLogi, CommonDict.ZnalezionoNiewysłaneLogiChceszJeUsunąć) == TaskDialogResult.Yes)
            {
                // The files are deleted only when the user answers yes to the second question.
                unsent.ForEach(File.Delete);
            }
        }

        /// <summary>
        /// The log files in the Logs folder, less the log of the run that is going on now.
        /// </summary>
        public static List<string> GetUnsentErrorLogs()
        {
            if (!Directory.Exists(Log.LogsDirectory)) return new List<string>();
            var current = Context.Current?.LogFile?.FilePath;
            // The current log is left out by an exact match on its path.
            return Directory.GetFiles(Log.LogsDirectory, "*.txt").Where(f => f != current).ToList();
        }
    }
}

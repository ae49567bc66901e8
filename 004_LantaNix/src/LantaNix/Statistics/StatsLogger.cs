using Newtonsoft.Json;

namespace LantaNix.Statistics
{
    /// <summary>
    /// Counts command runs per day in the Stats folder: a run is counted as an assumed failure when it
    /// starts and as a success when it ends well.
    /// </summary>
    public static class StatsLogger
    {
        private static readonly object FileLock = new();

        public static string StatsDirectory => Path.Combine(BelvodorApp.AddInLocalFilesDirectory, "Stats");

        public static string GetDayFilePath(DateTime day) => Path.Combine(StatsDirectory, $"{day:yyyy-MM-dd}.json");

        public static void SubmitAssumedFailureRun(string cmdName) => Count(cmdName, runs => runs.AssumedFailureRuns++);

        public static void SubmitSuccessfulRun(string cmdName) => Count(cmdName, runs => runs.SuccessfulRuns++);

        private static void Count(string cmdName, Action<CommandRuns> increment)
        {
            try
            {
                lock (FileLock)
                {
                    Directory.CreateDirectory(StatsDirectory);
                    var path = GetDayFilePath(DateTime.Today);
                    var dayLog = File.Exists(path)
                        ? JsonConvert.DeserializeObject<DailyStatsLog>(File.ReadAllText(path))
                        : DailyStatsLog.CreateFor(DateTime.Today);
                    if (!dayLog.Commands.TryGetValue(cmdName, out var runs))
                        dayLog.Commands[cmdName] = runs = new CommandRuns();
                    increment(runs);
                    File.WriteAllText(path, JsonConvert.SerializeObject(dayLog, Formatting.Indented));
                }
            }
            catch (Exception)
            {
                // Statistics never stop a command.
            }
        }
    }
}

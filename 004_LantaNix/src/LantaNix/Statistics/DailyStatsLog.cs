using LantaNix.App;
using LantaNix.Communication;
using Newtonsoft.Json;

namespace LantaNix.Statistics
{
    /// <summary>
    /// The command runs of one day, stored in the Stats folder and sent to the statistics server.
    /// </summary>
    public class DailyStatsLog : IBelvodorQuery
    {
        [JsonProperty(PropertyName = "date")]
        public DateTime Date { get; set; }

        [JsonProperty(PropertyName = "revitkey")]
        public string UserUid { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        /// <summary>
        /// Runs per command name; a run that never ends successfully stays an assumed failure.
        /// </summary>
        [JsonProperty(PropertyName = "commands")]
        public Dictionary<string, CommandRuns> Commands { get; set; } = new();

        public string GetResourcePath() => "https://bim-api.example/bim/stats";

        public string ToJson() => JsonConvert.SerializeObject(this);

        public static DailyStatsLog CreateFor(DateTime date)
            => new() { Date = date.Date, UserUid = AppAccount.UserUid, Version = BelvodorApp.PlugInVersion };
    }

    public class CommandRuns
    {
        [JsonProperty(PropertyName = "assumed_failures")]
        public int AssumedFailureRuns { get; set; }

        [JsonProperty(PropertyName = "successes")]
        public int SuccessfulRuns { get; set; }
    }
}

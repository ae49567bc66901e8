/*
 * Packs one error log into a JSON body for the error-log endpoint, together with the account
 * e-mail, user id and plug-in version. The JsonProperty names set the field names the server
 * receives.
 */
using LantaNix.App;
using LantaNix.Communication;
using LantaNix.ErrorManagement;
using Newtonsoft.Json;

namespace LantaNix.Statistics
{
    /// <summary>
    /// An error log sent to the error-log server.
    /// </summary>
    public class LogJson : IBelvodorQuery
    {
        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "revitkey")]
        public string UserUid { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "file_name")]
        public string FileName { get; set; }

        [JsonProperty(PropertyName = "log")]
        public string Content { get; set; }

        public string GetResourcePath() => "https://bim-api.example/bim/errorlog";

        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Takes the log's name and the text it returns from GetText.
        /// </summary>
        public static LogJson CreateFrom(Log log) => CreateFrom(log.Name, log.GetText());

        /// <summary>
        /// The account and version values are read at the moment the object is made.
        /// </summary>
        public static LogJson CreateFrom(string fileName, string content)
            => new() { Email = AppAccount.EMailAddress, UserUid = AppAccount.UserUid, Version = BelvodorApp.PlugInVersion, FileName = fileName, Content = content };
    }
}

/*
 * Holds the installer's settings as a data contract and converts them to and from JSON with
 * DataContractJsonSerializer. Serializing writes to a memory stream, then reads the text back and
 * adds line breaks.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Installer
{
    [DataContract]
    internal class AppSettingsDefinition
    {
        /// <summary>
        /// The data contract serializer skips field initializers when deserializing, so JSON
        /// without AppLanguage leaves this null.
        /// </summary>
        private string appLanguage = "English";

        [DataMember]
        public string EMailAddress { get; set; } = string.Empty;

        [DataMember]
        public string AppLanguage { get => appLanguage; set => appLanguage = value; }

        [DataMember]
        public string InstallationDate { get; set; }

        [DataMember]
        public bool SendStatistics { get; set; }

        [DataMember]
        public BelvodorGroupLocation BelvodorGroupLocation { get; set; }

        public string JSONSerializeToString()
        {
            MemoryStream ms = new MemoryStream();
            DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(AppSettingsDefinition));
            js.WriteObject(ms, this);
            // Rewinds the stream after writing so ReadToEnd reads the whole JSON rather than
            // nothing.
            ms.Position = 0;
            StreamReader sr = new StreamReader(ms);

            var ss = sr.ReadToEnd();

            // Breaks follow every comma and opening brace and precede every closing brace,
            // including any inside string values.
            var jsonSetting = ss
                .Replace(",", "," + Environment.NewLine)
                .Replace("{", "{" + Environment.NewLine)
                .Replace("}", Environment.NewLine + "}");

            return jsonSetting;
        }

        public static AppSettingsDefinition JSONDesrilize(string JSONdata)
        {
            DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(AppSettingsDefinition));
            // The text is encoded as UTF-8 bytes, which the JSON serializer reads by default.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(JSONdata));
            var obj = (AppSettingsDefinition)js.ReadObject(ms);
            return obj;
        }

    }
}

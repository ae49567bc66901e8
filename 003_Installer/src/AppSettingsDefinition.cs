/*
 * Holds user settings as a data contract and converts them to and from JSON text with
 * DataContractJsonSerializer. JSONDesrilize reads a UTF-8 string into a new instance, and
 * JSONSerializeToString writes the current instance back out with line breaks added.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Text;

namespace Installer
{
    [DataContract]
    class AppSettingsDefinition : IExtensibleDataObject
    {
        /// <summary>
        /// Members the add-in writes and this class doesn't define, such as FillPipeData; kept so a
        /// rewrite of settings.json doesn't drop them.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string EMailAddress { get; set; } = string.Empty;

        [DataMember]
        public string AppLanguage { get { return appLanguage; } set { appLanguage = value; } }

        /// <summary>
        /// Deserialization skips constructors and field initializers, so when a member is missing
        /// from the JSON, this field and EMailAddress come out null rather than with these
        /// defaults.
        /// </summary>
        private string appLanguage = "English";

        [DataMember]
        public string InstallationDate { get; set; }

        [DataMember]
        public bool SendStatistics { get; set; }

        [DataMember]
        public BelvodorGroupLocation BelvodorGroupLocation { get; set; }


        public AppSettingsDefinition()
        {

        }

        public string JSONSerializeToString()
        {
            DataContractJsonSerializer js;

            js = new DataContractJsonSerializer(typeof(AppSettingsDefinition));

            MemoryStream ms = new MemoryStream();
            js.WriteObject(ms, this);
            // Rewinds to the start of what WriteObject wrote; without it ReadToEnd returns an
            // empty string.
            ms.Position = 0;
            StreamReader sr = new StreamReader(ms);

            // Adds a line break after every comma and opening brace and before every closing brace
            // anywhere in the text, so {"A":1,"B":2} comes out with one member per line.
            string res = sr.ReadToEnd().Replace(",", "," + Environment.NewLine).Replace("{", "{" + Environment.NewLine).Replace("}", Environment.NewLine + "}");
            return res;
        }

        public static AppSettingsDefinition JSONDesrilize(string JSONdata)
        {
            DataContractJsonSerializer js;

            js = new DataContractJsonSerializer(typeof(AppSettingsDefinition));

            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(JSONdata));
            AppSettingsDefinition appSettingsDefinition = (AppSettingsDefinition)js.ReadObject(ms);
            return appSettingsDefinition;
        }
    }

}

/*
 * Holds the installer's settings as a data contract and converts them to and from JSON with
 * DataContractJsonSerializer. Serializing writes to a memory stream and then adds line breaks
 * after each comma and opening brace and before each closing brace. Deserializing reads the UTF-8
 * bytes of the given text.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Installer
{
    [DataContract]
    class AppSettingsDefinition
    {
        /// <summary>
        /// The "English" default applies only to objects built with the constructor, because
        /// data-contract deserialization does not run field initializers.
        /// </summary>
        string appLanguage = "English";
        [DataMember()]
        public String AppLanguage { get => appLanguage; set => appLanguage = value; }

        [DataMember()]
        public String EMailAddress { get; set; } = string.Empty;

        [DataMember()]
        public String InstallationDate { get; set; }


        [DataMember()]
        public Boolean SendStatistics { get; set; }

        [DataMember()]
        public BelvodorGroupLocation BelvodorGroupLocation { get; set; }

        public AppSettingsDefinition()
        {

        }

        public string JSONSerializeToString()
        {
            MemoryStream stream = new MemoryStream();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(AppSettingsDefinition));
            ser.WriteObject(stream, this);
            // WriteObject leaves the stream at its end, so it must be rewound here or ReadToEnd
            // would return an empty string.
            stream.Position = 0;
            return new StreamReader(stream).ReadToEnd().Replace(",", "," + Environment.NewLine).Replace("{", "{" + Environment.NewLine).Replace("}", Environment.NewLine + "}");
        }

        public static AppSettingsDefinition JSONDesrilize(String JSONdata)
        {
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(AppSettingsDefinition));

            MemoryStream stream = new MemoryStream(UTF8Encoding.UTF8.GetBytes(JSONdata));

            return (AppSettingsDefinition)ser.ReadObject(stream);
        }


    }
}

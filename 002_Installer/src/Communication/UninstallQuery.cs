using System;
using System.IO;
using System.Linq;

namespace Installer.Communication
{
    /// <summary>
    /// Uninstall info from settings.
    /// </summary>
    public class UninstallQuery : IBelvodorQuery
    {
        public string TimeStamp { get; set; }
        public string EMail { get; set; }

        /// <summary>
        /// Private so the only way to build one is GetUninstallQuery, which always fills both
        /// fields.
        /// </summary>
        private UninstallQuery()
        {
            // This place is empty by intention.
            // Use static instantiation for this object.
        }

        /// <summary>
        /// Static instantiation of the UninstallQuery object.
        /// I believe this is more flexible approach, than constructor.
        /// </summary>
        public static UninstallQuery GetUninstallQuery(string settingsPath)
        {
            UninstallQuery uninstallQuery = new UninstallQuery();

            uninstallQuery.EMail = TryGetEmail(settingsPath);
            // Stamped when the query is built, not when it is sent.
            uninstallQuery.TimeStamp = DateTime.Now.ToString("o");

            return uninstallQuery;
        }

        /// <summary>
        /// Sends the UninstallQuery info to the server.
        /// </summary>
        public void SendUninstallInfoToServer()
        {
            UninstallRequest.GetResponse(this);
        }

        /// <summary>
        /// Reads the e-mail address from the settings file, or "unknown" if it cannot be found.
        /// </summary>
        /// <param name="settingsPath"></param>
        private static string TryGetEmail(string settingsPath)
        {
            try
            {
                string text = File.ReadAllText(settingsPath);
                string[] sentences = text.Split(new char[] { ',' });

                foreach (string sentence in sentences)
                {
                    if (sentence.Contains("EMailAddress"))
                    {
                        var WordsOnlySentence = string.Concat(sentence.Replace("\"", "").Replace("EMailAddress", "").Replace(":", "").Replace("{", "").Where(c => !Char.IsWhiteSpace(c)));
                        return WordsOnlySentence;
                        
                    }
                }

                // "unknown" is returned both when no key is found and when reading the file
                // throws.
                return "unknown";
            }
            catch (Exception)
            {
                return "unknown";
            }
        }

        public string GetResourcePath()
        {
            return "https://api.example/bim/uninstall";
        }


        /// <summary>
        /// The JSON is expected in this form:
        /// {
        /// "uninstallDateTime": "2020-11-12T17:58:02.2637313+01:00",
        /// "email": "user@example.com"
        /// }
        /// </summary>
        public string ToJson()
        {
            // Values are inserted without escaping.
            var resultString = "{\"uninstallDateTime\": \"" + TimeStamp + "\"," ;
            resultString += "\"email\": \"" + EMail + "\"}";

            return resultString;
        }

    }
}

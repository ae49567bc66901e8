/*
 * Builds an installation error report (log text, optional e-mail, OS and version fields) and turns
 * it into the JSON body that ErrorLogRequest posts. Most fields start with fixed defaults, and the
 * OS text is read once per instance when it is created. ToJson stamps the creation time at the
 * moment the body is built, not at construction. SendLog passes the object to
 * ErrorLogRequest.GetResponse, which calls GetResourcePath for the address and ToJson for the
 * body.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using static System.Web.HttpUtility;

namespace Installer.Communication
{
    public class ErrorLogQuery : IBelvodorQuery
    {
        public string LogContents { get; set; }
        public string EMail { get; set; }
        public string TimeCreated {get; set; }
        public string RevitVersion { get; set; } = "N/A";
        public string RevitBuildVersion { get; set; } = "N/A";
        public string PlugInVersion { get; set; }
        public string UserComment { get; set; } = "N/A";
        public string CommandName { get; set; } = "Installation";
        /// <summary>
        /// The initializer runs for every new instance, so each report reads the registry again
        /// rather than sharing one cached value.
        /// </summary>
        public string OperatinSystemInfo { get; set; } = GetOpSysInfo();
        public string RevitLanguageVersion { get; set; } = "N/A";

        public void SendLog()
        {
            // GetResponse returns whether the post succeeded, but that flag is dropped here, so a
            // caller of SendLog cannot tell whether the report arrived.
            ErrorLogRequest.GetResponse(this);
        }

        public string GetResourcePath()
        {
            return "https://api.example/bim/errors";
        }

        /// <summary>
        /// Operating system info. For example: Windows 10 Pro, release: 1909, 64bit
        /// </summary>
        private static string GetOpSysInfo()
        {
            string osInfo = "";
            try
            {
                // Registry.GetValue returns null when the key itself is missing, so ToString
                // throws and the catch builds the text from Environment.OSVersion instead. A
                // missing value under an existing key gives the empty default, which leaves an
                // empty name or release.
                var productName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "").ToString();
                var release = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "").ToString();
                var bitnes = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
                osInfo = productName + ", release: " + release + ", " + bitnes;
            }
            catch
            {
                var bitnes = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
                osInfo = string.Format("(from env.osversion) {0}, {1}", Environment.OSVersion, bitnes);
            }

            return osInfo;
        }



        public string ToJson()
        {
            // The "O" round-trip format gives an ISO 8601 local time with its UTC offset, and it
            // is reset on every call.
            TimeCreated = DateTime.Now.ToString("O");
            // The log and the typed e-mail are escaped as JSON strings, so quotes, backslashes and
            // line breaks in them keep the JSON valid; the other fields are set by the program.
            var resultString = "{ \"logContents\": \"" + JavaScriptStringEncode(LogContents) + "\", " +
                "\"email\": \"" + JavaScriptStringEncode(EMail) + "\", " +
                "\"timeCreated\": \"" + TimeCreated + "\", " +
                "\"commandName\": \"" + CommandName + "\", " +
                "\"pluginVersion\": \"" + PlugInVersion + "\", " +
                "\"revitVersion\": \"" + RevitVersion + "\", " +
                "\"revitLanguageVersion\": \"" + RevitLanguageVersion + "\", " +
                "\"opSystemInfo\": \"" + OperatinSystemInfo + "\", " +
                "\"userComments\": \"" + UserComment + "\" }";

            return resultString;
        }
  
    }
}

using System;
using System.IO;
using System.Net;

namespace Installer.Communication
{
    /// <summary>
    /// Error report posted to the errors endpoint; unset fields go out as "N/A", and the command
    /// name is "Installation".
    /// </summary>
    public class ErrorLogQuery : IBelvodorQuery
    {
        /// <summary>
        /// Content of the log file.
        /// </summary>
        public string LogContents { get; set; }
        /// <summary>
        /// Email of the user if they are willing to give it.
        /// </summary>
        public string EMail { get; set; }
        /// <summary>
        /// Generated time of the log that stored locally.
        /// </summary>
        public string TimeCreated { get; set; }
        /// <summary>
        /// Version of Revit.
        /// </summary>
        public string RevitVersion { get; set; } = "N/A";
        /// <summary>
        /// Build version of Revit, saved by Revit internally
        /// </summary>
        public string RevitBuildVersion { get; set; } = "N/A";
        /// <summary>
        /// Addin version
        /// </summary>
        public string PlugInVersion { get; set; }
        /// <summary>
        /// Comments from user while sending the log.
        /// </summary>
        public string UserComment { get; set; } = "N/A";
        /// <summary>
        /// Name of the command from tool's ribbon while error occured
        /// </summary>
        public string CommandName { get; set; } = "Installation";
        /// <summary>
        /// Full name version of the operation system 
        /// Examples:
        /// 1. Windows 10 Professional, release: 1803, 64bit
        /// 2. Windows 10 Enterprise 2015 LTSB, release: 1607, 64bit
        /// </summary>
        public string OperatinSystemInfo { get; set; } = GetOpSysInfo();
        /// <summary>
        /// Code of the Revit language.
        /// </summary>
        public string RevitLanguageVersion { get; set; } = "N/A";

        public void SendLog()
        {
            ErrorLogRequest.GetResponse(this);
        }

        /// <summary>
        /// Server URL that post / get requests will be sent to.
        /// </summary>
        public string GetResourcePath()
        {
            return "https://telemetry-api.example/bim/errors";
        }

        /// <summary>
        /// Gets user's OS detail information from registry.
        /// </summary>
        private static string GetOpSysInfo()
        {
            string osDetail = "";
            // Reads product name and release from the registry; a missing value gives an empty
            // string, so only a failed read takes the fallback.
            try //Look registry for entering more effective information.
            {
                var osName = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "").ToString();
                var osRelease = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "").ToString();
                var osBit = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
                // For example "Windows 10 Pro, release: 1803, 64bit".
                osDetail = $"{osName}, release: {osRelease}, {osBit}";
            }
            catch //Registry was unreachable, fallback.
            {
                var operatingSystemBit = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
                osDetail = string.Format("(from env.osversion) {0}, {1}", Environment.OSVersion, operatingSystemBit);
            }
            return osDetail;
        }

        /// <summary>
        /// Generates Json string out of ErrorLogQuery object.
        /// </summary>
        public string ToJson()
        {
            // Stamps the send time, so it overwrites any TimeCreated value set earlier.
            TimeCreated = DateTime.Now.ToString("O");

            string tempContents;
            // Backslashes are doubled first so the newline step below doesn't get its own escapes
            // doubled again.
            tempContents = LogContents.Replace("\\", "\\\\");
            // Environment.NewLine pairs and lone "\n" are sent the same way; lone "\r", tabs and
            // quotes are escaped as well.
            tempContents = tempContents.Replace(Environment.NewLine, "\\\\\\n");
            tempContents = tempContents.Replace("\n", "\\\\\\n");
            tempContents = tempContents.Replace("\r", "\\r");
            tempContents = tempContents.Replace("\t", "\\t");
            tempContents = tempContents.Replace("\"", "\\\"");

            // Built by hand: apart from LogContents, values go in exactly as they are, so a quote
            // in the e-mail or a comment breaks the JSON.
            return "{ " +
                "\"logContents\": \"" + tempContents + "\", " +
                "\"email\": \"" + EMail + "\", " +
                "\"timeCreated\": \"" + TimeCreated + "\", " +
                "\"commandName\": \"" + CommandName + "\", " +
                "\"pluginVersion\": \"" + PlugInVersion + "\", " +
                "\"revitVersion\": \"" + RevitVersion + "\", " +
                "\"revitLanguageVersion\": \"" + RevitLanguageVersion + "\", " +
                "\"opSystemInfo\": \"" + OperatinSystemInfo + "\", " +
                "\"userComments\": \"" + UserComment + "\"" +
                " }";
        }
    }

    /// <summary>
    /// Sends log query, returns boolean true if succeed.
    /// </summary>
    public class ErrorLogRequest
    {
        private HttpWebRequest Request { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="resourcePath"></param>
        private ErrorLogRequest(string resourcePath)
        {
            Request = (HttpWebRequest)HttpWebRequest.Create(resourcePath);
            Request.Credentials = null;
            // The proxy's credentials are cleared before the proxy is dropped, because this line
            // reads Request.Proxy.
            Request.Proxy.Credentials = null;
            Request.Proxy = null;
            Request.ContentType = "application/json";
            Request.Headers.Add("Ocp-Apim-Subscription-Key: <subscription-key>");
            Request.Method = "POST";
        }

        /// <summary>
        /// Sends current instance of ErrorLogQuery with /errors endpoint, return true if success.
        /// </summary>
        public static bool GetResponse(ErrorLogQuery queryObj)
        {
            try
            {
                // Sets TLS 1.2 for the whole process, not just this request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                var reqInstance = new ErrorLogRequest(queryObj.GetResourcePath());
                var request = reqInstance.Request;

                var jsonString = queryObj.ToJson();
                using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(jsonString);
                }

                var response = request.GetResponse() as HttpWebResponse;
                // Only 200 counts as success; any other 2xx status returns false.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

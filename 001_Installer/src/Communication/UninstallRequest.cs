/*
 * Builds an uninstall record with the local time and an e-mail read from a settings file, turns it
 * into a JSON body and posts it to the uninstall endpoint. The constructor is private, so
 * GetUninstallQuery is the only way to create a query. SendUninstallInfoToServer hands the query
 * to UninstallRequest.GetResponse. That method creates a configured HttpWebRequest, writes ToJson
 * into its body and reports success as a bool.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Installer.Communication
{
    /// <summary>
    /// Constructds new uninstallation query sets with e-mail and date of uninstallation.
    /// </summary>
    public class UninstallQuery : IBelvodorQuery
    {
        /// <summary>
        /// Date & time of uninstallation.
        /// </summary>
        public string TimeStamp { get; set; }

        /// <summary>
        /// User's e-mail.
        /// </summary>
        public string EMail { get; set; }

        private UninstallQuery() { }

        /// <summary>
        /// TimeStamp uses the round-trip "o" format of local time, so it carries the UTC offset.
        /// </summary>
        public static UninstallQuery GetUninstallQuery(string settingsPath) =>
            new UninstallQuery()
            {
                EMail = TryGetEmail(settingsPath),
                TimeStamp = DateTime.Now.ToString("o")
            };

        public void SendUninstallInfoToServer()
        {
                UninstallRequest.GetResponse(this);
        }

        private static string TryGetEmail(string settingsPath)
        {
            try
            {
                var settingsJson = File.ReadAllText(settingsPath);
                var settingsItems = settingsJson.Split(',');
                foreach (var item in settingsItems)
                {
                    if (item.Contains("EMailAddress"))
                        return new string((item.Replace("\"", "").Replace("EMailAddress", "").Replace(":", "")).Where(c => !Char.IsWhiteSpace(c)).ToArray());
                }
                return "unknown";
            }catch(Exception)
            {
                return "unknown";
            }
        }


        public string GetResourcePath()
        {
            return "https://telemetry-api.example/bim/uninstall";
        }

        public string ToJson()
        {
            return
                "{" +
                    $"\"uninstallDateTime\": \"{TimeStamp}\"," +
                    $"\"email\": \"{EMail}\"" +
                "}"; ;
        }
    }

    /// <summary>
    /// Sends UninstallQuery with extra information. /uninstall endpoint. returns boolean value of success state.
    /// </summary>
    public class UninstallRequest
    {
        private HttpWebRequest Request { get; set; }

        private UninstallRequest(string resourcePath)
        {
            Request = (HttpWebRequest)HttpWebRequest.Create(resourcePath);
            Request.Credentials = null;
            // Proxy credentials are cleared before Proxy is set to null, since reading Proxy after
            // that would throw.
            Request.Proxy.Credentials = null;
            Request.Proxy = null;
            Request.ContentType = "application/json";
            Request.Headers.Add("Ocp-Apim-Subscription-Key: <subscription-key>");
            Request.Method = "POST";
        }

        public static bool GetResponse(UninstallQuery queryObj)
        {
            try
            {
                // This sets TLS 1.2 for the whole process, so it affects every later connection
                // and not just this request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                var requestInstance = new UninstallRequest(queryObj.GetResourcePath());

                using (StreamWriter streamWriter = new StreamWriter(requestInstance.Request.GetRequestStream()))
                {
                    streamWriter.Write(queryObj.ToJson());
                }

                // Error statuses make GetResponse throw and land in the catch, so each failure
                // gives false; SendUninstallInfoToServer ignores the result.
                var response = requestInstance.Request.GetResponse() as HttpWebResponse;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}

/*
 * Sends an UninstallQuery to its uninstall address as a JSON POST and returns true only for an
 * HTTP 200 reply. The request setup matches the error-log sender, with a new request built for
 * every call.
 */
using System;
using System.IO;
using System.Net;

namespace Installer.Communication
{
    public class UninstallRequest
    {
        private HttpWebRequest Request { get; set; }



        private UninstallRequest(string resourcePath)
        {
            Request = (HttpWebRequest)WebRequest.Create(resourcePath);
            Request.Credentials = null;
            Request.Proxy.Credentials = null;
            // With Proxy set to null the request goes straight to the server. Its credentials are
            // cleared on the line above, while the object still exists.
            Request.Proxy = null;
            Request.ContentType = "application/json"; 
            Request.Headers.Add("Ocp-Apim-Subscription-Key: YOUR_SUBSCRIPTION_KEY");
            Request.Method = "POST";
        }

        public static bool GetResponse(UninstallQuery queryObj)
        {
            try
            {
                ///Secure TLS 1.2 protocol for authentication
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                UninstallRequest uninstallReequest = new UninstallRequest(queryObj.GetResourcePath());
                HttpWebRequest httpWebRequest = uninstallReequest.Request;

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    // The JSON is written and the writer disposed before GetResponse runs, so the
                    // request body is complete and the stream is closed when the reply is read.
                    streamWriter.Write(queryObj.ToJson());
                }
                var httpResponse = (HttpWebResponse)uninstallReequest.Request.GetResponse();


                // Network failures and non-success statuses throw inside the try, so callers only
                // ever see true or false, never an exception.
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                /// Response from the server is not 200, something went wrong
                return false;
            }
        }
    }
}

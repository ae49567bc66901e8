/*
 * Posts an ErrorLogQuery as JSON to the address the query supplies and reports success as a bool.
 * Each call builds a fresh request object whose constructor fixes the method, content type and
 * headers.
 */
using System;
using System.IO;
using System.Net;

namespace Installer.Communication
{
    public class ErrorLogRequest
    {
        private HttpWebRequest Request { get; set; }



        private ErrorLogRequest(string resourcePath)
        {
            Request = (HttpWebRequest)WebRequest.Create(resourcePath);
            Request.Credentials = null;
            // The proxy's credentials are cleared before the proxy itself is removed. Swapping
            // these two lines would dereference a null Proxy.
            Request.Proxy.Credentials = null;
            Request.Proxy = null;
            Request.ContentType = "application/json"; 
            Request.Headers.Add("Ocp-Apim-Subscription-Key: YOUR_SUBSCRIPTION_KEY");
            Request.Method = "POST";
        }

        public static bool GetResponse(ErrorLogQuery queryObj)
        {
            try
            {
                // The setting is process-wide, so every later HTTPS connection in the installer
                // also uses TLS 1.2 only.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ErrorLogRequest errorLogRequest = new ErrorLogRequest(queryObj.GetResourcePath());
                HttpWebRequest httpWebRequest = errorLogRequest.Request;
                string postData = queryObj.ToJson();

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(postData);
                }
                // HttpWebRequest.GetResponse throws a WebException for error statuses, so those
                // end in the catch. Any other status that is not exactly 200, such as 201, returns
                // false from the else branch.
                var httpResponse = (HttpWebResponse)errorLogRequest.Request.GetResponse();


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

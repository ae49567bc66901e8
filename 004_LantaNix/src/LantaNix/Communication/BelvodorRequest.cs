/*
 * Sends query objects to a web service over one shared HttpClient and turns each reply into a
 * typed response. Each public overload hands its query to the generic GetResponseAsync with the
 * matching response type. That method builds a request from the query's resource path, attaches
 * the query's JSON unless the verb is GET, sends it and parses the reply. Any exception yields the
 * fallback from GetDefaultResponse.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using LantaNix.App;
using LantaNix.ErrorManagement;
using LantaNix.Statistics;

namespace LantaNix.Communication
{
    public class BelvodorRequest
    {
        /// <summary>
        /// One static client is reused by every call rather than created per request.
        /// </summary>
        private static readonly HttpClient Client = new();
        
        private HttpRequestMessage Request { get; set; }
        
        private BelvodorRequest(string resourcePath, string method)
        {
            Request = new HttpRequestMessage(new HttpMethod(method), resourcePath);
            Request.Headers.TryAddWithoutValidation("Content-Type", "application/json");
            Request.Headers.Add("Ocp-Apim-Subscription-Key", "YOUR_SUBSCRIPTION_KEY");
        }

        public static async Task<StatsResponse> GetResponseAsync(DailyStatsLog dailyStatsLog)
        {
            return await GetResponseAsync<StatsResponse>(dailyStatsLog);
        }

        public static async Task<ErrorResponse> GetResponseAsync(LogJson logJson)
        {
            return await GetResponseAsync<ErrorResponse>(logJson);
        }

        public static async Task<VerificationResponse> GetResponseAsync(VerificationRequest verificationRequest)
        {
            return await GetResponseAsync<VerificationResponse>(verificationRequest);
        }

        public static async Task<DownloadLinkResponse> GetResponseAsync(DownloadLinkRequest downloadLinkRequest)
        {
            return await GetResponseAsync<DownloadLinkResponse>(downloadLinkRequest);
        }

        /// <summary>
        /// The public overloads never pass a verb, so all of them send POST with a JSON body.
        /// </summary>
        private static async Task<T> GetResponseAsync<T>(IBelvodorQuery queryObj, string verb = "POST")
            where T : new()
        {
            try
            {
                var belvodorRequest = new BelvodorRequest(queryObj.GetResourcePath(), verb);

                // Upper-casing makes "get" skip the body as well.
                if (verb.ToUpper() != "GET")
                {
                    string jsonContent = queryObj.ToJson();
                    belvodorRequest.Request.Content = new StringContent(jsonContent, System.Text.Encoding.UTF8, "application/json");
                }

                var response = await Client.SendAsync(belvodorRequest.Request);
                var responseString = await response.Content.ReadAsStringAsync();
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                // A download-link reply is the raw response text rather than JSON, and a
                // non-success status gives the fallback.
                if (typeof(T) == typeof(DownloadLinkResponse))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return GetDefaultResponse<T>();
                    }

                    // T is DownloadLinkResponse here, so the cast through object succeeds.
                    T data = new T();
                    ((DownloadLinkResponse)(object)data).DownloadLink = responseString;
                    return data;
                }

                // Other types are parsed whatever the status code; unknown JSON members and null
                // values are ignored.
                return JsonConvert.DeserializeObject<T>(responseString, settings);
            }
            catch (Exception)
            {
                return GetDefaultResponse<T>();
            }
        }
        
        /// <summary>
        /// Stats and error responses fall back to a new empty object; any other type gets default,
        /// which is null for a class.
        /// </summary>
        private static T GetDefaultResponse<T>() where T : new()
        {
            Type type = typeof(T);
            if (type == typeof(StatsResponse))
            {
                return new T();
            }

            if (type == typeof(ErrorResponse))
            {
                return new T();
            }

            return default;
        }
    }
}

/*
 * Holds the request body for an account verification call. Newtonsoft.Json writes it with
 * lowercase JSON keys, and GetResourcePath gives the fixed endpoint it is sent to.
 */
using Newtonsoft.Json;
using LantaNix.Communication;

namespace LantaNix.App
{
    public class VerificationRequest : IBelvodorQuery
    {
        [JsonProperty(PropertyName = "email")]
        public string? Email { get; set; }

        [JsonProperty(PropertyName = "revitkey")]
        public string? UserUid { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string? Version { get; set; }

        [JsonProperty(PropertyName = "date_installed")]
        public DateTime DateInstalled { get; set; }


        /// <summary>
        /// The private constructor forces callers to use Create, which sets all four fields at
        /// once.
        /// </summary>
        private VerificationRequest() { }

        public static VerificationRequest Create(string email, string userUid, string version, DateTime dateInstalled)
        {
            return new VerificationRequest() { Email = email, UserUid = userUid, Version = version, DateInstalled = dateInstalled };
        }

        public string GetResourcePath()
        {
            return "https://bim-api.example/bim/verify";
        }

        /// <summary>
        /// The JsonProperty names above become the keys, and DateInstalled is written in
        /// Newtonsoft's default date format.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

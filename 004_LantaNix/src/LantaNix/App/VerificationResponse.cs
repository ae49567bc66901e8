namespace LantaNix.App
{
    /// <summary>
    /// Reply of the verify server to a VerificationRequest.
    /// </summary>
    public class VerificationResponse
    {
        public ResponseCode ResponseCode { get; set; }

        public bool Valid { get; set; }

        public DateTime ExpiryDate { get; set; }

        public string[] BonusCmds { get; set; }

        /// <summary>
        /// Set when a newer version than the one sent can be downloaded.
        /// </summary>
        public string NewVersionNumber { get; set; }

        public string ReleaseNotes { get; set; }
    }
}

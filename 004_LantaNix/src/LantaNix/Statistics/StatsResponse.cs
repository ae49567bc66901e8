namespace LantaNix.Statistics
{
    /// <summary>
    /// Reply of the statistics server; a failed request gives a new instance with Success false.
    /// </summary>
    public class StatsResponse
    {
        public bool Success { get; set; }
    }

    /// <summary>
    /// Reply of the error-log server; a failed request gives a new instance with Success false.
    /// </summary>
    public class ErrorResponse
    {
        public bool Success { get; set; }
    }
}

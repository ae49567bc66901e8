namespace LantaNix.Utilities.GUI.Data
{
    /// <summary>
    /// One warning or error line shown in a report control.
    /// </summary>
    public class ReportControlContent
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public bool Error { get; set; }
    }
}

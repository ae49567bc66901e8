using System.Text;
using Autodesk.Revit.DB;

namespace LantaNix.ErrorManagement
{
    /// <summary>
    /// A command or process log: time-stamped lines, kept in memory or in a file of the Logs folder.
    /// </summary>
    public abstract class Log
    {
        public static string LogsDirectory => Path.Combine(BelvodorApp.AddInLocalFilesDirectory, "Logs");

        public string Name { get; protected set; }

        protected abstract void Write(string text);

        public abstract string GetText();

        public void AppendLine(string line)
        {
            Write($"{DateTime.Now:HH:mm:ss.fff} {line}{Environment.NewLine}");
        }

        public void AppendSection(string sectionName)
        {
            Write($"{Environment.NewLine}===== {sectionName} ====={Environment.NewLine}");
        }

        public void AppendExceptionDetails(Exception ex)
        {
            AppendSection("Exception");
            for (var e = ex; e != null; e = e.InnerException)
                AppendLine($"{e.GetType().FullName}: {e.Message}{Environment.NewLine}{e.StackTrace}");
        }

        public void AppendElementListDetails(string header, IEnumerable<Element> elements)
        {
            var sb = new StringBuilder(header);
            foreach (var el in elements)
                sb.Append($"{Environment.NewLine}    {el?.Id?.Value} {el?.Name}");
            AppendLine(sb.ToString());
        }

        /// <summary>
        /// File name of a new log: the originator and the start time.
        /// </summary>
        protected static string NewFileName(string originatorName)
            => $"{originatorName}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss-fff}.txt";
    }
}

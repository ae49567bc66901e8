using System.Text;
using Autodesk.Revit.DB;

namespace LantaNix.ErrorManagement
{
    /// <summary>
    /// A log kept in memory, for work outside a command (start-up, updaters, modeless windows);
    /// Save writes it to the Logs folder when something went wrong.
    /// </summary>
    public class InMemoryLog : Log
    {
        private readonly StringBuilder _text = new();

        private InMemoryLog() { }

        public static InMemoryLog InitializeLogFile(string originatorName)
        {
            var log = new InMemoryLog { Name = originatorName };
            log.AppendLine($"{originatorName} started, LantaNix {BelvodorApp.PlugInVersion}");
            return log;
        }

        public static InMemoryLog InitializeLogFile(string originatorName, Document doc)
        {
            var log = InitializeLogFile(originatorName);
            log.AppendLine($"Document: {doc?.Title}");
            return log;
        }

        protected override void Write(string text)
        {
            lock (_text)
                _text.Append(text);
        }

        public override string GetText()
        {
            lock (_text)
                return _text.ToString();
        }

        public void Save()
        {
            Directory.CreateDirectory(LogsDirectory);
            File.WriteAllText(Path.Combine(LogsDirectory, NewFileName(Name)), GetText());
        }
    }
}

namespace LantaNix.ErrorManagement
{
    /// <summary>
    /// A log written straight to a file in the Logs folder; it is deleted when its run ends without
    /// error, so the files left there are the logs of failed runs.
    /// </summary>
    public class LogFile : Log
    {
        public string FilePath { get; private set; }

        private LogFile() { }

        public static LogFile InitializeLogFile(string originatorName)
        {
            Directory.CreateDirectory(LogsDirectory);
            var log = new LogFile { Name = originatorName, FilePath = Path.Combine(LogsDirectory, NewFileName(originatorName)) };
            log.AppendLine($"{originatorName} started, LantaNix {BelvodorApp.PlugInVersion}");
            return log;
        }

        protected override void Write(string text)
        {
            lock (this)
                File.AppendAllText(FilePath, text);
        }

        public override string GetText() => File.Exists(FilePath) ? File.ReadAllText(FilePath) : string.Empty;

        public void Delete()
        {
            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }
    }
}

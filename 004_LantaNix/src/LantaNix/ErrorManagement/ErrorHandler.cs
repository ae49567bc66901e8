using LantaNix.Translations;
using LantaNix.Utilities;

namespace LantaNix.ErrorManagement
{
    /// <summary>
    /// Last stop of an exception: marks the run as failed so its log is kept, writes the exception
    /// to the log and tells the user.
    /// </summary>
    public static class ErrorHandler
    {
        public static void HandleError(Exception ex)
        {
            var context = Context.Current;
            if (context?.LogFile != null)
            {
                context.ErrorRun = true;
                context.LogFile.AppendExceptionDetails(ex);
            }
            else
            {
                var log = InMemoryLog.InitializeLogFile("ErrorHandler");
                log.AppendExceptionDetails(ex);
                log.Save();
            }

            GuiUtils.ShowWarningDialog(CommonDict.LantaNix, ex.Message);
        }
    }
}

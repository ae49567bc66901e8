using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix;
using LantaNix.ErrorManagement;
using LantaNix.Utilities.GUI;

namespace LantaNix.Tests.Core
{
    /// <summary>
    /// A new empty stand-in model, and the command context the add-in makes for it.
    /// </summary>
    internal static class TestModel
    {
        /// <summary>
        /// Takes the place of the progress window, which needs WPF.
        /// </summary>
        public class SilentProgress : IProgressDialogAbort
        {
            public bool AbortFlag => false;
            public void UpdateProgressInfo(string progressInfo) { }
            public void UpdateProgressInfo(string progressInfo, int curVal, int maxVal) { }
            public void Hide() { }
            public void UnHide() { }
            public void Close() { }
        }

        public static ExternalCommandData NewCommandData(Document doc = null)
            => new(new UIApplication(new UIDocument(doc ?? new Document())));

        public static ExternalCommandData SetCommandContext(Document doc = null)
        {
            var commandData = NewCommandData(doc);
            Context.Current = Context.SetCurrentContext(commandData);
            Context.Current.LogFile = LogFile.InitializeLogFile("test");
            return commandData;
        }
    }

    /// <summary>
    /// Tests that set a command context: the context, and its log, are finalized after each test.
    /// </summary>
    public abstract class CommandContextTests : IDisposable
    {
        public void Dispose()
        {
            Context.Current?.FinalizeCurrentContext();
            Context.Current = null;
        }
    }
}

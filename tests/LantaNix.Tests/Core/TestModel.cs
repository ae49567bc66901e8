using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix;
using LantaNix.ErrorManagement;

namespace LantaNix.Tests.Core
{
    /// <summary>
    /// A new empty stand-in model, and the command context the add-in makes for it.
    /// </summary>
    internal static class TestModel
    {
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
}

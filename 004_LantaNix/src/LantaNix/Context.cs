/*
 * Holds per-command state: the Revit application, active document, initial selection, log file,
 * progress-dialog abort state and error details. SetCurrentContext and SetCurrentContextLite each
 * build a fresh instance and return it without assigning Current, so the caller must do that.
 * FinalizeCurrentContext cleans up at the end of a run.
 */
using System.Collections.Generic;
using LantaNix.ErrorManagement;
using Autodesk.Revit.DB;
using LantaNix.Utilities.GUI;
using Autodesk.Revit.UI;

namespace LantaNix
{
    public class Context
    {
        private bool _commandAbortFlag;

        public static Context Current { get; set; }

        public UIApplication UIApp { get; private set; } = null!;

        public UIDocument UIDoc { get; private set; } = null!;

        public Document Doc { get; private set; } = null!;

        public IProgressDialogAbort? IProgDialogA { get; set; }

        public bool ErrorRun { get; set; }

        public string ErrorStackTrace { get; private set; } = null!;

        public string ErrorLastMethodName { get; private set; } = null!;

        public ICollection<ElementId> InitialSelectedElements { get; private set; } = null!;

        public LogFile LogFile { get; set; } = null!;

        public bool CommandAbortFlag
        {
            // The value comes only from the progress dialog's AbortFlag; with no dialog it is
            // false.
            get { return IProgDialogA is not null && IProgDialogA.AbortFlag; }

            set { _commandAbortFlag = value; }
        }

        private Context()
        { }

        /// <summary>
        /// Reads the UI application, active document and current selection from the command data;
        /// LogFile is left unset here.
        /// </summary>
        public static Context SetCurrentContext(ExternalCommandData cmdData)
        {
            var newContext = new Context { UIApp = cmdData.Application };
            newContext.UIDoc = newContext.UIApp.ActiveUIDocument;
            newContext.InitialSelectedElements = newContext.UIDoc.Selection.GetElementIds();
            newContext.Doc = newContext.UIDoc.Document;
            newContext.CommandAbortFlag = false;
            newContext.ErrorRun = false;
            newContext.ErrorLastMethodName = newContext.ErrorStackTrace = string.Empty;

            return newContext;
        }

        internal static Context SetCurrentContextLite(string originatorName)
        {
            // Used without command data, so only the log file, initialized from originatorName,
            // and the error fields are set.
            var newContext = new Context { LogFile = LogFile.InitializeLogFile(originatorName), ErrorRun = false };
            newContext.ErrorLastMethodName = newContext.ErrorStackTrace = string.Empty;

            return newContext;
        }

        public void FinalizeCurrentContext()
        {
            // A run with ErrorRun set keeps its log file; otherwise the log is deleted, and any
            // progress dialog is closed either way.
            if (!ErrorRun)
                LogFile?.Delete();

            if (IProgDialogA is not null)
                IProgDialogA.Close();
        }
    }
}

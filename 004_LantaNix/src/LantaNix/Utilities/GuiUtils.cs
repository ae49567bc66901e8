using Autodesk.Revit.UI;

namespace LantaNix.Utilities
{
    /// <summary>
    /// Class with methods specific to the revit GUI.
    /// </summary>
    public class GuiUtils
    {
        /// <summary>
        /// Show a preset type task dialog with a warning icon.
        /// </summary>
        public static void ShowWarningDialog(string title, string message)
        {
            // The constructor argument is the window title; the message goes in the main
            // instruction.
            TaskDialog diag = new TaskDialog(title);
            diag.MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning;
            diag.MainInstruction = message;
            // Modal; with no buttons set, TaskDialog shows Close only.
            diag.Show();
        }

        /// <summary>
        /// Show a preset type task dialog with a warning icon and a yes or no outcome.
        /// </summary>
        public static TaskDialogResult ShowWarningDialogYesNo(string title, string message)
        {
            TaskDialog diag = new TaskDialog(title);
            diag.MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning;
            diag.MainInstruction = message;
            // The Close button is not included, so the result is Yes, No or Cancel if the dialog
            // is dismissed.
            diag.CommonButtons = TaskDialogCommonButtons.Yes
                    | TaskDialogCommonButtons.No;
            return diag.Show();
        }
    }
}

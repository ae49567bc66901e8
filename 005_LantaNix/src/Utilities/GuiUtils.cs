/*
 * Shows Revit task dialogs with a warning icon, either as a plain notice or as a yes/no question
 * whose answer is returned.
 */
using Autodesk.Revit.UI;

namespace LantaNix.Utilities
{
    public class GuiUtils
    {
        public static void ShowWarningDialog(string title, string message)
        {
            TaskDialog td = new TaskDialog(title)
            {
                MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                MainInstruction = message
            };
            // Show blocks until the user dismisses the dialog, and its result is discarded here.
            td.Show();
        }
        public static TaskDialogResult ShowWarningDialogYesNo(string title, string message)
        {
            TaskDialog td = new TaskDialog(title)
            {
                MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                MainInstruction = message,
                CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
            };
            // Returns the button the user chose, so callers branch on TaskDialogResult.Yes or No.
            return td.Show();
        }
    }
}

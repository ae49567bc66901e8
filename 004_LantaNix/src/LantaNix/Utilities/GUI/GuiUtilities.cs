using LantaNix.Prefab;

namespace LantaNix.Utilities.GUILibrary
{
    public static class GuiUtilities
    {
        /// <summary>
        /// Asks the user for a text; false when the dialog is closed without OK.
        /// </summary>
        public static bool InputText(string defaultText, string question, out string text)
        {
            var window = new InputWindow(question, defaultText);
            var accepted = window.ShowDialog() == true;
            text = accepted ? window.Answer : null;
            return accepted;
        }
    }
}

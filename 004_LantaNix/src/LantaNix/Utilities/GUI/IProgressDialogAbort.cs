namespace LantaNix.Utilities.GUI
{
    /// <summary>
    /// Contract for a progress dialog the user can cancel. Long-running work should poll AbortFlag
    /// between steps and stop when it is true, because the dialog only records the request. Hide
    /// and UnHide may alternate, but once Close is called no member should be used again.
    /// </summary>
    public interface IProgressDialogAbort
    {
        /// <summary>
        /// Indicates if current dialog has been aborted by the user
        /// </summary>
        bool AbortFlag { get; }

        /// <summary>
        /// Method for updating progress dialog
        /// </summary>
        /// <param name="progressInfo">Short string describing progress task currently shown on the screen</param>
        void UpdateProgressInfo(string progressInfo);

        /// <summary>
        /// Method for updating progress dialog
        /// </summary>
        /// <param name="progressInfo">Short string describing progress task currently shown on the screen</param>
        /// <param name="curVal">Current progress value</param>
        /// <param name="maxVal">Maximum progress value</param>
        void UpdateProgressInfo(string progressInfo, int curVal, int maxVal);

        /// <summary>
        /// Hides dialog from the screen.
        /// This dialog can be unhidden again later.
        /// </summary>
        void Hide();

        /// <summary>
        /// Shows the dialog on the screen if it was previously hidden.
        /// </summary>
        void UnHide();

        /// <summary>
        /// Closes dialog box.
        /// After that dialog box can't be used anymore.
        /// </summary>
        void Close();
    }
}

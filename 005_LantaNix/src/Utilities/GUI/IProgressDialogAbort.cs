/*
 * Contract for a progress window: status text with optional current and maximum counts, hiding,
 * reshowing, closing, and a read-only abort flag.
 */
namespace LantaNix.Utilities.GUI
{
    public interface IProgressDialogAbort
    {
        bool AbortFlag { get; }
        void UpdateProgressInfo(string progressInfo);
        void UpdateProgressInfo(string progressInfo, int curVal, int maxVal);
        void Hide();
        void UnHide();
        void Close();
    }

}

/*
 * Contract for a report panel that holds an observable collection of ReportControlContent entries,
 * each with a title, text and error flag. Entries can be added at the end or the start, cleared,
 * or removed by title or text, and the panel exposes read-only OK and warning-visibility states.
 */
using System.Collections.ObjectModel;
using System.Windows;
using LantaNix.Utilities.GUI.Data;

namespace LantaNix.Utilities.GUI.Interfaces
{
    public interface IReportControler
    {
        ObservableCollection<ReportControlContent> Warnings { get; set; }

        bool OkIsEnabled { get; }

        bool IsWarningVisible { get; }


        void ClearInfo();
        void AddInfo(string title, string text, bool error);
        void AddInfoToStart(string title, string text, bool error);
        void RemoveInfoWithText(string text);
        void RemoveInfoWithTitle(string title);
    }
}

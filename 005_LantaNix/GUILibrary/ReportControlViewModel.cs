/*
 * Keeps the report lines in an ObservableCollection. After each change made through its methods,
 * or when the collection is replaced, it raises change notifications for OkIsEnabled and
 * IsWarningVisible. Both of these are computed on each read, so the notifications are what make
 * bindings read them again.
 */
using System.Collections.ObjectModel;
using LantaNix.Utilities.GUI.Data;
using LantaNix.Utilities.GUI.Interfaces;

namespace LantaNix.Utilities.GUI.ViewModel
{
    /// <summary>
    /// The warnings and errors a report control lists; OK is enabled while none of them is an
    /// error.
    /// </summary>
    public class ReportControlViewModel : NotifyPropertyChangeBase, IReportControler
    {
        private ObservableCollection<ReportControlContent> _warnings = new();

        public ObservableCollection<ReportControlContent> Warnings
        {
            get => _warnings;
            set
            {
                _warnings = value;
                OnPropertyChanged();
                OnContentChanged();
            }
        }

        public IReportControler ReportController => this;

        /// <summary>
        /// A single error line disables OK; warning lines alone, or an empty list, leave it
        /// enabled.
        /// </summary>
        public bool OkIsEnabled => !Warnings.Any(w => w.Error);

        public bool IsWarningVisible => Warnings.Count > 0;

        public void ClearInfo()
        {
            Warnings.Clear();
            OnContentChanged();
        }

        public void AddInfo(string title, string text, bool error)
        {
            Warnings.Add(new ReportControlContent { Title = title, Text = text, Error = error });
            OnContentChanged();
        }

        /// <summary>
        /// Inserted at index 0 so the line is listed before all others.
        /// </summary>
        public void AddInfoToStart(string title, string text, bool error)
        {
            Warnings.Insert(0, new ReportControlContent { Title = title, Text = text, Error = error });
            OnContentChanged();
        }

        public void RemoveInfoWithText(string text) => RemoveWhere(w => w.Text == text);

        public void RemoveInfoWithTitle(string title) => RemoveWhere(w => w.Title == title);

        private void RemoveWhere(Func<ReportControlContent, bool> match)
        {
            // ToList copies the matches first, because removing from Warnings while Where still
            // enumerates it would throw; the notifications are raised even when nothing matched.
            foreach (var item in Warnings.Where(match).ToList())
                Warnings.Remove(item);
            OnContentChanged();
        }

        private void OnContentChanged()
        {
            OnPropertyChanged(nameof(OkIsEnabled));
            OnPropertyChanged(nameof(IsWarningVisible));
        }
    }
}

/*
 * Holds the progress state a window binds to: the indeterminate flag, maximum, value, message and
 * an abort request. Each property raises PropertyChanged only when its value actually changes.
 * Once AbortFlag is true, every progress setter ignores new values, so work that keeps reporting
 * cannot overwrite the abort state. Work reports through UpdateProgressInfo, and AbortCmd sets the
 * flag, which long-running work can poll.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace LantaNix.Utilities.GUI
{

    public class ProgressVModel : INotifyPropertyChanged
    {

        private bool _abortFlag = false;
        public bool AbortFlag
        {
            get { return _abortFlag; }
            // This setter is not guarded by AbortFlag, so setting it back to false re-enables the
            // other setters.
            set
            {
                if (value == _abortFlag)
                    return;

                _abortFlag = value;
                OnPropertyChanged();
            }
        }

        private bool _progBarIndeterminate = true;
        public bool ProgBarIndeterminate
        {
            get { return _progBarIndeterminate; }
            set
            {
                if (AbortFlag || value == _progBarIndeterminate)
                    return;

                _progBarIndeterminate = value;
                OnPropertyChanged();
            }
        }


        private int _progBarMax = 100;
        public int ProgBarMax
        {
            get { return _progBarMax; }
            set
            {
                if (AbortFlag || value == _progBarMax)
                    return;

                _progBarMax = value;
                OnPropertyChanged();
            }
        }

        private int _progBarValue = 0;
        public int ProgBarValue
        {
            get { return _progBarValue; }
            set
            {
                if (AbortFlag || value == _progBarValue)
                    return;

                _progBarValue = value;
                OnPropertyChanged();
            }
        }

        private string _progInfo = "In progress";
        public string ProgInfo
        {
            get { return _progInfo; }
            set
            {
                if (AbortFlag || value == _progInfo)
                    return;

                _progInfo = value;
                OnPropertyChanged();
            }
        }



        public ICommand AbortCmd {get; private set;}

        public ProgressVModel()
        {
            AbortCmd = new AbortCommand(this);
        }



        /// <summary>
        /// Switches the bar to indeterminate mode and changes only the message, so maximum and
        /// value keep their last values.
        /// </summary>
        public void UpdateProgressInfo(string progressInfo)
        {
            SetProgIndeterminate(true);
            SetProgInfo(progressInfo);
        }

        /// <summary>
        /// For example, ("Copying", 3, 10) switches to determinate mode, sets the maximum to 10 and
        /// the value to 3, then sets the message; after an abort each of these steps is skipped.
        /// </summary>
        public void UpdateProgressInfo(string progressInfo, int curVal, int maxVal)
        {
            SetProgIndeterminate(false);
            SetProgBar(curVal, maxVal);
            SetProgInfo(progressInfo);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetProgIndeterminate(bool v)
        {
            ProgBarIndeterminate = v;
        }

        private void SetProgInfo(string info)
        {
            ProgInfo = info;
        }

        private void SetProgBar(int current, int max)
        {
            ProgBarMax = max;
            ProgBarValue = current;
        }

        private class AbortCommand : ICommand
        {
            private ProgressVModel _parent;

            public AbortCommand(ProgressVModel parent)
            {
                this._parent = parent;
                // Any property change, including AbortFlag, raises CanExecuteChanged, so consumers
                // re-query CanExecute and see it turn false after an abort.
                parent.PropertyChanged += (a, c) =>
                {
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                };
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return !_parent.AbortFlag;
            }

            public void Execute(object parameter)
            {
                // Order matters here: ProgInfo is set while AbortFlag is still false. If the two
                // lines were swapped, the guarded setter would reject "Aborting" and the old
                // message would stay.
                _parent.ProgInfo = "Aborting";
                _parent.AbortFlag = true;
            }
        }


    }
}

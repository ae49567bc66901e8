using System.Windows.Input;
using LantaNix.Utilities.GUI.Interfaces;
using Prism.Commands;

namespace LantaNix.Utilities.GUI
{
    /// <summary>
    /// View model of a dialog with OK, Cancel and Apply buttons: OK and Apply save the changes,
    /// Cancel undoes them; OK answers the dialog given as the command parameter with true, Cancel
    /// closes it.
    /// </summary>
    public abstract class FunctionButtonsViewModelBase : NotifyPropertyChangeBase
    {
        public ICommand OkCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ApplyCommand { get; }

        protected FunctionButtonsViewModelBase()
        {
            OkCommand = new DelegateCommand<IClosable>(window =>
            {
                SaveChanges();
                if (window != null) window.DialogResult = true;
            });
            CancelCommand = new DelegateCommand<IClosable>(window =>
            {
                UndoChanges();
                window?.Close();
            });
            ApplyCommand = new DelegateCommand<object>(_ => SaveChanges());
        }

        protected virtual void SaveChanges() { }

        protected virtual void UndoChanges() { }
    }
}

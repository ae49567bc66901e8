// Stand-in for the Prism.Core package (not served by the registry): a small working replacement of
// Prism.Commands.DelegateCommand<T>, with only the members the add-in calls.
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// An ICommand that runs the given action with the command parameter.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _executeMethod(parameter is T value ? value : default);
    }
}

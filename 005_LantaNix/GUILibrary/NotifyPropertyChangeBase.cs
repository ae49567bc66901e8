using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LantaNix.Utilities.GUI
{
    /// <summary>
    /// Base of the view models and data items that WPF bindings watch.
    /// </summary>
    public abstract class NotifyPropertyChangeBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

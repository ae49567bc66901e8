/*
 * Holds a title, a message and a text color for a warning display, and the color starts as red.
 * Only TextColor raises PropertyChanged, so a bound view does not see changes to Message or Title
 * made after binding.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace LantaNix.Prefab;

public class NameDialogWarningContent : INotifyPropertyChanged
{
    private Color textColor = Colors.Red;

    public string Message { get; set; }
    public string Title { get; set; }

    public Color TextColor
    {
        get { return textColor; }
        set
        {
            textColor = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

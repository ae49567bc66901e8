using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LantaNix.PipeTypeChange.ViewModel;

/// <summary>
/// One CAD layer row in the layer list, checked when its lines are to be converted.
/// </summary>
public class CadLayerUI : INotifyPropertyChanged
{
    private bool _isChecked;

    public string LayerName { get; set; }

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

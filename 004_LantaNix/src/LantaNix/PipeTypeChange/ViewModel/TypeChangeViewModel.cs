/*
 * Keeps the list of pipe items, the item the user picked and a flag for preferring the lower
 * diameter, for a type change dialog. Of the settable members, only SPipeItem raises change
 * notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Autodesk.Revit.DB;
using LantaNix.PipeTypeChange.Data;

namespace LantaNix.PipeTypeChange.ViewModel;

public class TypeChangeViewModel : INotifyPropertyChanged
{
    private MepCurveItem _sPipeItem;
    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public List<MepCurveItem> PipeItems { get; set; }

    public MepCurveItem SPipeItem
    {
        get => _sPipeItem;
        set
        {
            _sPipeItem = value;
            OnPropertyChanged(nameof(SPipeItem));
        }
    }

    /// <summary>
    /// Raises no PropertyChanged, so a bound view only writes this value and is not told of changes
    /// made in code.
    /// </summary>
    public bool LowerDiameterPriority { get; set; }

    public ICommand ApplyCmd { get; }

    public TypeChangeViewModel(List<MepCurveItem> pipeItems)
    {
        PipeItems = pipeItems;
    }

}

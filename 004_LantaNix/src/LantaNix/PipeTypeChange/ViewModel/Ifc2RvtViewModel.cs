/*
 * Tracks which pipe item and piping system type the user picked for converting IFC content into
 * Revit pipes. The constructor shows the first item's system types, and each later item selection
 * replaces that list. GetSelectedPipeItemIfcToRvt copies the chosen item's id, name and diameters,
 * together with the chosen system type, into a result object, so SPipeItem must be set before it
 * is called.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.Translations;
using LantaNix.Utilities;

namespace LantaNix.PipeTypeChange.ViewModel;

internal class Ifc2RvtViewModel : INotifyPropertyChanged
{
    private MepCurveItem _sPipeItem;
    private List<MEPSystemType> _sPipingSystemTypes;
    private MEPSystemType _sPipingSystemType;

    public List<MepCurveItem> PipeItems { get; set; }

    public MepCurveItem SPipeItem
    {
        get => _sPipeItem;
        set
        {
            _sPipeItem = value;
            // Setting SPipeItem to null keeps the previous system type list instead of clearing
            // it, so the picker never loses its items.
            SPipingSystemTypes = _sPipeItem?.MepSystemTypes ?? SPipingSystemTypes;
            OnPropertyChanged(nameof(SPipeItem));
        }
    }

    public List<MEPSystemType> SPipingSystemTypes
    {
        get => _sPipingSystemTypes;
        set
        {
            _sPipingSystemTypes = value;
            OnPropertyChanged(nameof(SPipingSystemTypes));
        }
    }

    public MEPSystemType SPipingSystemType
    {
        get => _sPipingSystemType;
        set
        {
            _sPipingSystemType = value;
            OnPropertyChanged(nameof(SPipingSystemType));
        }
    }

    /// <summary>
    /// pipeItems must be non-empty. The system types come from the first item until one is
    /// selected.
    /// </summary>
    public Ifc2RvtViewModel(List<MepCurveItem> pipeItems)
    {
        PipeItems = pipeItems;
        SPipingSystemTypes = pipeItems.First().MepSystemTypes;
    }

    /// <summary>
    /// Throws if SPipeItem is null. PipingSystemType may be null if the user never picked a system
    /// type.
    /// </summary>
    public SelectedPipeItemIfc2Rvt GetSelectedPipeItemIfcToRvt()
    {
        var selectedPipeItem = new SelectedPipeItemIfc2Rvt();
        selectedPipeItem.Id = SPipeItem.Id;
        selectedPipeItem.Name = SPipeItem.Name;
        selectedPipeItem.PipingSystemType = SPipingSystemType;
        selectedPipeItem.InternalDiameters = SPipeItem.InternalDiameters;

        return selectedPipeItem;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

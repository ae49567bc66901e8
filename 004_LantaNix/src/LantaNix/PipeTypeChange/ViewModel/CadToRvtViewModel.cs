/*
 * Holds the state of a dialog that turns CAD content into Revit pipe or duct items, and packages
 * the user's choices for the command that runs the conversion. Setting SPipeItem drives most of
 * the state: it fills the diameter lists in display units, picks the unit label and the default
 * minimal length, sets the shape flags and shows or hides the system picker.
 * GetSelectedPipeItemCadToRvt then reads those bound values back and converts metric millimetres
 * into internal units, so SPipeItem must be set before it is called. The layer constructor builds
 * one checkbox row per category, and SelectedLayerList maps the checked rows back to categories by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.Translations;
using LantaNix.Utilities;

namespace LantaNix.PipeTypeChange.ViewModel;

public class CadToRvtViewModel : INotifyPropertyChanged
{
    private MepCurveItem _sPipeItem;
    private List<MEPSystemType> _sPipingSystemTypes;
    private MEPSystemType _sPipingSystemType;
    private bool _isRound;
    private bool _isOval;
    private bool _isMepSystemVisible;
    /// <summary>
    /// Diameter values for display: feet rounded to two decimals for imperial items, millimetres
    /// rounded to two decimals for metric ones.
    /// </summary>
    private List<double> _sInternalDiameters;
    /// <summary>
    /// Holds the same values as _sInternalDiameters, filled in the SPipeItem setter.
    /// </summary>
    private List<double> _sInternalDiameters1;
    private double _sInternalDiameter;
    private double _sWidth;
    private double _sHeigth;
    /// <summary>
    /// This is the metric default. Picking an imperial pipe item replaces it with 0.3, a metric one
    /// sets it back.
    /// </summary>
    private double? _userDefinedLength = 100.0;
    private bool _isMultiselection;

    public List<MepCurveItem> PipeItems { get; set; }

    public List<Category> AllLayers { get; set; }

    public ObservableCollection<CadLayerUI> CadLayersUI { get; set; } = new();
    public MepCurveItem SPipeItem
    {
        get => _sPipeItem;
        set
        {
            _sPipeItem = value;
            // The value must not be null, because DisplayUnit is read straight away.
            if (_sPipeItem.DisplayUnit == DisplayUnit.IMPERIAL)
            {
                // Imperial items keep Revit's internal feet and are only rounded, for example
                // 0.08333 becomes 0.08.
                SInternalDiameters = _sPipeItem.InternalDiameters.Select(x => Math.Round(x, 2)).ToList();
                UserDefinedLength = 0.3;
                UnitSystem = PipeTypeChangeDict.UnitSystemIMPERIALFt;
            }
            else
            {
                // Metric items are shown in millimetres, for example 0.25 ft becomes 76.2.
                SInternalDiameters = _sPipeItem.InternalDiameters
                    .Select(x => Math.Round(UnitConversionUtils.ConvertFromInternalUnits(x, BelvodorUnit.Millimeters), 2)).ToList();
                UserDefinedLength = 100.0;
                UnitSystem = PipeTypeChangeDict.UnitSystemMETRICMm;
            }

            // ToList makes a second list, so the two diameter properties never share one instance.
            SInternalDiameters1 = SInternalDiameters.ToList();
            SPipingSystemTypes = _sPipeItem.MepSystemTypes;
            // Rectangular and oval profiles both count as oval here, and IsRound is set to the
            // opposite, so after a selection exactly one of the two flags is true.
            IsOval = IsNotRoundShape(_sPipeItem);
            IsRound = !IsOval;
            // The system type picker is shown only when the chosen item has at least one system
            // type.
            IsMepSystemVisible = _sPipeItem.MepSystemTypes.Count > 0;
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

    public bool IsRound
    {
        get => _isRound;
        set
        {
            _isRound = value;
            OnPropertyChanged(nameof(IsRound));
        }
    }

    public bool IsOval
    {
        get => _isOval;
        set
        {
            _isOval = value;
            OnPropertyChanged(nameof(IsOval));
        }
    }

    public bool IsMepSystemVisible
    {
        get => _isMepSystemVisible;
        set
        {
            _isMepSystemVisible = value;
            OnPropertyChanged(nameof(IsMepSystemVisible));
        }
    }

    public List<double> SInternalDiameters
    {
        get => _sInternalDiameters;
        set
        {
            _sInternalDiameters = value;
            OnPropertyChanged(nameof(SInternalDiameters));
        }
    }

    public List<double> SInternalDiameters1
    {
        get => _sInternalDiameters1;
        set
        {
            _sInternalDiameters1 = value;
            OnPropertyChanged(nameof(SInternalDiameters1));
        }
    }

    public double SInternalDiameter
    {
        get => _sInternalDiameter;
        set
        {
            _sInternalDiameter = value;
            OnPropertyChanged(nameof(SInternalDiameter));
        }
    }

    public double SWidth
    {
        get => _sWidth;
        set
        {
            _sWidth = value;
            OnPropertyChanged(nameof(SWidth));
        }
    }

    public double SHeigth
    {
        get => _sHeigth;
        set
        {
            _sHeigth = value;
            OnPropertyChanged(nameof(SHeigth));
        }
    }

    public double? UserDefinedLength
    {
        get => _userDefinedLength;
        set
        {
            _userDefinedLength = value;
            OnPropertyChanged(nameof(UserDefinedLength));
        }
    }

    public bool IsMultiselection
    {
        get => _isMultiselection;
        set
        {
            _isMultiselection = value;
            OnPropertyChanged(nameof(IsMultiselection));
        }
    }

    /// <summary>
    /// Unlike the other settable properties, this one raises no PropertyChanged when it is changed.
    /// </summary>
    public string UnitSystem { get; set; } = PipeTypeChangeDict.UnitSystemMETRICMm;

    /// <summary>
    /// Only this constructor fills the layer rows, and it leaves SPipeItem unset.
    /// </summary>
    public CadToRvtViewModel(List<MepCurveItem> pipeItems, List<Category> allLayers)
    {
        PipeItems = pipeItems;
        AllLayers = allLayers;
        CollectCadLayersUI();
    }

    /// <summary>
    /// pipeItems must be non-empty because First throws otherwise. The system types and unit label
    /// come from the first item, while the shape flags and diameter lists keep their defaults until
    /// SPipeItem is set. CadLayersUI stays empty, so SelectedLayerList returns an empty list.
    /// </summary>
    public CadToRvtViewModel(List<MepCurveItem> pipeItems)
    {
        PipeItems = pipeItems;
        SPipingSystemTypes = pipeItems.First().MepSystemTypes;
        if (pipeItems.First().DisplayUnit == DisplayUnit.IMPERIAL)
        {
            UnitSystem = PipeTypeChangeDict.UnitSystemIMPERIALFt;
        }
    }

    public List<Category> SelectedLayerList()
    {
        // Result order follows the row order in CadLayersUI, not the order in which boxes were
        // checked.
        var selectedNameList = CadLayersUI.Where(x => x.IsChecked)
            .Select(y => y.LayerName)
            .ToList();

        var selectedLayerList = new List<Category>();
        foreach (var selectedName in selectedNameList)
        {
            // Names must match exactly and are case-sensitive. If two categories share a name,
            // only the first one is used, and a name with no match is skipped.
            var categoryToAdd = AllLayers.Where(x => x.Name.Equals(selectedName)).FirstOrDefault();
            if (categoryToAdd != null)
            {
                selectedLayerList.Add(categoryToAdd);
            }
        }

        return selectedLayerList;
    }

    public SelectedMepCurveItemCadToRvt GetSelectedPipeItemCadToRvt()
    {
        var selectedPipeItem = new SelectedMepCurveItemCadToRvt();
        // SPipeItem must have been set, because it is dereferenced here. SPipingSystemType stays
        // null if the user never picked one.
        selectedPipeItem.Id = SPipeItem.Id;
        selectedPipeItem.Name = SPipeItem.Name;
        selectedPipeItem.MepSystemType = SPipingSystemType;

        if (SPipeItem.DisplayUnit == DisplayUnit.IMPERIAL)
        {
            // Imperial values are already in internal feet, so they pass through unchanged. A null
            // length falls back to 0.3.
            selectedPipeItem.InternalDiameter = SInternalDiameter;
            selectedPipeItem.InternalHeigth = SHeigth;
            selectedPipeItem.InternalWidth = SWidth;
            selectedPipeItem.InternalMinimalLineLength = !UserDefinedLength.HasValue ? 0.3 : UserDefinedLength.Value;
        }
        else
        {
            // Metric inputs are millimetres and are converted to internal units, for example 100
            // mm becomes about 0.328 ft. Width and height stay 0 unless the view set them.
            selectedPipeItem.InternalDiameter = UnitConversionUtils.ConvertToInternalUnits(SInternalDiameter, BelvodorUnit.Millimeters);
            selectedPipeItem.InternalHeigth = UnitConversionUtils.ConvertToInternalUnits(SHeigth, BelvodorUnit.Millimeters);
            selectedPipeItem.InternalWidth = UnitConversionUtils.ConvertToInternalUnits(SWidth, BelvodorUnit.Millimeters);
            // A null length falls back to 100 mm before it is converted.
            selectedPipeItem.InternalMinimalLineLength = UnitConversionUtils.ConvertToInternalUnits(
                !UserDefinedLength.HasValue ? 100.0 : UserDefinedLength.Value, BelvodorUnit.Millimeters);
        }

        selectedPipeItem.IsMultiSelection = IsMultiselection;
        selectedPipeItem.IsOval = IsOval;

        return selectedPipeItem;
    }

    private bool IsNotRoundShape(MepCurveItem mepCurveItem)
    {
        // A null item, or any profile other than rectangular or oval, counts as round.
        var isNotRoundShape = false;
        if (mepCurveItem != null)
        {
            if (mepCurveItem.ConnectorProfileType == ConnectorProfileType.Rectangular ||
                mepCurveItem.ConnectorProfileType == ConnectorProfileType.Oval)
            {
                isNotRoundShape = true;
            }
        }

        return isNotRoundShape;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void CollectCadLayersUI()
    {
        // Each category gets one unchecked row, in AllLayers order. Categories that share a name
        // give rows with the same LayerName.
        foreach (var layerCat in AllLayers)
        {
            var layerUI = new CadLayerUI();
            layerUI.LayerName = layerCat.Name;
            layerUI.IsChecked = false;
            CadLayersUI.Add(layerUI);
        }
    }
}

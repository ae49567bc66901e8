/*
 * Computes the tank's dimensions and writes them into the customizer view model as display
 * strings. UpdateDimensions asks the CubicArray for six values, all based on the currently visible
 * boxes and the view model's selected tank system: net and gross volume, outer surface, and
 * bounding width, length and height. CubicArray returns these in cubic metres, square metres and
 * metres. When the view model is imperial, they are converted to feet before being formatted with
 * two decimals.
 */
using LantaNix.TankGenerator.Data.GUI;
using LantaNix.TankGenerator.ViewModel;
using LantaNix.Utilities;

namespace LantaNix.TankGenerator.Data;

internal class TankDimensionsCalculator
{
    private readonly TankCustomizerWindowViewModel _viewModel;
    private readonly BelvodorUnit targetUnit;
    private CubicArray _cubics;

    /// <summary>
    /// The same CubicArray instance is kept, so each UpdateDimensions call reflects its visibility
    /// at that moment.
    /// </summary>
    public TankDimensionsCalculator(TankCustomizerWindowViewModel viewModel, CubicArray cubicArray)
    {
        _cubics = cubicArray;
        _viewModel = viewModel;
        targetUnit = _viewModel.IsImperial ? BelvodorUnit.Feet : BelvodorUnit.Meters;
    }

    public void UpdateDimensions()
    {
        // Cubic feet per cubic metre, square feet per square metre and feet per metre. For
        // example, a net volume of 2 m³ shows as 70.63 in imperial mode.
        const double conversionFactor3dMeters = 35.3147;
        const double conversionFactor2dMeters = 10.7639;
        const double conversionFactor1dMeters = 3.2808;
        var volumeNetto = _cubics.GetNetVolume(_viewModel.SelectedTankSystem);
        var volumeGross = _cubics.GetVolume(_viewModel.SelectedTankSystem);
        var surface = _cubics.GetSurface(_viewModel.SelectedTankSystem);
        var width = _cubics.GetWidth(_viewModel.SelectedTankSystem);
        var length = _cubics.GetLength(_viewModel.SelectedTankSystem);
        // Height already includes one bottom plate on top of the stacked module heights.
        var height = _cubics.GetHeight(_viewModel.SelectedTankSystem);
        //dimensions and inventory details:

        if (_viewModel.IsImperial)
        {
            // IsImperial is read on every call, so switching units takes effect on the next
            // update.
            volumeNetto *= conversionFactor3dMeters;
            volumeGross *= conversionFactor3dMeters;
            surface *= conversionFactor2dMeters;
            width *= conversionFactor1dMeters;
            length *= conversionFactor1dMeters;
            height *= conversionFactor1dMeters;
        }
        // Uses the current culture's decimal separator, so 1.5 becomes "1.50" or "1,50".
        _viewModel.CalculatedDimHeight =  height.ToString("0.00");
        _viewModel.CalculatedDimLength = length.ToString("0.00");
        _viewModel.CalculatedDimWidth = width.ToString("0.00");

        _viewModel.VolumeGross = volumeGross.ToString("0.00");
        _viewModel.TotalTankSurface = surface.ToString("0.00");
        _viewModel.VolumeNetto = volumeNetto.ToString("0.00");
    }
}

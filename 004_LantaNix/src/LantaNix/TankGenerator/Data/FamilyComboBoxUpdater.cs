using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;
using LantaNix.TankGenerator.Data.GUI;
using LantaNix.TankGenerator.Translations;
using LantaNix.TankGenerator.ViewModel;
using LantaNix.Utilities;

namespace LantaNix.TankGenerator.Data;

/// <summary>
/// Fills the view model's family lists with the symbols of the selected product series:
/// shaft families, connection plate families, side plate families, and the units
/// (all other families). The shaft and connection plate lists start with an entry without a
/// symbol, which leaves a wall without connection. The first entry of each list is selected.
/// </summary>
internal class FamilyComboBoxUpdater
{
    private static readonly Guid ProductSerieGuid = new Guid("bdd0bf55-494a-49e3-9be0-c9ec4444374d");

    private readonly TankCustomizerWindowViewModel _viewModel;

    public FamilyComboBoxUpdater(TankCustomizerWindowViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    public void UpdateFamilyComboBoxItems()
    {
        var symbols = _viewModel.Families
            .Where(x => ValidationUtils.GetStringParamValue(x, ProductSerieGuid) == _viewModel.SProdSerie)
            .ToList();
        var shafts = symbols.Where(x => HasInName(x, "shaft")).ToList();
        var connectionPlates = symbols.Except(shafts).Where(x => HasInName(x, "connection")).ToList();
        var sidePlates = symbols.Except(shafts).Except(connectionPlates).Where(x => HasInName(x, "side") || HasInName(x, "plate")).ToList();
        var units = symbols.Except(shafts).Except(connectionPlates).Except(sidePlates).ToList();

        _viewModel.FamilyComboBoxItems = CreateItems(symbols, false);
        _viewModel.MainUnitFamilyComboBoxItems = CreateItems(units, false);
        _viewModel.SidePlatesFamilyComboBoxItems = CreateItems(sidePlates, false);
        _viewModel.ShaftsFamilyComboBoxItems = CreateItems(shafts, true);
        _viewModel.ConnectionPlatesFamilyComboBoxItems = CreateItems(connectionPlates, true);

        _viewModel.SelectedUnit = _viewModel.MainUnitFamilyComboBoxItems.First();
        _viewModel.SelectedSidePlate = _viewModel.SidePlatesFamilyComboBoxItems.First();
        _viewModel.SelectedShaftUnit = _viewModel.ShaftsFamilyComboBoxItems.First();
        _viewModel.SelectedConnectionPlate = _viewModel.ConnectionPlatesFamilyComboBoxItems.First();
    }

    private static bool HasInName(FamilySymbol symbol, string word) =>
        symbol.FamilyName.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>
    /// A list without symbols holds one entry that says so.
    /// </summary>
    private static ObservableCollection<FamilyComboBoxItem> CreateItems(List<FamilySymbol> symbols, bool withEmptyChoice)
    {
        var items = new ObservableCollection<FamilyComboBoxItem>();
        if (withEmptyChoice)
        {
            items.Add(new FamilyComboBoxItem(TankGeneratorDict.ChooseFamily, ElementId.InvalidElementId, null));
        }

        foreach (var symbol in symbols)
        {
            items.Add(new FamilyComboBoxItem(symbol.FamilyName + ": " + symbol.Name, symbol.Id, GetImage(symbol)));
        }

        if (items.Count == 0)
        {
            items.Add(new FamilyComboBoxItem(TankGeneratorDict.ThereIsNoMatchingFamilies, ElementId.InvalidElementId, null));
        }

        return items;
    }

    private static ImageSource GetImage(FamilySymbol symbol)
    {
        var bitmap = symbol.GetPreviewImage(new System.Drawing.Size(30, 30));
        if (bitmap == null)
        {
            return null;
        }

        return Utils.ConvertBitmapToBitmapSource(bitmap);
    }
}

/*
 * Save copies the view model's choices and the CubicArray grid into the existing Parameters object
 * in a fixed order. The name, usage, direction and system come first. The family and symbol pairs
 * follow, resolved through the active document. Last, a newly sized Boxes array is filled while
 * the Shafts and TankConnections lists are emptied and refilled. For each visible box, connections
 * on the top wall become a Shaft for that column. Connections on the other side walls become a
 * TankConnection at the box's level, with its side taken from the wall.
 */
using System.Linq;
using Autodesk.Revit.DB;
using LantaNix.TankGenerator.Data.GUI;
using LantaNix.TankGenerator.ViewModel;

namespace LantaNix.TankGenerator.Data;

/// <summary>
/// Writes the editor's choices into the view model's TankParameters: names and usage, the chosen
/// families, the box grid, and a connection or shaft for each visible connection that has a family.
/// </summary>
internal class TankParametersSaver
{
    private readonly TankCustomizerWindowViewModel _viewModel;
    private readonly UndoManager _undoManager;
    /// <summary>
    /// Source of the grid: its X, Y and Z lengths size Boxes, and its boxes' walls carry the
    /// connections Save reads.
    /// </summary>
    private readonly CubicArray _cubics;

    public TankParametersSaver(TankCustomizerWindowViewModel viewModel, UndoManager undoManager, CubicArray cubics)
    {
        _viewModel = viewModel;
        _undoManager = undoManager;
        _cubics = cubics;
    }

    public void Save()
    {
        var parameters = _viewModel.Parameters;
        parameters.Name = _viewModel.TankName;
        parameters.Infiltration = _viewModel.IsInfiltrationChecked;
        parameters.Direction = _viewModel.IsLongerSideFrontChecked ? TankDirection.Horizontal : TankDirection.Vertical;
        parameters.SelectedTankSystem = _viewModel.SelectedTankSystem;
        parameters.TankBottom = _viewModel.SelectedTankSystem.BottomPlateHeigthMm;

        // The family and symbol id of each pair come from the same combo item, so both are null
        // together when nothing valid is chosen.
        parameters.InfiltrationUnit = GetFamily(_viewModel.SelectedUnit);
        parameters.InfiltrationUnitSymbolId = GetSymbolId(_viewModel.SelectedUnit);
        parameters.SidePlate = GetFamily(_viewModel.SelectedSidePlate);
        parameters.SidePlateSymbolId = GetSymbolId(_viewModel.SelectedSidePlate);
        parameters.ConnectionPlate = GetFamily(_viewModel.SelectedConnectionPlate);
        parameters.ConnectionPlateSymbolId = GetSymbolId(_viewModel.SelectedConnectionPlate);
        parameters.ShaftInfiltrationUnit = GetFamily(_viewModel.SelectedShaftUnit);
        parameters.ShaftInfiltrationUnitSymbolId = GetSymbolId(_viewModel.SelectedShaftUnit);

        // A new array each time, so a resized grid leaves no stale entries; hidden boxes also get
        // an entry, with Visible false.
        parameters.Boxes = new Box[_cubics.GetXLength(), _cubics.GetYLength(), _cubics.GetZLength()];
        // Emptied here so that a second Save refills the lists instead of adding duplicates.
        parameters.Shafts.Clear();
        parameters.TankConnections.Clear();

        for (var x = 0; x < _cubics.GetXLength(); x++)
        {
            for (var y = 0; y < _cubics.GetYLength(); y++)
            {
                for (var z = 0; z < _cubics.GetZLength(); z++)
                {
                    var box = _cubics.GetCubicBox(x, y, z);
                    parameters.Boxes[x, y, z] = new Box(box.Visible);
                    if (!box.Visible) continue;

                    // Connections on the bottom wall are never saved.
                    foreach (var wall in box.Walls.Where(w => w != box.WallBottom))
                    {
                        foreach (var connection in new[] { wall.ConnectionLeft, wall.ConnectionRight })
                        {
                            var symbolId = connection.Family?.Family?.SymbolId;
                            // The ?. chain makes symbolId null when the connection has no family,
                            // so such connections are skipped along with unchosen ones.
                            if (!connection.Visible || symbolId == null || symbolId == ElementId.InvalidElementId) continue;

                            if (wall == box.WallTop)
                            {
                                parameters.Shafts.Add(new Shaft
                                {
                                    LocationX = x,
                                    LocationY = y,
                                    ShaftRight = connection.Location == WallConnectionLocation.TopRight,
                                    ShaftFamily = symbolId
                                });
                                // Without this, the top-wall connection would also be saved as a
                                // side connection.
                                continue;
                            }

                            parameters.TankConnections.Add(new TankConnection
                            {
                                LocationX = x,
                                LocationY = y,
                                Level = z,
                                Side = GetSide(box, wall),
                                ConnFamily = symbolId,
                                Bottom = connection.Location is WallConnectionLocation.BottomLeft or WallConnectionLocation.BottomRight,
                                // A long wall holds two connections, each on its own half, so there Left
                                // tells which of the two it is; on other walls it comes from the corner.
                                Left = wall.WallConnectionType == WallConnectionType.LongSide
                                    ? connection == wall.ConnectionLeft
                                    : connection.Location is WallConnectionLocation.TopLeft or WallConnectionLocation.BottomLeft
                            });
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// X runs east along the module length and Y north along its width.
    /// </summary>
    private static TankSide GetSide(CubicBox box, Wall wall)
    {
        // Top and bottom walls would fall through to South, but Save only passes side walls here.
        // Example: a connection on WallLeft yields North.
        if (wall == box.WallBack) return TankSide.West;
        if (wall == box.WallFront) return TankSide.East;
        if (wall == box.WallLeft) return TankSide.North;
        return TankSide.South;
    }

    /// <summary>
    /// Null when the item gives no id, or when that id's element in the active document is not a
    /// FamilySymbol.
    /// </summary>
    private Family GetFamily(FamilyComboBoxItem item) =>
        GetSymbolId(item) is ElementId id ? (_viewModel.ActiveDoc.GetElement(id) as FamilySymbol)?.Family : null;

    private static ElementId GetSymbolId(FamilyComboBoxItem item) =>
        item == null || item.SymbolId == ElementId.InvalidElementId ? null : item.SymbolId;
}

using System.Collections.Generic;
using System.Windows.Media.Media3D;
using LantaNix.TankGenerator.Interfaces;

namespace LantaNix.TankGenerator.Data.GUI;

/// <summary>
/// Editor grid of cubic boxes with X as length, Y as width and Z as height levels. The dimension
/// getters return 0 for an empty grid; the other methods assume Cubics is set and every cell is
/// filled.
/// </summary>
public class CubicArray
{
    private readonly IConnectionEditorService _editorService;
    public CubicBox[,,] Cubics { get; set; }

    public CubicArray(IConnectionEditorService editorService)
    {
        _editorService = editorService;
    }

    public void NewBox(int x, int y, int z)
    {
        // Replaces the whole grid with empty cells; every cell must be set before the loops here
        // read them.
        Cubics = new CubicBox[x, y, z];
    }

    public void SetCubicBox(int x, int y, int z, CubicBox box)
    {
        Cubics[x, y, z] = box;
    }

    public CubicBox GetCubicBox(int x, int y, int z)
    {
        return Cubics[x, y, z];
    }
    public int GetXLength()
    {
        return Cubics.GetLength(0);
    }
    public int GetYLength()
    {
        return Cubics.GetLength(1);
    }
    public int GetZLength()
    {
        return Cubics.GetLength(2);
    }

    // De volgende Gets bepalen bepaalde waarden van de totale array, op basis van de zichtbare boxen.

    /// <summary>
    /// Returns the cumulative gross volume, which is the sum of volumes of the visible cubicboxes in the Cubics array.
    /// </summary>
    /// <param name="system"></param>
    /// <returns>double</returns>
    public double GetVolume(TankSystem system)
    {
        var volume = 0.0;
        // Module volume in mm³; boxes on the top Z level also carry the bottom plate height.
        var baseVol = system.HeigthMmm * system.WidthMmm * system.LengthMm;
        var bottomPlateVol = (system.HeigthMmm + system.BottomPlateHeigthMm) * system.WidthMmm * system.LengthMm;

        if (Cubics != null)
        {
            for (var i = 0; i < Cubics.GetLength(0); i++)
            {
                for (var j = 0; j < Cubics.GetLength(1); j++)
                {
                    for (var k = 0; k < Cubics.GetLength(2); k++)
                    {
                        if (Cubics[i, j, k].Visible)
                        {
                            if (k == Cubics.GetLength(2) - 1)
                            {
                                volume += bottomPlateVol;
                            }
                            else
                            {
                                volume += baseVol;
                            }
                        }
                    }
                }
            }
        }

        // mm³ to m³. Example with a 1200×600×500 mm module: 360,000,000 mm³ → 0.36 m³.
        return volume * 0.000000001;
    }

    /// <summary>
    /// Returns the cumulative net volume, which is the sum of net volume per unit of the visible cubicboxes in the Cubics array.
    /// </summary>
    /// <param name="system"></param>
    /// <returns>double</returns>
    public double GetNetVolume(TankSystem system)
    {
        var volume = 0.0;
        if (Cubics != null)
        {
            for (var i = 0; i < Cubics.GetLength(0); i++)
            {
                for (var j = 0; j < Cubics.GetLength(1); j++)
                {
                    for (var k = 0; k < Cubics.GetLength(2); k++)
                    {
                        // Net volume counts only visible boxes, times the per-unit m³, with no
                        // bottom plate share.
                        if (Cubics[i, j, k].Visible) volume += system.VolumeNetPerUnitM3;

                    }
                }
            }
        }

        return volume;
    }

    /// <summary>
    /// Returns the width of the Cubics array.
    /// </summary>
    /// <param name="system"></param>
    /// <returns></returns>
    public double GetWidth(TankSystem system)
    {
        // The start values make min greater than max when nothing is visible, which gives 0.
        var minIndex = int.MaxValue;
        var maxIndex = int.MinValue;

        if (Cubics != null)
        {
            for (var i = 0; i < Cubics.GetLength(0); i++)
            {
                for (var j = 0; j < Cubics.GetLength(1); j++)
                {
                    for (var k = 0; k < Cubics.GetLength(2); k++)
                    {
                        if (Cubics[i, j, k].Visible)
                        {
                            if (j < minIndex)
                            {
                                minIndex = j;
                            }

                            if (j > maxIndex)
                            {
                                maxIndex = j;
                            }
                        }
                    }
                }
            }
        }

        // Span along Y, gaps included: visible boxes at j=1 and j=3 give 3 × width. mm → m.
        return minIndex > maxIndex ? 0 : (maxIndex - minIndex + 1) * system.WidthMmm * 0.001;
    }

    /// <summary>
    /// Returns the length of the Cubics array.
    /// </summary>
    /// <param name="system"></param>
    /// <returns></returns>
    public double GetLength(TankSystem system)
    {
        var minIndex = int.MaxValue;
        var maxIndex = int.MinValue;

        if (Cubics != null)
        {
            for (var i = 0; i < Cubics.GetLength(0); i++)
            {
                for (var j = 0; j < Cubics.GetLength(1); j++)
                {
                    for (var k = 0; k < Cubics.GetLength(2); k++)
                    {
                        if (Cubics[i, j, k].Visible)
                        {
                            if (i < minIndex) minIndex = i;
                            if (i > maxIndex) maxIndex = i;
                        }
                    }
                }
            }
        }

        // Span along X times module length; the result is in meters.
        return minIndex > maxIndex ? 0 : (maxIndex - minIndex + 1) * system.LengthMm * 0.001;
    }

    /// <summary>
    /// Returns the height of the Cubics array, including the bottom plate.
    /// </summary>
    /// <param name="system"></param>
    /// <returns></returns>
    public double GetHeight(TankSystem system)
    {
        var minIndex = int.MaxValue;
        var maxIndex = int.MinValue;
        if (Cubics != null)
        {
            for (var i = 0; i < Cubics.GetLength(0); i++)
            {
                for (var j = 0; j < Cubics.GetLength(1); j++)
                {
                    for (var k = 0; k < Cubics.GetLength(2); k++)
                    {
                        if (Cubics[i, j, k].Visible)
                        {
                            if (k < minIndex)
                            {
                                minIndex = k;
                            }

                            if (k > maxIndex)
                            {
                                maxIndex = k;
                            }
                        }
                    }
                }
            }
        }

        // Span along Z times module height, plus one bottom plate: two levels of 500 mm with a 50
        // mm plate give 1.05 m.
        return minIndex > maxIndex ? 0 : ((maxIndex - minIndex + 1) * system.HeigthMmm + system.BottomPlateHeigthMm) * 0.001;
    }

    public double GetSurface(TankSystem system)
    {
        var area = 0.0;
        // No null check on Cubics here, unlike the volume getters.
        for (var i = 0; i < Cubics.GetLength(0); i++)
        for (var j = 0; j < Cubics.GetLength(1); j++)
        for (var k = 0; k < Cubics.GetLength(2); k++)
        {
            if (!Cubics[i, j, k].Visible) continue;

            var height = system.HeigthMmm;
            // The highest Z index counts as the bottom plate level, so its side faces are taller
            // by the plate height.
            if (k == Cubics.GetLength(2) - 1) // Bovenste box
            {
                // Top and bottom faces count on the outer Z levels and, like side faces, where the
                // neighbour above or below is hidden.
                area += system.LengthMm * system.WidthMmm;
                height += system.BottomPlateHeigthMm;
            }
            else if (!Cubics[i, j, k + 1].Visible) area += system.LengthMm * system.WidthMmm;

            if (k == 0 || !Cubics[i, j, k - 1].Visible) // Onderste box
            {
                area += system.LengthMm * system.WidthMmm;
            }

            // A side face counts when it lies on the grid edge or its neighbour is hidden; shared
            // inner faces are skipped.
            if (i == 0 || !Cubics[i - 1, j, k].Visible) area += height * system.WidthMmm;

            if (i == Cubics.GetLength(0) - 1 || !Cubics[i + 1, j, k].Visible) area += height * system.WidthMmm;

            if (j == 0 || !Cubics[i, j - 1, k].Visible) area += system.LengthMm * height;

            if (j == Cubics.GetLength(1) - 1 || !Cubics[i, j + 1, k].Visible) area += system.LengthMm * height;
        }

        // mm² to m².
        return area * 0.000001;
    }

    /// <summary>
    /// Hides the selected boxes rather than removing them, and records each one so undo can restore
    /// them.
    /// </summary>
    public void DeleteCubics(UndoManager manager)
    {
        var cubicStates = new List<(int, int, int, CubicBox)>();
        for (var i = 0; i < Cubics.GetLength(0); i++)
        {
            for (var j = 0; j < Cubics.GetLength(1); j++)
            {
                for (var k = 0; k < Cubics.GetLength(2); k++)
                {
                    if (Cubics[i, j, k] != null && Cubics[i, j, k].Selected)
                    {
                        cubicStates.Add((i, j, k, Cubics[i, j, k]));
                        Cubics[i, j, k].Visible = false;
                    }
                }
            }
        }
        // The undo state is pushed even when nothing was selected.
        manager.PushUndoState(cubicStates);
        // Walls are refreshed so faces exposed by the removed boxes become visible.
        RefreshCubicWalls();
    }

    /// <summary>
    /// Selects all cubic boxes in the column of the clicked wall, by looping over the indexed XY-axes and setting every cubic box along the Z-axis of the array to selected.
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public CubicBox SelectCubicColumn(GeometryModel3D model)
    {
        for (var i = 0; i < Cubics.GetLength(0); i++)
        {
            for (var j = 0; j < Cubics.GetLength(1); j++)
            {
                for (var k = 0; k < Cubics.GetLength(2); k++)
                {
                    // Every Z level of the clicked wall's column is selected; it always returns
                    // null.
                    foreach (var wall in Cubics[i, j, k].Walls)
                    {
                        if (wall.Wall3d.Model != model) continue;
                        // Loops over every level of the same X and Y.
                        for (var l = 0; l < Cubics.GetLength(2); l++)
                        {
                            if (!Cubics[i, j, l].Selected)
                            {
                                Cubics[i, j, l].Selected = true;
                            }
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Highlights all cubic boxes in the column of the given wall, by looping over the indexed XY-axes and setting every cubic box along the Z-axis of the array to highlighted.
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public CubicBox HighlightCubicColumn(GeometryModel3D model)
    {
        // Same search as SelectCubicColumn, but it sets Highlighted; it also returns null.
        for (var i = 0; i < Cubics.GetLength(0); i++)
        {
            for (var j = 0; j < Cubics.GetLength(1); j++)
            {
                for (var k = 0; k < Cubics.GetLength(2); k++)
                {
                    foreach (var wall in Cubics[i, j, k].Walls)
                    {
                        if (wall.Wall3d.Model != model) continue;
                        for (var l = 0; l < Cubics.GetLength(2); l++)
                        {
                            if (!Cubics[i, j, l].Highlighted)
                            {
                                Cubics[i, j, l].Highlighted = true;
                            }
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Updates the wall properties for each cubic box, so that the walls in between cubic boxes can be verified. If the space is empty (not visible), the wall becomes visible.
    /// </summary>
    public void RefreshCubicWalls()
    {
        var xLength = Cubics.GetLength(0);
        var yLength = Cubics.GetLength(1);
        var zLength = Cubics.GetLength(2);

        for (var i = 0; i < xLength; i++)
        {
            for (var j = 0; j < yLength; j++)
            {
                for (var k = 0; k < zLength; k++)
                {
                    // A face shows only when its box is visible and it lies on the grid edge or
                    // faces a hidden neighbour.
                    Cubics[i, j, k].WallBottom.Visible = Cubics[i, j, k].Visible && (k == 0 || !Cubics[i, j, k - 1].Visible);
                    Cubics[i, j, k].WallTop.Visible = Cubics[i, j, k].Visible && (k == zLength - 1 || !Cubics[i, j, k + 1].Visible);

                    Cubics[i, j, k].WallBack.Visible = Cubics[i, j, k].Visible && (i == 0 || !Cubics[i - 1, j, k].Visible);
                    Cubics[i, j, k].WallFront.Visible = Cubics[i, j, k].Visible && (i == xLength - 1 || !Cubics[i + 1, j, k].Visible);

                    // Right faces lower j and left faces higher j.
                    Cubics[i, j, k].WallRight.Visible = Cubics[i, j, k].Visible && (j == 0 || !Cubics[i, j - 1, k].Visible);
                    Cubics[i, j, k].WallLeft.Visible = Cubics[i, j, k].Visible && (j == yLength - 1 || !Cubics[i, j + 1, k].Visible);
                }
            }
        }
    }

    /// <summary>
    /// Method to deselect all cubic boxes in the array.
    /// </summary>
    public void DeselectAll()
    {
        foreach (var box in Cubics)
            box.Selected = false;
    }

    /// <summary>
    /// Method to remove the highlight of all cubic boxes in the array.
    /// </summary>
    public void ClearHighlightAll()
    {
        foreach (var box in Cubics)
            box.Highlighted = false;
    }

    /// <summary>
    /// Checks whether the other cubic boxes in the same column already have a visible connection on the same wall side. Returns false if such a connection exists.
    /// </summary>
    private bool CheckConnection(Wall wall, CubicBox prism, bool left)
    {
        // At most one visible connection per wall side in a column; the clicked box's own level is
        // skipped.
        for (int k = 0; k < GetZLength(); k++)
        {
            if (k != prism.Z)
            {
                foreach (var prismWall in Cubics[prism.X, prism.Y, k].Walls)
                {
                    // Walls are matched across levels by name.
                    if (wall.Name == prismWall.Name)
                    {
                        if (left)
                        {
                            if (prismWall.ConnectionLeft != null && prismWall.ConnectionLeft.Visible)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (prismWall.ConnectionRight != null && prismWall.ConnectionRight.Visible)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
        }

        return true;
    }

    // Bij het klikken op een muur in de 3d-omgeving wordt de muur (de)geselecteerd en de connectie-editor voor het type muur getoond.
    public void BoxClicked(GeometryModel3D model)
    {
        for (int i = 0; i < Cubics.GetLength(0); i++)
        {
            for (int j = 0; j < Cubics.GetLength(1); j++)
            {
                for (int k = 0; k < Cubics.GetLength(2); k++)
                {
                    foreach (var wall in Cubics[i, j, k].Walls)
                    {
                        if (wall.Wall3d.Model != model) continue;
                        // Any box selection is cleared before a wall is toggled.
                        DeselectAll();
                        // Bottom walls can be found but never open an editor.
                        if (wall != Cubics[i, j, k].WallBottom)
                        {
                            var modUIElement3D = wall.Wall3d;
                            if (modUIElement3D != null && modUIElement3D.Model is GeometryModel3D)
                            {
                                // Clicking a selected wall again deselects it.
                                if (!wall.Selected)
                                {
                                    wall.Selected = true;
                                }
                                else
                                {
                                    wall.Selected = false;
                                }
                            }

                            if (wall.WallConnectionType == WallConnectionType.TopSide)
                            {
                                // Alle muren met een top-side hebben slechts een linker-connectie.
                                var connection = wall.ConnectionLeft;
                                // Bij het instellen van de aansluitingen moeten de aan de zijkant 
                                // aanwezige muren worden gecheckt.
                                var check = CheckConnection(wall, Cubics[i, j, k], true);
                                // Top sides also offer a shaft; connections are offered only when
                                // no other level in the column already has one.
                                _editorService.ShowConnectionEditor(FamilyChooserSideEnum.TopSide, ref connection, 
                                    leftEnabled: check, top: true);
                            }
                            else if (wall.WallConnectionType == WallConnectionType.ShortOrEqualSide)
                            {
                                // Alle muren met een short-side hebben slechts een linker-connectie. DIt in tegenstelling tot de long-sided muren.
                                var connection = wall.ConnectionLeft;

                                // Bij het instellen van de aansluitingen moeten de aan de zijkant 
                                // aanwezige muren worden gecheckt.
                                var check = CheckConnection(wall, Cubics[i, j, k], left: true);
                                _editorService.ShowConnectionEditor(FamilyChooserSideEnum.ShortSide, ref connection, 
                                    leftEnabled: check, top: false);
                            }
                            else if (wall.WallConnectionType == WallConnectionType.LongSide)
                            {
                                // Alle muren met een long-side hebben een linker- en rechterconnectie.
                                var connectionLeft = wall.ConnectionLeft;
                                // Long sides check the left and right slots separately.
                                var connectionRight = wall.ConnectionRight;

                                // Bij het instellen van de aansluitingen moeten de aan de zijkanten 
                                // aanwezige muren worden gecheckt.
                                var leftbool = CheckConnection(wall, Cubics[i, j, k], left: true);
                                var rightbool = CheckConnection(wall, Cubics[i, j, k], left: false);
                                // Connections are passed by ref so the editor can replace them;
                                // the locals are not written back to the wall here.
                                _editorService.ShowConnectionEditor(FamilyChooserSideEnum.LongSide, ref connectionLeft,
                                    ref connectionRight, leftbool, rightbool);
                            }
                        }
                    }
                }
            }
        }
    }
}

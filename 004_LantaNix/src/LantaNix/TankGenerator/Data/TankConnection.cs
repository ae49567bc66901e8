using Autodesk.Revit.DB;

namespace LantaNix.TankGenerator.Data;

/// <summary>
/// A wall connection at a grid position and level.
/// </summary>
public class TankConnection
{
    // De LocationX van de connectie in de Array.
    public int LocationX { get; set; }

    // De LocationY van de connectie in de Array.
    public int LocationY { get; set; }

    // De 'kant' van de array waaraan de connectie wordt geplaatst.
    public TankSide Side { get; set; }

    // De Level waarop de connectie wordt geplaatst.
    public int Level { get; set; }

    // Revit.DB.ElementId van het geselecteerde connectie-family.
    public ElementId ConnFamily { get; set; }

    /// <summary>
    /// Bottom and Left further qualify where on the wall the plate sits.
    /// </summary>
    public bool Bottom { get; set; }

    public bool Left { get; set; }
}

using Autodesk.Revit.DB;

namespace LantaNix.TankGenerator.Data;
/// <summary>
/// A shaft placed at a grid column, given by its X and Y indexes.
/// </summary>
public class Shaft
{
    // De LocationX van de schacht in de Array.
    public int LocationX { get; set; }

    // De LocationY van de schacht in de Array.
    public int LocationY { get; set; }

    // De kant van de schacht.
    public bool ShaftRight { get; set; }

    // Revit.DB.ElementID van het gekozen shaft-family.
    public ElementId ShaftFamily { get; set; }
}

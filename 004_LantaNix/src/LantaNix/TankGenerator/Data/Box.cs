/*
 * Holds a single flag telling whether a box counts as visible.
 */
namespace LantaNix.TankGenerator.Data;

public class Box
{
    public bool Visible { get; set; }

    public Box(bool visible)
    {
        Visible = visible;
    }
}

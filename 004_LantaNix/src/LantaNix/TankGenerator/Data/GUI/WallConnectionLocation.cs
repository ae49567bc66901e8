/*
 * The four corners where a wall connection can be placed.
 */
namespace LantaNix.TankGenerator.Data.GUI
{
    public enum WallConnectionLocation
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}

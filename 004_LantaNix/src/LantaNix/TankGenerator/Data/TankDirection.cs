/*
 * The tank's orientation, vertical or horizontal; Vertical is the default.
 */
namespace LantaNix.TankGenerator.Data
{
    public enum TankDirection
    {
        Vertical,
        Horizontal
    }
}

/*
 * The four compass sides of a tank; North is the default.
 */
namespace LantaNix.TankGenerator.Data
{
    public enum TankSide
    {
        North,
        South,
        East,
        West
    }
}

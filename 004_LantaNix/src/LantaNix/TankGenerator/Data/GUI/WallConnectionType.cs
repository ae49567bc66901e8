/*
 * Which wall side a connection uses; ShortOrEqualSide is the default.
 */
namespace LantaNix.TankGenerator.Data.GUI
{
    public enum WallConnectionType
    {
        ShortOrEqualSide,
        TopSide,
        LongSide
    }
}

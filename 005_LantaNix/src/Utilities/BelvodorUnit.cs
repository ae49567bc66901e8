/*
 * Lists length, angle, area and volume units, numbered zero to eight in declared order.
 */
namespace LantaNix.Utilities
{
    public enum BelvodorUnit
    {
        Meters,
        Millimeters,
        Centimeters,
        Inch,
        Feet,
        Degrees,
        CubicMillimeters,
        Radians,
        SquareMillimeters,
    }
}

/*
 * View orientations with explicit values: ThreeD is 99, and the elevations are 3 to 7.
 */
namespace LantaNix.Prefab.Data
{
    public enum BelvodorPrefabViewOrientation
    {
        ThreeD = 99,
        ElevationTop = 3,
        ElevationBottom = 4,
        ElevationRight = 6,
        ElevationFront = 7
    }
}

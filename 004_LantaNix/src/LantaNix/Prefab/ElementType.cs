/*
 * Seven element kinds, from Pipe to FlexConduit; Pipe is the default.
 */
namespace LantaNix.Prefab
{
    public enum ElementType
    {
        Pipe,
        CurveInFamilyInstance,
        Conduit,
        FittingOrOther,
        Duct,
        FlexPipe,
        FlexConduit
    }
}

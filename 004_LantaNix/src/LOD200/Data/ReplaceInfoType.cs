/*
 * The kinds of value a replacement works on; None, the first member, is the default.
 */
namespace LOD200.Data
{
    public enum ReplaceInfoType
    {
        None,
        SystemParameter,
        SharedParameter,
        ElementName,
        PipeSegmentName,
        PipeSegmentDescription
    }
}

/*
 * The ways a replacement can be carried out; None, the first member, is the default.
 */
namespace LOD200.Data
{
    public enum ReplaceMethod
    {
        None,
        UseNeutral,
        ReplaceManufacturerAndSysName,
        LeaveEmpty
    }
}

/*
 * What an error item refers to; Undefined, the first member, is the default.
 */
namespace LantaNix.App.Data
{
    public enum ErrorItemType
    {
        Undefined,
        Pipe,
        Family,
        Diameter
    }
}

/*
 * How severe an error item is; Warning comes first, so it is the default.
 */
namespace LantaNix.App.Data
{
    public enum ErrorType
    {
        Warning,
        Error,
        Info
    }
}

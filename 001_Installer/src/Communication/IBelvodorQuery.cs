namespace Installer.Communication
{
    /// <summary>
    /// Queries supply their own endpoint and JSON body, which the request classes POST.
    /// </summary>
    public interface IBelvodorQuery
    {
        /// <summary>
        /// Endpoint URL
        /// </summary>
        string GetResourcePath();
        string ToJson();
    }
}

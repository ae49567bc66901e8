namespace Installer.Communication
{
    /// <summary>
    /// What both reports expose: the resource address to post to and the body as JSON text.
    /// </summary>
    public interface IBelvodorQuery
    {
        /// <summary>
        /// Gets a full path to the URL resource.
        /// </summary>
        string GetResourcePath();

        /// <summary>
        /// A JSON text of the object.
        /// </summary>
        string ToJson();
    }
}

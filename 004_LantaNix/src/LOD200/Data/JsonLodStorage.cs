#region Namespaces

using System.Collections.Generic;
using System.Linq;

#endregion

namespace LOD200.Data;

public class JsonLodStorage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="JsonLodStorage"/> class with the provided replace settings.
    /// </summary>
    /// <param name="replaceSettings">An enumerable collection of replace settings to be stored.</param>
    public JsonLodStorage(IEnumerable<ReplaceSetting> replaceSettings)
    {
        // Snapshot taken as an array so a lazy sequence is enumerated only once.
        ReplaceSettings =  replaceSettings.ToArray();
    }

    /// <summary>
    /// Gets or sets the array of replace settings.
    /// </summary>
    public ReplaceSetting[] ReplaceSettings { get; set; }
}

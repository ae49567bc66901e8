#region Namespaces

using System.Collections.Generic;
using Autodesk.Revit.DB;
using LOD200.Logic;

#endregion

namespace LOD200.Data;

/// <summary>
///     Collection of hiding configurations applied to the active document.
/// </summary>
public class BrandElementCollection
{
    /// <param name="activeDoc">The active document.</param>
    public BrandElementCollection(Document activeDoc)
    {
        // All configs run against this one document.
        ActiveDoc = activeDoc;
    }

    /// <summary>
    ///     Gets or sets the active document.
    /// </summary>
    public Document ActiveDoc { get; set; }

    public List<IHidingConfig> HidingConfigs { get; } = new();
    public List<string> RenameConflicts { get; } = new();

    /// <summary>
    /// Hides the manufacturer and updates rename conflicts.
    /// </summary>
    public void HideManufacturer()
    {
        // Conflicts accumulate across calls; the list is never cleared here.
        foreach (IHidingConfig config in HidingConfigs){
            config.HidingStrategy.HideManufacturer(ActiveDoc, config.ReplaceSettings);
            RenameConflicts.AddRange(config.HidingStrategy.RenameConflicts);
        }
    }
}

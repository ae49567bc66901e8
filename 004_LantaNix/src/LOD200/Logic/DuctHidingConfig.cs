/*
 * Bundles the duct type replace settings with the category name "DuctTypes" and a new DuctHider as
 * the strategy that processes them.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using LOD200.Data;

namespace LOD200.Logic;

public class DuctHidingConfig : IHidingConfig
{
    public Dictionary<Element, IEnumerable<ReplaceSetting>> ReplaceSettings { get; set; }
    public string CategoryName { get; set; } = "DuctTypes";
    public AbstractHider HidingStrategy { get; set; } = new DuctHider();

    public DuctHidingConfig(Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
    {
        ReplaceSettings = replaceSettings;
    }
}

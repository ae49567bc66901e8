/*
 * Bundles the conduit type replace settings, keyed by type element, with the category name
 * "ConduitTypes" and a new ConduitHider that callers run on them.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using LOD200.Data;

namespace LOD200.Logic;

public class ConduitHidingConfig : IHidingConfig
{
    public Dictionary<Element, IEnumerable<ReplaceSetting>> ReplaceSettings { get; set; }
    public string CategoryName { get; set; } = "ConduitTypes";
    public AbstractHider HidingStrategy { get; set; } = new ConduitHider();

    public ConduitHidingConfig(Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
    {
        ReplaceSettings = replaceSettings;
    }
}

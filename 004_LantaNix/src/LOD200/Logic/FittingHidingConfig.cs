/*
 * Bundles the fitting family replace settings with the category name "Fitting" and a new
 * FittingHider as the strategy that applies them.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using LOD200.Data;

namespace LOD200.Logic;

public class FittingHidingConfig : IHidingConfig
{
    public Dictionary<Element, IEnumerable<ReplaceSetting>> ReplaceSettings { get; set; }
    public string CategoryName { get; set; } = "Fitting";
    public AbstractHider HidingStrategy { get; set; } = new FittingHider();

    public FittingHidingConfig(Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
    {
        ReplaceSettings = replaceSettings;
    }
}

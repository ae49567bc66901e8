/*
 * Pairs the "PipeTypes" category name with its own new PipeHider and the per-type replace settings
 * it will receive, so pipe types can be hidden through IHidingConfig.
 */
using Autodesk.Revit.DB;
using LOD200.Data;
using System.Collections.Generic;

namespace LOD200.Logic;

public class PipeHidingConfig : IHidingConfig
{
    public string CategoryName { get; set; } = "PipeTypes";

    public AbstractHider HidingStrategy { get; set; } = new PipeHider();

    public Dictionary<Element, IEnumerable<ReplaceSetting>> ReplaceSettings { get; set; }

    public PipeHidingConfig(Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
    {
        ReplaceSettings = replaceSettings;
    }
}

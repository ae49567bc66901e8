/*
 * A hiding setup: a category name, the replace settings for each Revit element, and the hider
 * strategy to apply.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using LOD200.Data;

namespace LOD200.Logic
{
    public interface IHidingConfig
    {
        string CategoryName { get; set; }
        Dictionary<Element, IEnumerable<ReplaceSetting>> ReplaceSettings { get; set; }
        AbstractHider HidingStrategy { get; set; }
    }
}

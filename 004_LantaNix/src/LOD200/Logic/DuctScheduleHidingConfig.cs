/*
 * Pairs the duct schedule replace settings with a new DuctScheduleHider under the category name
 * "Duct Schedules".
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using LOD200.Data;

namespace LOD200.Logic;
internal class DuctScheduleHidingConfig : IHidingConfig
{
    public Dictionary<Element, IEnumerable<ReplaceSetting>> ReplaceSettings { get; set; }
    public string CategoryName { get; set; } = "Duct Schedules";
    public AbstractHider HidingStrategy { get; set; } = new DuctScheduleHider();
    public DuctScheduleHidingConfig(Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
    {
        ReplaceSettings = replaceSettings;
    }
}

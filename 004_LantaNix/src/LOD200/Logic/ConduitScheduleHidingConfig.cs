/*
 * Pairs the replace settings with a new ConduitScheduleHider as strategy; its category name is the
 * same "Duct Schedules" string that DuctScheduleHidingConfig holds.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using LOD200.Data;

namespace LOD200.Logic;

internal class ConduitScheduleHidingConfig : IHidingConfig
{
    public Dictionary<Element, IEnumerable<ReplaceSetting>> ReplaceSettings { get; set; }
    public string CategoryName { get; set; } = "Duct Schedules";
    public AbstractHider HidingStrategy { get; set; } = new ConduitScheduleHider();
    public ConduitScheduleHidingConfig(Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
    {
        ReplaceSettings = replaceSettings;
    }
}

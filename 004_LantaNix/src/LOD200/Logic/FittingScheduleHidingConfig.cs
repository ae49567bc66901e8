/*
 * Pairs the fitting schedule replace settings with a new FittingScheduleHider under the category
 * name "Fitting Schedules".
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using LOD200.Data;

namespace LOD200.Logic;

public class FittingScheduleHidingConfig : IHidingConfig
{
    public Dictionary<Element, IEnumerable<ReplaceSetting>> ReplaceSettings { get; set; }
    public string CategoryName { get; set; } = "Fitting Schedules";
    public AbstractHider HidingStrategy { get; set; } = new FittingScheduleHider();
    public FittingScheduleHidingConfig(Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
    {
        ReplaceSettings = replaceSettings;
    }
}

/*
 * Holds replace data per element, grouped by kind. The family, pipe, duct and conduit maps hold
 * lists of settings, while the schedule map holds saved schedule state.
 */
#region Namespaces

using System.Collections.Generic;
using Autodesk.Revit.DB;

#endregion

namespace LOD200.Data;

/// <summary>
///     Replace settings of hidden elements, grouped by element kind.
/// </summary>
public class HiddenBrandElementCollection
{
    public Dictionary<Element, IEnumerable<ReplaceSetting>> FamiliesReplaceSettings { get; set; }

    public Dictionary<Element, IEnumerable<ReplaceSetting>> PipeTypeReplaceSettings { get; set; }

    public Dictionary<Element, IEnumerable<ReplaceSetting>> DuctTypeReplaceSettings { get; set; }

    public Dictionary<Element, IEnumerable<ReplaceSetting>> ConduitTypeReplaceSettings { get; set; }

    /// <summary>
    /// Schedule entries hold filters, sorting and fields rather than lists of replace settings.
    /// </summary>
    public Dictionary<Element, JsonScheduleLodStorage> SchedulesReplaceSettings { get; set; }
}

#region Namespaces

using System.Collections.Generic;
using Autodesk.Revit.DB;

#endregion

namespace LOD200.Data;

/// <summary>
///     Class which represent Schedule filters and is equivalent to the Revit Schedule filters, sort and group
/// </summary>
public class JsonScheduleLodStorage
{
    /// <summary>
    /// Set only when an ElementName setting renames the schedule; otherwise null.
    /// </summary>
    public string OriginalScheduleName { get; set; }
    /// <summary>
    /// Lists start empty so a schedule with no filters, sorting or fields still serialises as empty
    /// arrays.
    /// </summary>
    public List<ScheduleFilterDTO> Filters { get; set; } = new();
    public List<ScheduleSortGroupDTO> SortGroupFields { get; set; } = new();
    public List<ScheduleFieldDTO> ScheduleFields { get; set; } = new();
    
    /// <summary>
    /// Adds a <see cref="ScheduleFilter"/> to the collection of filters.
    /// </summary>
    /// <param name="filter">The <see cref="ScheduleFilter"/> to be added.</param>
    public void Add(ScheduleFilter filter)
    {
        Filters.Add(new ScheduleFilterDTO(filter));
    }

    /// <summary>
    /// Adds a <see cref="ScheduleSortGroupField"/> to the collection.
    /// </summary>
    /// <param name="sortGroup">The <see cref="ScheduleSortGroupField"/> to be added.</param>
    public void Add(ScheduleSortGroupField sortGroup)
    {
        SortGroupFields.Add(new ScheduleSortGroupDTO(sortGroup));
    }

    /// <summary>
    /// Adds a new schedule field to the data transfer object.
    /// </summary>
    /// <param name="scheduleDefinition">The schedule definition containing the field.</param>
    /// <param name="scheduleField">The schedule field to be added.</param>
    public void Add(ScheduleDefinition scheduleDefinition, ScheduleField scheduleField)
    {
        // The definition is passed alongside the field so the DTO can read schedule-level data for
        // it.
        ScheduleFields.Add(new ScheduleFieldDTO(scheduleDefinition, scheduleField));
    }
}

#region Namespaces

using System.Collections.Generic;
using Autodesk.Revit.DB;

#endregion

namespace LOD200.Logic;

internal class PipeScheduleHider : ScheduleHider
{
    /// <summary>
    /// Built-in parameter ids used to find schedule fields by ParameterId; a field whose parameter
    /// is not in the schedule is skipped, never added.
    /// </summary>
    private readonly ElementId _segmentDescriptionID = new(BuiltInParameter.RBS_PIPE_SEGMENT_DESCRIPTION_PARAM);
    private readonly ElementId _outerPipeDiameterID = new(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER);
    private readonly ElementId _lengthID = new(BuiltInParameter.CURVE_ELEM_LENGTH);
    /// <summary>
    /// Matched against ScheduleField.ParameterId like the others; this number is used as given.
    /// </summary>
    private readonly ElementId _countFieldID = new(-1152353L);

    /// <summary>
    /// Called at the start of every HideManufacturer run, so the lists are rebuilt before each
    /// batch of schedules.
    /// </summary>
    protected override void InitializeProperties()
    {
        // Give order of visibility, from first to last fields
        VisibleFieldsIds = new List<ElementId>
            { _countFieldID, _outerPipeDiameterID, _lengthID, _segmentDescriptionID };

        // For Generic elements we always need SegmentDescription and OuterDiameter
        // Order matters
        GenericSortParIDs = new List<ElementId>
            { _segmentDescriptionID, _outerPipeDiameterID };

        // We have to supplement with RequiredFields, which may miss in some of the schedules
        // From the schedulable field list
        RequiredFieldsInOrder = new List<SchedulableField>
            { };
    }
}

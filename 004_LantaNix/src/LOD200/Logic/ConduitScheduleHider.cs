/*
 * Sets up the schedule hider for conduit schedules. InitializeProperties fills the base lists:
 * count, outer diameter, length and family-and-type are the visible field ids, and outer diameter
 * followed by family-and-type are the sort ids. No required fields are given, so that list is
 * empty rather than null.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace LOD200.Logic;

internal class ConduitScheduleHider : ScheduleHider
{
    private ElementId _outerConduitDiameterID = new ((BuiltInParameter.RBS_CONDUIT_OUTER_DIAM_PARAM));
    private ElementId _lengthID = new ElementId(BuiltInParameter.CURVE_ELEM_LENGTH); //"Length"
    private ElementId _countFieldID = new ElementId(-1152353L); // ==> "Count" - In complete lijst zit "Count" niet bij; maar er is er eentje gemaakt.
    private ElementId _familyAndType = new ((BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM));

    protected override void InitializeProperties()
    {
        VisibleFieldsIds = new List<ElementId>()
            {
            _countFieldID,
            _outerConduitDiameterID,
            _lengthID,
            _familyAndType,
            };
        GenericSortParIDs = new List<ElementId>() { _outerConduitDiameterID, _familyAndType };
        RequiredFieldsInOrder = new List<SchedulableField>();
    }
}

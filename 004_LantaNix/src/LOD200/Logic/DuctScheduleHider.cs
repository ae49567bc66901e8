/*
 * Sets up the schedule hider for duct schedules: the visible field ids and sort ids it puts in the
 * base lists cover both rectangular and round duct sizes.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace LOD200.Logic;

internal class DuctScheduleHider : ScheduleHider
{
    private ElementId _heigth = new ElementId(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM);
    private ElementId _width = new ElementId(BuiltInParameter.RBS_CURVE_WIDTH_PARAM);

    private ElementId _outerPipeDiameterID = new ElementId(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM);
    private ElementId _lengthID = new ElementId(BuiltInParameter.CURVE_ELEM_LENGTH); //"Length"

    private ElementId _countFieldID = new ElementId(-1152353L); // ==> "Count" - In complete lijst zit "Count" niet bij; maar er is er eentje gemaakt.
    private ElementId _familyAndType = new ((BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM));

    protected override void InitializeProperties()
    {
        // Height and width size rectangular ducts and the diameter sizes round ones, so one
        // schedule shows a size column for either shape.
        VisibleFieldsIds = new List<ElementId>()
            {
            _countFieldID,
            _heigth,
            _width,
            _outerPipeDiameterID,
            _lengthID,
            _familyAndType,
            };
        // Family-and-type comes first here, then diameter and width.
        GenericSortParIDs = new List<ElementId>() { _familyAndType ,_outerPipeDiameterID , _width};
        RequiredFieldsInOrder = new List<SchedulableField>();
    }
}

/*
 * Adapts the schedule hider to fitting schedules. Two shared parameters are found by GUID and
 * combined with the type comments parameter to build the fields used for display and sorting.
 * HideUnnecessaryFields hides the item description and every field whose name contains "code",
 * then reveals the general description. MakeScheduleSorting moves any sort or group entry on those
 * hidden fields onto the general description. ActiveDoc must be set before InitializeProperties
 * runs, because the lookups read it.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LOD200.Logic;
internal class FittingScheduleHider : ScheduleHider
{
    private SchedulableField _descriptionFieldInOrder;
    private SchedulableField _genDescFieldInOrder;
    private SchedulableField _itemDescFieldInOrder;
    private ElementId _countFieldID = new ElementId(-1152353L); // ==> "Count" - In complete lijst zit "Count" niet bij; maar er is er eentje gemaakt.
    protected override void InitializeProperties()
    {
        // This has to run first: the lists below read ParameterId from these fields, which are
        // null until it has built them.
        InitializeSchedulableFieldsInOrder();
        VisibleFieldsIds = new List<ElementId>()
            {
            _countFieldID,
            _genDescFieldInOrder.ParameterId
            };
        GenericSortParIDs = new List<ElementId>() { _descriptionFieldInOrder.ParameterId, _genDescFieldInOrder.ParameterId };
        RequiredFieldsInOrder = new List<SchedulableField> { _descriptionFieldInOrder, _genDescFieldInOrder };
    }

    private void InitializeSchedulableFieldsInOrder()
    {
        // When a shared parameter is missing from the document, its field still gets built, but on
        // an invalid id that matches no real parameter.
        Guid guid = new Guid("a186a6b0-bf28-4645-9b48-1d4953b1858f");
        // Lookup returns null when the shared parameter is missing from the document; an invalid
        // id is used then.
        ElementId sharedParamID = SharedParameterElement.Lookup(ActiveDoc, guid)?.Id ?? ElementId.InvalidElementId;
        ElementId paraDescId = new ElementId(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

        var itemDescpId = new Guid("506cda0f-2d06-4e59-91a7-1a4f2cbde4fa");
        var itemdescPID = SharedParameterElement.Lookup(ActiveDoc, itemDescpId)?.Id ?? ElementId.InvalidElementId;

        // The item description field is not placed in any base list; it serves only for matching
        // in HideUnnecessaryFields and MakeScheduleSorting.
        _itemDescFieldInOrder = new SchedulableField(ScheduleFieldType.Instance, itemdescPID);
        _descriptionFieldInOrder = new SchedulableField(ScheduleFieldType.ElementType, paraDescId); //Comments
        _genDescFieldInOrder = new SchedulableField(ScheduleFieldType.Instance, sharedParamID);
    }

    public override void HideUnnecessaryFields(IList<ScheduleField> updatedScheduleFields)
    {
        // The "code" test lowercases the field name first, so "System Code" and "CODE" both match.
        bool hasItemDescInSchedule = updatedScheduleFields.Where((x => x.ParameterId == _itemDescFieldInOrder.ParameterId)).FirstOrDefault() != null;
        bool hasCodeInSchedule = updatedScheduleFields.Where(x => x.GetName().ToLower().Contains("code")).Count() > 0;
        // With neither an item description nor a code field present, the schedule is left as it
        // is, and the general description is not forced visible either.
        if (!hasItemDescInSchedule && !hasCodeInSchedule)
        {
            return;
        }
        foreach (var field in updatedScheduleFields)
        {
            if (field.ParameterId == _itemDescFieldInOrder.ParameterId)
            {
                field.IsHidden = true;
            }
            if (field.GetName().ToLower().Contains("code"))
            {
                field.IsHidden = true;
            }
        }
        // This runs after the hiding loop, so a general description field whose name contains
        // "code" ends up visible.
        ScheduleField generalDescriptionField = updatedScheduleFields.Where(fieldInOrder => fieldInOrder.ParameterId == _genDescFieldInOrder.ParameterId).FirstOrDefault();
        if (generalDescriptionField != null)
        {
            generalDescriptionField.IsHidden = false;
        }
    }

    public override void MakeScheduleSorting(IList<ScheduleField> updatedScheduleFields, ScheduleDefinition scheduleDefinition)
    {
        // Collects every field that HideUnnecessaryFields hides, so sorting or grouping on hidden
        // columns moves to the general description.
        List<ScheduleField> targetFields = updatedScheduleFields.Where(x => x.GetName().ToLower().Contains("code")).ToList();
        List<ScheduleField> itemDesc = updatedScheduleFields.Where(x => x.ParameterId == _itemDescFieldInOrder.ParameterId).ToList();
        targetFields.AddRange(itemDesc);
        // A field that matches both rules would otherwise appear twice; this keeps one entry per
        // FieldId.
        targetFields = targetFields.GroupBy(p => p.FieldId).Select(g => g.First()).ToList();
        IList<ScheduleSortGroupField> sortFields = scheduleDefinition.GetSortGroupFields();
        // Each entry keeps its index. With sort fields [Family and Type, System Code], index 0
        // stays and index 1 becomes the general description.
        for (int i = 0; i < sortFields.Count; i++)
        {
            var sortGroupField = sortFields[i];
            var sortfield = targetFields.Where(x => x.FieldId == sortGroupField.FieldId).FirstOrDefault();
            if (sortfield != null)
            {
                // The new entry is built from the field id alone, so the replaced entry's own sort
                // and grouping settings are not carried over. The general description field must
                // be in the schedule whenever a replacement happens, since FirstOrDefault gives
                // null otherwise.
                ScheduleSortGroupField sortfieldNew = new ScheduleSortGroupField(updatedScheduleFields.Where(fieldInOrder => fieldInOrder.ParameterId == _genDescFieldInOrder.ParameterId).FirstOrDefault().FieldId);
                scheduleDefinition.SetSortGroupField(i, sortfieldNew);
            }
        }
    }
}

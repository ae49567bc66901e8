/*
 * Stores a schedule field as its integer id and hidden flag so it can be serialized and later
 * matched back to a field of a schedule definition.
 */
using Autodesk.Revit.DB;
using System.Linq;

namespace LOD200.Data
{
    public class ScheduleFieldDTO
    {
        public ScheduleFieldDTO() { }

        public ScheduleFieldDTO(ScheduleDefinition scheduleDefinition, ScheduleField scheduleField)
        {
            FielID = scheduleField.FieldId.IntegerValue;
            IsHidden = scheduleField.IsHidden;
        }

        public int FielID { get; set; }

        public bool IsHidden { get; set; }

        public ScheduleField GetScheduleField(ScheduleDefinition scheduleDefinition)
        {
            // Throws InvalidOperationException if no field in the definition's order has this id.
            ScheduleFieldId scheduleFieldId = scheduleDefinition.GetFieldOrder().First(id => id.IntegerValue == FielID);
            return scheduleDefinition.GetField(scheduleFieldId);
        }
    }
}

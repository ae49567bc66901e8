/*
 * Captures a schedule filter as its field id, filter type and a typed value, and rebuilds an
 * equivalent ScheduleFilter from them, even after a JSON round trip changes the value's runtime
 * type.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;

namespace LOD200.Data
{
    public class ScheduleFilterDTO
    {
        public ScheduleFilterDTO() { }

        public ScheduleFilterDTO(ScheduleFilter filter)
        {
            FilterType = filter.FilterType;
            FieldId = filter.FieldId.IntegerValue;

            // The first matching value kind wins; a filter with none of them keeps Value null and
            // is rebuilt without a value.
            if (filter.IsDoubleValue)
                Value = filter.GetDoubleValue();
            else if (filter.IsElementIdValue)
                Value = filter.GetElementIdValue();
            else if (filter.IsIntegerValue)
                Value = filter.GetIntegerValue();
            else if (filter.IsStringValue)
                Value = filter.GetStringValue();
            else
                Value = null;
        }

        public object Value { get; set; }

        public ScheduleFilterType FilterType { get; set; }

        public int FieldId { get; set; }

        public ScheduleFilter GetScheduleFilter()
        {
            ScheduleFieldId scheduleFieldId = new ScheduleFieldId(FieldId);

            // The following are never null.
            if (Value is double _) return new ScheduleFilter(scheduleFieldId, FilterType, (double)Value);
            // long is accepted because deserializing JSON into an object property yields long for
            // whole numbers; Convert.ToInt32 throws OverflowException outside the int range, e.g.
            // for 3000000000.
            if (Value is int or long) return new ScheduleFilter(scheduleFieldId, FilterType, Convert.ToInt32(Value));
            if (Value is string _) return new ScheduleFilter(scheduleFieldId, FilterType, (string)Value);
            if (Value is ElementId _) return new ScheduleFilter(scheduleFieldId, FilterType, (ElementId)Value);
            // An ElementId read back from JSON arrives as a JObject whose Value property holds the
            // id, e.g. {"Value": 42} becomes ElementId 42.
            if (Value is JObject id) return new ScheduleFilter(scheduleFieldId, FilterType, new ElementId(id.Value<long>("Value")));

            return new ScheduleFilter(scheduleFieldId, FilterType);
        }
    }
}

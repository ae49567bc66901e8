// Stand-in for Autodesk Revit's API (schedules: definitions, fields, filters, sorting): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
namespace Autodesk.Revit.DB
{
    public enum ScheduleFieldType { Instance, ElementType, Count }
    public enum ScheduleFilterType { Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, Contains, NotContains, BeginsWith, NotBeginsWith, EndsWith, NotEndsWith, HasParameter, HasValue, HasNoValue }
    public enum ScheduleSortOrder { Ascending, Descending }

    public partial class ScheduleFieldId : IEquatable<ScheduleFieldId>
    {
        public ScheduleFieldId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public bool Equals(ScheduleFieldId other) => other is not null && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ScheduleFieldId);
        public override int GetHashCode() => IntegerValue;
        public static bool operator ==(ScheduleFieldId a, ScheduleFieldId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ScheduleFieldId a, ScheduleFieldId b) => !(a == b);
    }

    public partial class SchedulableField
    {
        private readonly string name;
        public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId) : this(fieldType, parameterId, null) { }
        internal SchedulableField(ScheduleFieldType fieldType, ElementId parameterId, string name) { FieldType = fieldType; ParameterId = parameterId; this.name = name; }
        public ScheduleFieldType FieldType { get; }
        public ElementId ParameterId { get; }
        public string GetName(Document document) => name ?? (document.GetElement(ParameterId)?.Name ?? ((BuiltInParameter)ParameterId.Value).ToString());
        public override bool Equals(object obj) => obj is SchedulableField f && f.FieldType == FieldType && f.ParameterId == ParameterId;
        public override int GetHashCode() => ParameterId.GetHashCode();
    }

    public partial class ScheduleField
    {
        private readonly ScheduleDefinition definition;
        internal ScheduleField(ScheduleDefinition definition, ScheduleFieldId id, SchedulableField field)
        {
            this.definition = definition; FieldId = id; schedulable = field; ColumnHeading = field.GetName(definition.Document);
        }
        private readonly SchedulableField schedulable;
        public ScheduleFieldId FieldId { get; }
        public ElementId ParameterId => schedulable.ParameterId;
        /// <summary>
        /// This stub always returns true. In Revit, a field with no schedulable field behind it,
        /// such as a calculated field, gives false.
        /// </summary>
        public bool HasSchedulableField => true;
        public SchedulableField GetSchedulableField() => schedulable;
        public string ColumnHeading { get; set; }
        public double SheetColumnWidth { get; set; } = 0.1;
        public bool IsHidden { get; set; }
        public string GetName() => schedulable.GetName(definition.Document);
    }

    public partial class ScheduleFilter
    {
        private object value;
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType) { FieldId = fieldId; FilterType = filterType; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) : this(fieldId, filterType) { this.value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, int value) : this(fieldId, filterType) { this.value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, double value) : this(fieldId, filterType) { this.value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, ElementId value) : this(fieldId, filterType) { this.value = value; }
        public ScheduleFieldId FieldId { get; set; }
        public ScheduleFilterType FilterType { get; set; }
        public bool IsStringValue => value is string;
        public bool IsIntegerValue => value is int;
        public bool IsDoubleValue => value is double;
        public bool IsElementIdValue => value is ElementId;
        public string GetStringValue() => value as string;
        public int GetIntegerValue() => value is int i ? i : 0;
        public double GetDoubleValue() => value is double d ? d : 0;
        public ElementId GetElementIdValue() => value as ElementId;
        public void SetValue(string v) => value = v;
    }

    public partial class ScheduleSortGroupField
    {
        public ScheduleSortGroupField() { }
        public ScheduleSortGroupField(ScheduleFieldId fieldId) { FieldId = fieldId; }
        public ScheduleSortGroupField(ScheduleFieldId fieldId, ScheduleSortOrder sortOrder) { FieldId = fieldId; SortOrder = sortOrder; }
        public ScheduleFieldId FieldId { get; set; }
        public ScheduleSortOrder SortOrder { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
        public bool ShowFooterTitle { get; set; }
        public bool ShowFooterCount { get; set; }
        public bool ShowBlankLine { get; set; }
    }

    public partial class ScheduleDefinition
    {
        private readonly Dictionary<ScheduleFieldId, ScheduleField> fields = new();
        private readonly List<ScheduleFieldId> order = new();
        private readonly List<ScheduleFilter> filters = new();
        private readonly List<ScheduleSortGroupField> sortGroups = new();
        private int nextField;

        internal ScheduleDefinition(Document document, ElementId categoryId) { Document = document; CategoryId = categoryId; }
        internal Document Document { get; }
        public ElementId CategoryId { get; }
        public bool ShowTitle { get; set; } = true;

        /// <summary>
        /// Returns the same list for any CategoryId: Count, six built-in parameters and then every
        /// shared parameter in the document. In Revit, the schedulable fields depend on the
        /// schedule's category.
        /// </summary>
        public IList<SchedulableField> GetSchedulableFields()
        {
            var list = new List<SchedulableField> { new(ScheduleFieldType.Count, ElementId.InvalidElementId, "Count") };
            foreach (var bip in new[] { BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, BuiltInParameter.CURVE_ELEM_LENGTH,
                BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, BuiltInParameter.RBS_SYSTEM_NAME_PARAM, BuiltInParameter.ALL_MODEL_MANUFACTURER })
                list.Add(new SchedulableField(ScheduleFieldType.Instance, new ElementId(bip), bip.ToString()));
            foreach (var p in new FilteredElementCollector(Document).OfClass(typeof(SharedParameterElement)).Cast<SharedParameterElement>())
                list.Add(new SchedulableField(ScheduleFieldType.Instance, p.Id, p.Name));
            return list;
        }

        public ScheduleField AddField(SchedulableField schedulableField) => InsertField(schedulableField, order.Count);
        public ScheduleField InsertField(SchedulableField schedulableField, int index)
        {
            var id = new ScheduleFieldId(nextField++);
            var f = new ScheduleField(this, id, schedulableField);
            fields[id] = f;
            order.Insert(index, id);
            return f;
        }
        public IList<ScheduleFieldId> GetFieldOrder() => order.ToList();
        public ScheduleField GetField(ScheduleFieldId fieldId) => fields.TryGetValue(fieldId, out var f) ? f : throw new Exceptions.ArgumentException("No field with this id.");

        private void CheckField(ScheduleFieldId id) { if (!fields.ContainsKey(id)) throw new Exceptions.ArgumentException("The field is not in the schedule."); }
        public IList<ScheduleFilter> GetFilters() => filters.ToList();
        public void AddFilter(ScheduleFilter filter) { CheckField(filter.FieldId); filters.Add(filter); }
        public void SetFilter(int index, ScheduleFilter filter) { CheckField(filter.FieldId); filters[index] = filter; }
        public void ClearFilters() => filters.Clear();

        public IList<ScheduleSortGroupField> GetSortGroupFields() => sortGroups.ToList();
        public void AddSortGroupField(ScheduleSortGroupField field) { CheckField(field.FieldId); sortGroups.Add(field); }
        public void SetSortGroupField(int index, ScheduleSortGroupField field) { CheckField(field.FieldId); sortGroups[index] = field; }
        public void SetSortGroupFields(IList<ScheduleSortGroupField> fields) { sortGroups.Clear(); foreach (var f in fields) AddSortGroupField(f); }
        public void ClearSortGroupFields() => sortGroups.Clear();
    }

    public partial class ViewSchedule : View
    {
        private ViewSchedule(Document document, ElementId categoryId) : base(document, ViewType.Schedule, "Schedule")
        {
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Schedules);
            Definition = new ScheduleDefinition(document, categoryId);
        }
        public ScheduleDefinition Definition { get; }
        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId) => new(document, categoryId);
    }
}

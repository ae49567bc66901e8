/*
 * Copies the sort and grouping settings of a schedule field into plain properties and rebuilds a
 * ScheduleSortGroupField from them, keyed by the field's integer id.
 */
using Autodesk.Revit.DB;

namespace LOD200.Data
{
    public class ScheduleSortGroupDTO
    {
        public ScheduleSortGroupDTO() { }

        public ScheduleSortGroupDTO(ScheduleSortGroupField sortGroup)
        {
            FieldId = sortGroup.FieldId.IntegerValue;
            SortOrder = sortGroup.SortOrder;
            ShowFooterCount = sortGroup.ShowFooterCount;
            ShowFooterTitle = sortGroup.ShowFooterTitle;
            ShowFooter = sortGroup.ShowFooter;
            ShowBlankLine = sortGroup.ShowBlankLine;
            ShowHeader = sortGroup.ShowHeader;
        }

        public int FieldId { get; set; }

        public bool ShowFooterCount { get; set; }

        public bool ShowFooterTitle { get; set; }

        public bool ShowFooter { get; set; }

        public bool ShowBlankLine { get; set; }

        public bool ShowHeader { get; set; }

        public ScheduleSortOrder SortOrder { get; set; }

        public ScheduleSortGroupField GetScheduleSortGroupField()
        {
            // The field id and sort order go into the constructor; the display flags are then set
            // one by one.
            ScheduleSortGroupField sortGroupField = new ScheduleSortGroupField(new ScheduleFieldId(FieldId), SortOrder);
            sortGroupField.ShowFooter = ShowFooter;
            sortGroupField.ShowBlankLine = ShowBlankLine;
            sortGroupField.ShowHeader = ShowHeader;

            // Footer count and title are copied back only when the footer is shown; otherwise they
            // keep the values the new object starts with.
            if (ShowFooter)
            {
                sortGroupField.ShowFooterCount = ShowFooterCount;
                sortGroupField.ShowFooterTitle = ShowFooterTitle;
            }

            return sortGroupField;
        }
    }
}

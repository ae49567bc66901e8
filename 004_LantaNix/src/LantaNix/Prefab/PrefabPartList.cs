using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using static LantaNix.Constants;

namespace LantaNix.Prefab
{
    /// <summary>
    /// The part list of a prefab assembly: one row per mark with its description, size and count,
    /// placed on the prefab sheet.
    /// </summary>
    internal class PrefabPartList
    {
        private Document Doc => Context.Current.Doc;
        private ElementId AssemblyId { get; }
        private SelectionInfo SManager { get; }

        internal ViewSchedule PartList { get; private set; }

        internal PrefabPartList(ElementId assyId, SelectionInfo sman)
        {
            AssemblyId = assyId;
            SManager = sman;
        }

        /// <summary>
        /// Creates the part list and places it at the sheet's upper left corner. Needs an open
        /// transaction.
        /// </summary>
        internal void PrepareAndPlacePartList(ElementId sheetId)
        {
            PartList = AssemblyViewUtils.CreatePartList(Doc, AssemblyId);
            ScheduleDefinition definition = PartList.Definition;
            IList<SchedulableField> schedulable = definition.GetSchedulableFields();

            List<string> parameterNames = new List<string> { "BelvodorMark", "item_description" };
            if (LantaNix.App.AppSettings.BelvodorGroupLocation == LantaNix.App.BelvodorGroupLocation.Latam)
            {
                parameterNames[1] = "Product Description";
            }

            // Size columns are only needed when the prefab holds pipes, conduits or ducts.
            if (SManager.Schedule.PipeDataRows.Count + SManager.Schedule.ConduitDataRows.Count + SManager.Schedule.DuctDataRows.Count > 0)
            {
                parameterNames.Add("BelvodorDiameter");
                parameterNames.Add("BelvodorLength");
            }

            ScheduleField markField = null;
            foreach (string name in parameterNames)
            {
                SharedParameterElement parameter = SharedParameterElement.Lookup(Doc, BelvodorParameters[name]);
                SchedulableField field = schedulable.FirstOrDefault(f => parameter != null && f.ParameterId == parameter.Id);
                if (field == null)
                {
                    continue;
                }

                ScheduleField added = definition.AddField(field);
                markField ??= added;
            }

            SchedulableField count = schedulable.FirstOrDefault(f => f.FieldType == ScheduleFieldType.Count);
            if (count != null)
            {
                definition.AddField(count);
            }

            // Elements with the same mark make one row; ignored elements have no mark and stay out.
            if (markField != null)
            {
                definition.AddFilter(new ScheduleFilter(markField.FieldId, ScheduleFilterType.HasValue));
                definition.AddSortGroupField(new ScheduleSortGroupField(markField.FieldId, ScheduleSortOrder.Ascending));
            }

            definition.IsItemized = false;
            ScheduleSheetInstance.Create(Doc, sheetId, PartList.Id, new XYZ(0.05, 0.6, 0));
        }
    }
}

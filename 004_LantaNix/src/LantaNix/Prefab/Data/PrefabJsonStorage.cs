using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LantaNix.Utilities;

namespace LantaNix.Prefab.Data
{
    /// <summary>
    /// Prefab data kept as JSON on the assembly instance: its elements and those left out of the
    /// marks and the part list.
    /// </summary>
    public class PrefabJsonStorage
    {
        public List<long> ElementIds { get; set; } = new List<long>();
        public List<long> IgnoredElementIds { get; set; } = new List<long>();

        public static PrefabJsonStorage CreateStorage(SelectionInfo selInfo, AssemblyInstance assemblyInstance)
        {
            return new PrefabJsonStorage
            {
                ElementIds = selInfo.AllElements.Union(assemblyInstance.GetMemberIds()).Select(id => id.Value).ToList()
            };
        }

        /// <summary>
        /// Reads the storage of an assembly instance; null when it holds none.
        /// </summary>
        public static PrefabJsonStorage GetStorage(Element assemblyInstance)
        {
            return string.IsNullOrEmpty(assemblyInstance.GetJsonValue()) ? null : assemblyInstance.GetJsonValue<PrefabJsonStorage>();
        }

        /// <summary>
        /// Keeps the elements ignored in the earlier storage that are still part of the prefab.
        /// </summary>
        public void AdjustIgnoredElements(PrefabJsonStorage existing)
        {
            IgnoredElementIds = existing.IgnoredElementIds.Where(ElementIds.Contains).Union(IgnoredElementIds).ToList();
        }

        public bool IsIgnored(ElementId id) => IgnoredElementIds.Contains(id.Value);

        public void Ignore(IEnumerable<ElementId> ids)
        {
            IgnoredElementIds = IgnoredElementIds.Union(ids.Select(id => id.Value)).ToList();
        }
    }
}

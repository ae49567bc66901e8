using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace LantaNix.Prefab.Data
{
    /// <summary>
    /// One line of the prefab's part list: identical elements that share a mark.
    /// </summary>
    public class SingleDataRow
    {
        public List<Element> Elements { get; } = new List<Element>();
        public IEnumerable<ElementId> ElementIds => Elements.Select(e => e.Id);
        public string BelvodorMarkVal { get; set; }
        public string ItemDescriptionVal { get; set; }

        /// <summary>
        /// Diameter and length of curves, in internal units; 0 for fittings.
        /// </summary>
        public double PipeSize { get; set; }
        public double PipeLength { get; set; }
    }
}

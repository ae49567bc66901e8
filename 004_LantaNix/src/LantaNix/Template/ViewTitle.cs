using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace LantaNix.Template
{
    /// <summary>
    /// View title family given to the viewports of prefab sheets.
    /// </summary>
    public class ViewTitle : TemplateFamily
    {
        public ViewTitle(Document doc) : base(doc)
        {
        }

        protected override string FileName => "M_View Title_2025.rfa";

        public ElementId TemplateElementId { get; private set; } = ElementId.InvalidElementId;

        protected override void OnLoaded(IList<FamilySymbol> symbols)
        {
            TemplateElementId = symbols.First().Id;
        }
    }
}

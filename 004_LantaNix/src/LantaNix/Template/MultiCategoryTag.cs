using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace LantaNix.Template
{
    /// <summary>
    /// Multi-category tag family of the prefab views: a pipe type for pipes and conduits, a
    /// standard type for everything else.
    /// </summary>
    public class MultiCategoryTag : TemplateFamily
    {
        public MultiCategoryTag(Document doc) : base(doc)
        {
        }

        protected override string FileName => "Multicategory_tag_Belvodor_2025.rfa";

        public ElementId PipeTagId { get; private set; } = ElementId.InvalidElementId;
        public ElementId StandardTagId { get; private set; } = ElementId.InvalidElementId;

        protected override void OnLoaded(IList<FamilySymbol> symbols)
        {
            FamilySymbol pipeTag = symbols.FirstOrDefault(s => s.Name.ToLower().Contains("pipe")) ?? symbols.First();
            PipeTagId = pipeTag.Id;
            StandardTagId = (symbols.FirstOrDefault(s => s.Id != pipeTag.Id) ?? pipeTag).Id;
        }
    }
}

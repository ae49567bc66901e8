using Autodesk.Revit.DB;

namespace LantaNix.Template
{
    /// <summary>
    /// Belvodor title block family of the prefab sheets.
    /// </summary>
    public class TitleBlock : TemplateFamily
    {
        public TitleBlock(Document doc) : base(doc)
        {
        }

        protected override string FileName => "Belvodor_metric_2025.rfa";
    }
}

/*
 * Supplies only the file name; loading and the lookup by name come from TemplateFamily, and no
 * types are picked.
 */
using Autodesk.Revit.DB;

namespace LantaNix.Template
{
    /// <summary>
    /// Belvodor prefab tag family.
    /// </summary>
    public class PrefabTag : TemplateFamily
    {
        public PrefabTag(Document doc) : base(doc)
        {
        }

        protected override string FileName => "Belvodor_Prefab_Tag_2025.rfa";
    }
}

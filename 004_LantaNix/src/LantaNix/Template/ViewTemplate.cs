/*
 * LoadElementIfNeccessary looks for a template view whose name contains "belvodor" in any letter
 * case. If the document has none and the installed file exists, it opens that file and copies the
 * file's matching template in. The copy runs inside a transaction unless one is already open; the
 * file is then closed and the search repeated. If still nothing is found it throws
 * TemplateLoadingException; otherwise TemplateElementId holds the found view's id.
 */
using System.Linq;
using Autodesk.Revit.DB;
using LantaNix.ErrorManagement;

namespace LantaNix.Template
{
    /// <summary>
    /// Belvodor view template of the prefab views, copied from the installed project template when
    /// the document has none.
    /// </summary>
    public class ViewTemplate
    {
        private Document Doc { get; }

        public ViewTemplate(Document doc)
        {
            Doc = doc;
        }

        public string FilePath => Path.Combine(BelvodorApp.AddInFilesDirectory, "Belvodor_Template_2025.rte");

        public ElementId TemplateElementId { get; private set; } = ElementId.InvalidElementId;

        public void LoadElementIfNeccessary()
        {
            View template = FindTemplate(Doc);
            if (template == null && File.Exists(FilePath))
            {
                Document source = Doc.Application.OpenDocumentFile(FilePath);
                View sourceTemplate = FindTemplate(source);
                if (sourceTemplate != null)
                {
                    TemplateLoader.Load(Doc, "Loading view template", () =>
                        ElementTransformUtils.CopyElements(source, new[] { sourceTemplate.Id }, Doc, Transform.Identity, new CopyPasteOptions()));
                }

                // Closed whether or not a template was copied, with false so the source file is
                // not saved.
                source.Close(false);
                template = FindTemplate(Doc);
            }

            if (template == null)
            {
                throw new TemplateLoadingException();
            }

            TemplateElementId = template.Id;
        }

        private static View FindTemplate(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>()
                .FirstOrDefault(v => v.IsTemplate && v.Name.ToLower().Contains("belvodor"));
        }
    }
}

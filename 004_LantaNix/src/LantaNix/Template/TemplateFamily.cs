using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LantaNix.ErrorManagement;

namespace LantaNix.Template
{
    /// <summary>
    /// A family the prefab sheets use, installed beside the add-in; it is loaded into the document
    /// when the document does not have it yet.
    /// </summary>
    public abstract class TemplateFamily
    {
        protected Document Doc { get; }

        protected TemplateFamily(Document doc)
        {
            Doc = doc;
        }

        /// <summary>
        /// Name of the installed family file; Revit names the loaded family after it.
        /// </summary>
        protected abstract string FileName { get; }

        public string FilePath => Path.Combine(BelvodorApp.AddInFilesDirectory, FileName);

        protected Family Family { get; private set; }

        public void LoadElementIfNeccessary()
        {
            string familyName = Path.GetFileNameWithoutExtension(FileName);
            Family = new FilteredElementCollector(Doc).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == familyName);
            if (Family == null)
            {
                Family = TemplateLoader.Load(Doc, "Loading " + FileName, () => Doc.LoadFamily(FilePath, out Family family) ? family : null);
            }

            if (Family == null || Family.GetFamilySymbolIds().Count == 0)
            {
                throw new TemplateLoadingException();
            }

            OnLoaded(Family.GetFamilySymbolIds().Select(Doc.GetElement).Cast<FamilySymbol>().ToList());
        }

        /// <summary>
        /// Picks the types the prefab uses out of the family's types.
        /// </summary>
        protected virtual void OnLoaded(IList<FamilySymbol> symbols)
        {
        }
    }

    internal static class TemplateLoader
    {
        /// <summary>
        /// Runs a load in its own transaction unless one is already open.
        /// </summary>
        internal static T Load<T>(Document doc, string name, Func<T> load)
        {
            if (doc.IsModifiable)
            {
                return load();
            }

            using (Transaction tr = new Transaction(doc, name))
            {
                tr.Start();
                T result = load();
                tr.Commit();
                return result;
            }
        }
    }
}

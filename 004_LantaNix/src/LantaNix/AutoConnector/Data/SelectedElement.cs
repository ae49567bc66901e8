/*
 * Wraps a picked element's id with a category tag. ValidateSelectedElement resolves the reference
 * in the document and tags the element as FamilyInstance, Pipe or Duct, tested in that order, and
 * returns null for any other element.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace LantaNix.AutoConnector.Data {
    public class SelectedElement {
        public ElementId Id { get; set; }
        public SelectedElementType ElementType { get; set; }

        /// <summary>
        /// Callers must handle the null result; the command drops such picks, so later code sees
        /// only the three tagged kinds.
        /// </summary>
        public static SelectedElement ValidateSelectedElement(Reference reference, Document activeDoc) {
            SelectedElement selectedElement = null;

            if(activeDoc.GetElement(reference) is FamilyInstance) {
                selectedElement = new SelectedElement();
                selectedElement.Id = activeDoc.GetElement(reference).Id;
                selectedElement.ElementType = SelectedElementType.FamilyInstance;
            } else if(activeDoc.GetElement(reference) is Pipe) {
                selectedElement = new SelectedElement();
                selectedElement.Id = activeDoc.GetElement(reference).Id;
                selectedElement.ElementType = SelectedElementType.Pipe;
            } else if(activeDoc.GetElement(reference) is Duct) {
                selectedElement = new SelectedElement();
                selectedElement.Id = activeDoc.GetElement(reference).Id;
                selectedElement.ElementType = SelectedElementType.Duct;
            }
            return selectedElement;
        }
    }
}

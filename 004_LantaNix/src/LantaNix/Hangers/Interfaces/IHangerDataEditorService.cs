/*
 * Edits a hanger data pack in the context of a Revit document.
 */
using Autodesk.Revit.DB;
using LantaNix.Hangers.Data;

namespace LantaNix.Hangers.Interfaces
{
    internal interface IHangerDataEditorService
    {
        void EditHangerData(Document doc, HangerDataPack data);
    }
}

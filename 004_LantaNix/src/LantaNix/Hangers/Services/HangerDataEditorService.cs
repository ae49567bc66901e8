/*
 * Opens the hanger window for a document and data pack as a modal dialog that blocks until closed.
 */
using Autodesk.Revit.DB;
using LantaNix.Hangers.GUI;
using LantaNix.Hangers.Interfaces;

namespace LantaNix.Hangers.Services;
using Data;

internal class HangerDataEditorService : IHangerDataEditorService
{
  public void EditHangerData(Document doc, HangerDataPack data)
  {
    var hangerWindow = new HangerWindow(doc, data);
    hangerWindow.ShowDialog();
  }
}

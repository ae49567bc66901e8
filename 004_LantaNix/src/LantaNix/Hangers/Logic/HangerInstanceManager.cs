/*
 * Deletes each hanger instance listed for a curve element, skipping IDs no longer in the document,
 * and removes every listed record from the element's stored data either way.
 */
using Autodesk.Revit.DB;
using LantaNix.Hangers.Data;
using LantaNix.ErrorManagement;

namespace LantaNix.Hangers.Logic;

internal class HangerInstanceManager
{
  public static void DeleteHangersFromCurve(List<JsonHangerInfo> jsonHangerInfos, Element curveElement)
  {
    foreach (var jsonHanger in jsonHangerInfos)
    {
      var hangerInstance = curveElement.Document.GetElement(new ElementId(jsonHanger.InstanceId));
      if (hangerInstance != null)
      {
        curveElement.Document.Delete(hangerInstance.Id);
      }

      JsonHangerInfoStorage.Remove(curveElement, jsonHanger);
    }
  }
}

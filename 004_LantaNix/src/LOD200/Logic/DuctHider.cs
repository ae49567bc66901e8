/*
 * Hides manufacturer details on duct types in the same order as the conduit version. Instances of
 * each type go through the pipe-data updater first, then the settings are applied to the type
 * lazily, serialized, and the type is flagged as changedWithTool. ActiveDoc is set in
 * HideManufacturer before HideInstanceParams reads it.
 */
using Autodesk.Revit.DB;
using LantaNix.ErrorManagement;
using System.Collections.Generic;
using System.Linq;
using LantaNix.Utilities;
using LantaNix.PipeData.Logic;
using Autodesk.Revit.DB.Mechanical;
using LOD200.Data;

namespace LOD200.Logic;
internal class DuctHider : AbstractFamilyHider
{
    private LogFile Log => LantaNix.Context.Current.LogFile;

    public override void HideManufacturer(Document activeDoc, Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
    {
        ActiveDoc = activeDoc;
        foreach (var fitting in replaceSettings)
        {
            //empty all fields on the instance level, so everything is inherited from the type
            Log.AppendLine($"Hiding instance parameters of pipe type: {fitting.Key.Name}");
            HideInstanceParams(fitting.Key.Id);
            Log.AppendLine($"Hiding pipe type: {fitting.Key.Name}");
            var changes = DoChanges(fitting.Key, fitting.Value);
            SerializeToJson(fitting.Key, changes);
            BelvodorEStorageManager.StoreBoolInElement(fitting.Key, SchemaBoolFields.changedWithTool, true);
        }
    }

    /// <summary>
    /// Settings are applied only while the caller enumerates the result, and again on every repeat
    /// enumeration. The neutral "Manufacturer" and "product_serie" values are read on the first
    /// step, and First throws if either is missing.
    /// </summary>
    private IEnumerable<ReplaceSetting> DoChanges(Element el, IEnumerable<ReplaceSetting> replaceSettings)
    {
        var neutralManufacturer = replaceSettings.Where(x => x.ParamName.Equals("Manufacturer")).First().NeutralValue;
        var neutralSystemName = replaceSettings.Where(x => x.ParamName.Equals("product_serie")).First().NeutralValue;
        foreach (var setting in replaceSettings)
        {
            //namelabel
            if (setting.ReplaceInfoType == ReplaceInfoType.ElementName)
            {
                ChangeElementName(el, setting);
                yield return setting;
                continue;
            }
            else
            {
                DoChange(el, setting, neutralManufacturer, neutralSystemName);
                yield return setting;
            }
        }
    }

    private void HideInstanceParams(ElementId pipeTypeId)
    {
        // Ducts are matched by the id of their DuctType with no category check. OfClass guarantees
        // the cast to Duct succeeds, and an id that belongs to no duct type simply matches
        // nothing.
        var ducts = (new FilteredElementCollector(ActiveDoc)).OfClass(typeof(Duct)).Where(e => (e as Duct).DuctType.Id == pipeTypeId)
            .Cast<Duct>();
        foreach (var duct in ducts)
        {
            PipeDataUpdater.This.UpdateSinglePipe(ActiveDoc, duct, true);
        }
    }
}

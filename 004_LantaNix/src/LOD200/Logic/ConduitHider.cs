/*
 * Hides manufacturer details on conduit types. For each type in the settings map, it first passes
 * every conduit instance of that type to the shared pipe-data updater. It then applies the type's
 * replace settings through the base hider's ChangeElementName and DoChange, and hands the
 * resulting lazy sequence of applied settings to SerializeToJson. Last, it stores the
 * changedWithTool flag on the type. ActiveDoc is assigned at the start of HideManufacturer, and
 * HideInstanceParams reads it.
 */
using Autodesk.Revit.DB;
using LantaNix.ErrorManagement;
using System.Collections.Generic;
using System.Linq;
using LantaNix.Utilities;
using Autodesk.Revit.DB.Electrical;
using LantaNix.PipeData.Logic;
using LOD200.Data;

namespace LOD200.Logic;
internal class ConduitHider : AbstractFamilyHider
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
    /// As an iterator, this changes nothing until the returned sequence is enumerated, and each
    /// further enumeration applies every setting again. Both neutral lookups run on the first step.
    /// First throws when no setting has ParamName "Manufacturer" or "product_serie", and a null
    /// ParamName throws inside the predicate.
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

    private void HideInstanceParams(ElementId conduitTypeId)
    {
        var conduitType = ActiveDoc.GetElement(conduitTypeId) as ElementType;
        // When the id does not resolve to an element type in the conduit category, for example a
        // duct type id, no instance is touched; a type with no category also takes this exit.
        if (conduitType is null || conduitType.Category.Id.Value != (long)BuiltInCategory.OST_Conduit) { return; }
        var conduits = (new FilteredElementCollector(ActiveDoc)).OfClass(typeof(Conduit)).Cast<Conduit>()
            .Where(c => c.GetTypeId() == conduitTypeId);
        foreach (var conduit in conduits)
        {
            PipeDataUpdater.This.UpdateSinglePipe(ActiveDoc, conduit, true);
        }
    }
}

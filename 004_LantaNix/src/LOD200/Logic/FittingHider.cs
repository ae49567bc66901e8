/*
 * Hides manufacturer details on fitting families. A name setting renames the family itself, while
 * every other setting except Manufacturer is pushed to each of the family's symbols. The applied
 * settings go lazily to SerializeToJson, and the family is then flagged as changedWithTool.
 * ActiveDoc is set in HideManufacturer and read by ModifyParameters.
 */
using Autodesk.Revit.DB;
using LantaNix.ErrorManagement;
using System.Collections.Generic;
using System.Linq;
using LOD200.Data;

namespace LOD200.Logic;
internal class FittingHider : AbstractFamilyHider
{
    private LogFile Log => LantaNix.Context.Current.LogFile;

    public override void HideManufacturer(Document activeDoc, Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
    {
        ActiveDoc = activeDoc;
        foreach (var fitting in replaceSettings)
        {
            var changes = DoChangesFamily(fitting.Key, fitting.Value);
            SerializeToJson(fitting.Key, changes);
            LantaNix.Utilities.BelvodorEStorageManager.StoreBoolInElement(fitting.Key, LantaNix.Utilities.SchemaBoolFields.changedWithTool, true);
        }
    }

    private IEnumerable<ReplaceSetting> DoChangesFamily(Element el, IEnumerable<ReplaceSetting> replaceSettings)
    {
        Log.AppendLine($"Hiding Family: {el.Name}");
        bool isChanged = false;
        // The element must be a Family; otherwise this is null and ModifyParameters fails on it.
        var family = el as Family;
        foreach (var setting in replaceSettings)
        {
            if (setting.ReplaceInfoType == ReplaceInfoType.ElementName)
            {
                string currentName = el.Name;
                // Only the first name setting that actually alters the name counts. One that
                // leaves the name unchanged lets the next name setting try. Name settings after a
                // successful rename are neither applied nor yielded.
                if (!isChanged)
                {
                    ChangeElementName(el, setting);
                    isChanged = currentName != el.Name; //Neem de eerste naam van het component als naam voor de Family.
                    Log.AppendLine($"Hiding Name: from {currentName}--> {el.Name}");
                    yield return setting;
                }
            }
            else
            {
                // These are looked up again for every non-name setting; First throws when no
                // "Manufacturer" or "System_Code" setting exists.
                var neutralManufacturer = replaceSettings.Where(x => x.ParamName.Equals("Manufacturer")).First().NeutralValue;
                var neutralSystemName = replaceSettings.Where(x => x.ParamName.Equals("System_Code")).First().NeutralValue;
                yield return ModifyParameters(family, setting, neutralManufacturer, neutralSystemName);
            }
        }
        yield break;
    }

    /// <summary>
    /// Returns the result of the last DoChange call: with three symbols, DoChange runs three times
    /// and the third result comes back. A Manufacturer setting, or a family without symbols,
    /// returns the input setting unchanged.
    /// </summary>
    private ReplaceSetting ModifyParameters(Family family, ReplaceSetting replaceSetting, string neutralManufacturer, string neutralSystemName)
    {
        var changedSetting = replaceSetting;
        foreach (var familyId in family.GetFamilySymbolIds())
        {
            Element fitting = ActiveDoc.GetElement(familyId);
            if (replaceSetting.ParamName != "Manufacturer" && replaceSetting.ReplaceInfoType != ReplaceInfoType.ElementName)
            {
                changedSetting = DoChange(fitting, replaceSetting, neutralManufacturer, neutralSystemName);
            }
        }
        return changedSetting;
    }
}

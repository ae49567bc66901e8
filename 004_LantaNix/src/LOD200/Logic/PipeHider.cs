/*
 * Hides the brand data of pipe types. For each type it first refreshes that type's placed pipes in
 * hide mode, then applies every replace setting to the type, saves the settings as JSON on the
 * element and stamps it Hidden. LodSwitcherOFF's pipe branch later reads that JSON and flag back
 * to undo the change.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LOD200.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using LantaNix;
using LantaNix.ErrorManagement;
using LantaNix.PipeData.Logic;
using LantaNix.Utilities;

namespace LOD200.Logic;

internal class PipeHider : AbstractFamilyHider
{
    private LogFile Log => Context.Current.LogFile;

    public override void HideManufacturer(Document activeDoc, Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings)
    {
        // ActiveDoc is inherited state that HideInstanceParams reads, so it is set before the
        // loop.
        ActiveDoc = activeDoc;

        foreach (KeyValuePair<Element, IEnumerable<ReplaceSetting>> element in replaceSettings)
        {
            Log.AppendLine("Hiding instance parameters of pipe type: " + element.Key.Name);
            HideInstanceParams(element.Key.Id);

            Log.AppendLine("Hiding pipe type: " + element.Key.Name);
            // DoChanges is lazy: no setting is applied until the sequence is enumerated, which
            // here can only happen inside SerializeToJson, so the Hidden stamp comes after the
            // changes.
            IEnumerable<ReplaceSetting> settings = DoChanges(element.Key, element.Value);

            SerializeToJson(element.Key, settings);

            element.Key.StoreBoolInElement(SchemaBoolFields.Hidden, true);
        }
    }

    private IEnumerable<ReplaceSetting> DoChanges(Element el, IEnumerable<ReplaceSetting> replaceSettings)
    {
        // Both neutral values are read on the first enumeration. First throws if no setting has
        // ParamName "Manufacturer" or "product_serie".
        string neutralManufacturer = replaceSettings.Where(x => x.ParamName.Equals("Manufacturer")).First().NeutralValue;
        string neutralSystemName = replaceSettings.Where(x => x.ParamName.Equals("product_serie")).First().NeutralValue;

        foreach (ReplaceSetting replaceSetting in replaceSettings)
        {
            if (replaceSetting.ReplaceInfoType == ReplaceInfoType.ElementName)
            {
                ChangeElementName(el, replaceSetting);
                yield return replaceSetting;
                continue;
            }
            DoChange(el, replaceSetting, neutralManufacturer, neutralSystemName);
            yield return replaceSetting;
        }
    }

    private void HideInstanceParams(ElementId pipeTypeId)
    {
        // Unlike the restore side, this refresh does not check FillPipeData.
        foreach (Pipe item in new FilteredElementCollector(ActiveDoc)
                     .OfClass(typeof(Pipe))
                     .Where(e => (e as Pipe).PipeType.Id == pipeTypeId)
                     .Cast<Pipe>())
        {
            PipeDataUpdater.This.UpdateSinglePipe(ActiveDoc, item, true);
        }
    }
}

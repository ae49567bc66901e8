/*
 * Shared write step for hiders that neutralise manufacturer text on family elements. DoChange
 * marks the element's LOD200 state, settles a fixed value from the ReplaceMethod, then dispatches
 * on ReplaceInfoType to a parameter, element-name or pipe-segment writer. Each writer records the
 * current text in OriginalValue before overwriting it, so SerializeToJson called afterwards saves
 * the originals onto the element. Segment and name writers resolve through ActiveDoc, which the
 * concrete hider must set first.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LOD200.Data;
using LantaNix;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;

namespace LOD200.Logic;

public abstract class AbstractFamilyHider : AbstractHider
{
    #region Methods
    public abstract override void HideManufacturer(Document activeDoc,
        Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings);

    /// <summary>
    /// Read from the current context on each access, so it follows whichever log file is active at
    /// that moment.
    /// </summary>
    private LogFile Log => Context.Current.LogFile;

    protected void SerializeToJson(Element el, IEnumerable<ReplaceSetting> replaceSettings)
    {
        // The settings are wrapped as passed; their OriginalValue fields are filled only if
        // DoChange ran on them beforehand.
        var jsonLodStorage = new JsonLodStorage(replaceSettings);
        BelvodorEStorageManager.StoreObjectInElement(el, jsonLodStorage);
    }

    protected ReplaceSetting DoChange(Element el, ReplaceSetting replaceSetting, string neutralManufacturer,
        string neutralSystemName)
    {
        // The state parameter is set to 1 only when it exists and already holds a value; elements
        // lacking it are still processed.
        var lod200State = el.get_Parameter(new Guid("640e43a6-969d-45fe-9579-394fbd4b50f7"));
        if (lod200State is { HasValue: true })
        {
            lod200State.Set(1);
        }

        // Null means no fixed value: LeaveEmpty yields "", UseNeutral yields NeutralValue, and any
        // other method leaves null so the writer derives text from the original via
        // GetReplaceValue.
        string fixedValue = null;
        if (replaceSetting.ReplaceMethod == ReplaceMethod.LeaveEmpty)
        {
            fixedValue = "";
        }
        else if (replaceSetting.ReplaceMethod == ReplaceMethod.UseNeutral)
        {
            fixedValue = replaceSetting.NeutralValue;
        }

        // System and shared parameters share one writer that picks the lookup key, and both
        // segment kinds share another that branches again.
        switch (replaceSetting.ReplaceInfoType)
        {
            case ReplaceInfoType.SystemParameter:
                SwitchCaseDoChangeParameter(el, replaceSetting, fixedValue, neutralManufacturer, neutralSystemName);
                break;
            case ReplaceInfoType.SharedParameter:
                SwitchCaseDoChangeParameter(el, replaceSetting, fixedValue, neutralManufacturer, neutralSystemName);
                break;
            case ReplaceInfoType.ElementName:
                SwitchCaseChangeElementName(el, replaceSetting, fixedValue, neutralManufacturer, neutralSystemName);
                break;
            case ReplaceInfoType.PipeSegmentName:
                SwitchCaseDoChangePipeSegment(el, replaceSetting, fixedValue, neutralManufacturer, neutralSystemName);
                break;
            case ReplaceInfoType.PipeSegmentDescription:
                SwitchCaseDoChangePipeSegment(el, replaceSetting, fixedValue, neutralManufacturer, neutralSystemName);
                break;
            case ReplaceInfoType.None:
                break;
        }

        // The same instance is returned, now carrying the OriginalValue recorded by the writer.
        return replaceSetting;
    }

    private void SwitchCaseDoChangeParameter(Element el, ReplaceSetting replaceSetting, string fixedValue,
        string neutralManufacturer, string neutralSystemName)
    {
        Parameter parameter = null;
        if (replaceSetting.ReplaceInfoType == ReplaceInfoType.SystemParameter)
        {
            parameter = el.get_Parameter(replaceSetting.BuiltInParameter);
        }
        else
        {
            parameter = el.get_Parameter(replaceSetting.Guid);
        }

        // Missing or read-only parameters are skipped entirely, so OriginalValue stays as it was.
        if (parameter is { IsReadOnly: false })
        {
            Log.AppendLine($"Begin changing SwitchCaseDoChangeParameter: {parameter.Definition.Name}");
            var originalValue = parameter.AsString();
            if (fixedValue == null)
            {
                // A replacement is computed only when the parameter holds a string; otherwise
                // fixedValue stays null and null is what gets set.
                _ = originalValue != null && (fixedValue =
                    GetReplaceValue(replaceSetting, originalValue, neutralManufacturer, neutralSystemName)) != null;
            }

            replaceSetting.OriginalValue = originalValue;
            _ = parameter.Set(fixedValue);
        }
    }

    private void SwitchCaseDoChangePipeSegment(Element el, ReplaceSetting replaceSetting, string fixedValue,
        string neutralManufacturer, string neutralSystemName)
    {
        // el must be a PipeType; any other element makes this dereference throw.
        var routingPreferenceManager = ((el as PipeType)!).RoutingPreferenceManager;
        var rpRuleGroup = RoutingPreferenceRuleGroupType.Segments;
        // Only the first rule of the Segments group is read, and its part id is resolved in
        // ActiveDoc, which must own this pipe type.
        var rule = routingPreferenceManager.GetRule(rpRuleGroup, 0);
        var pipeSegment = ActiveDoc.GetElement(rule.MEPPartId) as PipeSegment;
        string value = null;

        switch (replaceSetting.ReplaceInfoType)
        {
            case ReplaceInfoType.PipeSegmentName:
                value = pipeSegment!.Name;
                if (fixedValue == null)
                {
                    fixedValue = GetReplaceValue(replaceSetting, value, neutralManufacturer, neutralSystemName);
                }

                replaceSetting.OriginalValue = pipeSegment!.Name;
                Log.AppendLine($"Renaming pipe segment name from {replaceSetting.OriginalValue} to {fixedValue}");
                pipeSegment!.Name = fixedValue;
                break;
            case ReplaceInfoType.PipeSegmentDescription:
                value = pipeSegment!.Description;
                if (fixedValue == null)
                {
                    fixedValue = GetReplaceValue(replaceSetting, value, neutralManufacturer, neutralSystemName);
                }

                replaceSetting.OriginalValue = pipeSegment!.Description;
                Log.AppendLine(
                    $"Renaming segment Description from {replaceSetting.OriginalValue} to {fixedValue}");
                pipeSegment!.Description = fixedValue;
                break;
            case ReplaceInfoType.None:
                break;
        }
    }

    private void SwitchCaseChangeElementName(Element el, ReplaceSetting replaceSetting, string fixedValue,
        string neutralManufacturer, string neutralSystemName)
    {
        var originalValue = el.Name;
        if (fixedValue == null)
        {
            fixedValue = GetReplaceValue(replaceSetting, originalValue, neutralManufacturer, neutralSystemName);
        }

        replaceSetting.OriginalValue = originalValue;
        Log.AppendLine($"Renaming {el.Id}: from {replaceSetting.OriginalValue} to {fixedValue}");
        // When Utils.Rename returns true, fixedValue as it comes back through ref is recorded with
        // the element's runtime type name.
        if (Utils.Rename(ActiveDoc, el, ref fixedValue))
        {
            RenameConflicts.Add(fixedValue + "      (" + el.GetType().Name + ")");
        }
    }
    #endregion
}

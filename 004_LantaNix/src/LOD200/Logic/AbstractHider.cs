/*
 * Base for hiders that strip manufacturer and system names from element text. Subclasses implement
 * HideManufacturer; ChangeElementName and GetReplaceValue supply the shared renaming logic, with
 * system-name pairs loaded from ReplaceSettingsSQLData when each instance is created and rename
 * results collected in RenameConflicts.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LOD200.Data;
using LantaNix.Utilities;

namespace LOD200.Logic;

public abstract class AbstractHider
{
    #region Methods
    public abstract void HideManufacturer(Document activeDoc, Dictionary<Element, IEnumerable<ReplaceSetting>> replaceSettings);

    protected void ChangeElementName(Element el, ReplaceSetting replaceSetting)
    {
        replaceSetting.OriginalValue = el.Name;
        var neutralManufacturer = "";
        var neutralSystemName = "";

        // Keys match case-insensitively; if several match, the last one enumerated sets both
        // SystemName and the neutral name. The manufacturer always maps to empty here.
        foreach (var key in SystemNameReplacements.Keys.Where(key => el.Name.ToUpper().Contains(key.ToUpper())))
        {
            replaceSetting.SystemName = key;
            neutralSystemName = SystemNameReplacements[key];
        }

        var fixedValue = GetReplaceValue(replaceSetting, el.Name, neutralManufacturer, neutralSystemName);
        if (Utils.Rename(ActiveDoc, el, ref fixedValue))
        {
            RenameConflicts.Add(fixedValue + "      (" + el.GetType().Name + ")");
        }
    }

    /// <summary>
    /// Replacement itself is case-sensitive, unlike the key match above. Example: "Belvodor_PE_"
    /// with manufacturer "Belvodor" and empty neutral gives "_PE_", then "_PE".
    /// </summary>
    protected string GetReplaceValue(ReplaceSetting replaceSetting, string originalValue,
        string neutralManufacturer, string neutralSysName)
    {
        if (string.IsNullOrEmpty(neutralManufacturer))
        {
            neutralManufacturer = "";
        }

        originalValue = originalValue.Replace(replaceSetting.Manufacturer, neutralManufacturer);
        // An empty SystemName is skipped because string.Replace rejects an empty search string;
        // Manufacturer has no such guard and must be non-empty.
        if (replaceSetting.SystemName != "")
        {
            originalValue = originalValue.Replace(replaceSetting.SystemName, neutralSysName);
        }

        // TrimEnd drops every trailing underscore, so "PE__" becomes "PE".
        if (originalValue.EndsWith("_"))
        {
            return originalValue.TrimEnd('_');
        }

        return originalValue;
    }
    #endregion

    #region Properties
    protected Document ActiveDoc { get; set; }

    protected Dictionary<string, string> SystemNameReplacements { get; set; } = ReplaceSettingsSQLData.GetSystemReplacementNames();

    public List<string> RenameConflicts { get; } = new List<string>();
    #endregion
}

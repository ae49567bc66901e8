using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;

namespace LantaNix.PipeSystemEditor;

/// <summary>
/// Nested sub-components have no system of their own. The system name, classification and type of
/// each Belvodor family instance in the chosen systems are written into the Belvodor system
/// parameters of its sub-components; the parameters are bound from the shared parameter file first.
/// </summary>
public class SystemParametersFixer
{
    private static readonly string[] SystemParameterNames = ["BelvodorSystemName", "BelvodorSystemClassification", "BelvodorSystemType"];

    private Document Doc => Context.Current.Doc;

    private LogFile Log => Context.Current.LogFile;

    public void AddSysParameter(IEnumerable<ElementId> systemIds)
    {
        var ids = systemIds.ToList();
        var nestedByHost = new FilteredElementCollector(Doc)
            .OfClass(typeof(FamilyInstance))
            .Cast<FamilyInstance>()
            .Where(fi => ids.Contains(SystemColorFixer.GetSystemTypeId(fi)) && ValidationUtils.ValidateContent(fi, Log.AppendLine))
            .ToDictionary(fi => fi, fi => fi.GetSubComponentIds().Select(Doc.GetElement).ToList());
        var nested = nestedByHost.Values.SelectMany(n => n).ToList();
        Log.AppendLine($"AddSysParameter: {nestedByHost.Count} instances, {nested.Count} nested components");
        if (nested.Count == 0) return;
        using (var t = new Transaction(Doc, "pipe system parameters"))
        {
            t.Start();
            SetUpProjectParameters(nested.Select(n => n.Category).Distinct());
            foreach (var (host, subComponents) in nestedByHost)
            {
                string[] values =
                [
                    host.get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM)?.AsString(),
                    host.get_Parameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM)?.AsString(),
                    Doc.GetElement(SystemColorFixer.GetSystemTypeId(host))?.Name
                ];
                foreach (var subComponent in subComponents)
                    for (var i = 0; i < SystemParameterNames.Length; i++)
                    {
                        var param = subComponent.get_Parameter(Constants.BelvodorParameters[SystemParameterNames[i]]);
                        if (param != null && !param.IsReadOnly && values[i] != null)
                            param.Set(values[i]);
                    }
            }
            t.Commit();
        }
    }

    /// <summary>
    /// Binds the three system parameters to the categories of the nested components, widening an
    /// existing binding.
    /// </summary>
    private void SetUpProjectParameters(IEnumerable<Category> categories)
    {
        var catSet = new CategorySet();
        foreach (var category in categories)
            catSet.Insert(category);
        var parInfos = SystemParameterNames
            .Select(name => Utils.GetExternalDefinition(Doc.Application, name, BelvodorApp.ExtDefFilePath))
            .Where(extDef => extDef != null)
            .Select(extDef => new SingleProjectParameterInfo(extDef, catSet, GroupTypeId.Mechanical, true))
            .ToList();
        new ProjectParameterManager(Doc, parInfos, Log.AppendLine).SetUpParameters(parInfos, out _);
    }
}

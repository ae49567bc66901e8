/*
 * Copies each selected MEP system type's line color, weight and pattern onto the nested
 * subcomponents of family instances assigned to that system, as element overrides in each view.
 * FixSystemColor does all its work in one transaction. For each view it first counts elements in
 * that view that belong to any selected system, and skips views with none. For views that pass,
 * CreateNestedComponentsList scans family instances across the whole document, not just the view,
 * and SetColors applies the overrides in that view.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;

namespace LantaNix.PipeSystemEditor;

public class SystemColorFixer
{
    private Document Doc => Context.Current.Doc;

    private LogFile Log => Context.Current.LogFile;

    public void FixSystemColor(IEnumerable<ElementId> systemIds, List<View> viewList)
    {
        using (var t = new Transaction(Doc, "pipe system graph overrides"))
        {
            Log.AppendLine("Fix Colors");
            t.Start();
            foreach (var view in viewList)
            {
                var viewColl = new FilteredElementCollector(Doc, view.Id).WhereElementIsNotElementType();
                var count = 0; 
                foreach (var systemId in systemIds)
                {
                    // With two selected ids, the view's elements are scanned twice. Only whether
                    // the total is above zero matters.
                    var list = viewColl
                    .Where(n => GetSystemTypeId(n) == systemId)
                    .ToList();
                    count += list.Count();
                }
                if (count > 0)
                {
                    var view1 = view;
                    var nestedList = new List<ICollection<ElementId>>();
                    foreach (var systemId in systemIds)
                    {
                        // nestedList is rebuilt for each system id, so each system's overrides
                        // reach only the components of that system's instances.
                        nestedList = CreateNestedComponentsList(systemId);
                        SetColors(nestedList, systemId, view1);
                    }
                }
            }
            t.Commit();
        }
    }

    /// <summary>
    /// The piping or duct system type the element is assigned to, or null when it has none.
    /// </summary>
    internal static ElementId GetSystemTypeId(Element element)
    {
        // The piping parameter wins when present. If neither parameter exists the result is null,
        // which never equals a selected id.
        return (element.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM)
                ?? element.get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM))?.AsElementId();
    }

    private OverrideGraphicSettings CreateGraphicSettings(ElementId systemId)
    {
        // PipingSystemType and MechanicalSystemType both derive from MEPSystemType, so either kind
        // from the dialog resolves here.
        var systemElement = Doc.GetElement(systemId) as MEPSystemType;
        var lineColor = systemElement.LineColor;
        var lineWeight = systemElement.LineWeight;
        var linePatternId = systemElement.LinePatternId;
        return new OverrideGraphicSettings()
            .SetProjectionLineColor(lineColor)
            .SetProjectionLineWeight(lineWeight)
            .SetProjectionLinePatternId(linePatternId);
    }

    private List<ICollection<ElementId>> CreateNestedComponentsList(ElementId systemId)
    {
        Log.AppendLine($"CreateNestedComponentsList");
        var fcolElement = new FilteredElementCollector(Doc)
            .OfClass(typeof(FamilyInstance))
            .Cast<FamilyInstance>();
        var elementIdList = new List<ICollection<ElementId>>();
        foreach (var element in fcolElement)
        {
            // ValidateContent receives Log.AppendLine as a callback, and instances it rejects are
            // skipped.
            if (ValidationUtils.ValidateContent(element, Log.AppendLine) && GetSystemTypeId(element) == systemId)
            {
                // Only the subcomponent ids are collected; the host instance itself gets no
                // override.
                var mySubCompIds = element.GetSubComponentIds();
                elementIdList.Add(mySubCompIds);
            }
        }
        return elementIdList;
    }

    /// <summary>
    /// Any exception stops the remaining overrides for this view and system. It is logged and
    /// swallowed, so FixSystemColor continues with the other systems and views and still commits.
    /// </summary>
    private void SetColors(List<ICollection<ElementId>> listaNestedow, ElementId systemId, View widok)
    {
        try
        {
            Log.AppendLine($"setColors method start: {widok.Name}");
            foreach (var czesc in listaNestedow)
            {
                foreach (var s in czesc)
                {
                    // A fresh OverrideGraphicSettings is built from the system type for every
                    // subcomponent.
                    widok.SetElementOverrides(s, CreateGraphicSettings(systemId));
                }
            }
            Log.AppendLine($"setColors method end: {widok.Name}");
        }
        catch
        {
            Log.AppendLine($"setColors method failed on: {widok.Name}");
        }
    }
}

/*
 * Turns a list of element ids, and optionally the assembly they belong to, into the sorted data a
 * prefab needs. Initialize must run first. It throws on a refused selection, works out which
 * elements are new to the assembly or to its stored JSON, records each element's kind, and fills
 * the pipe, conduit and tag point lists. CreateSchedule then groups elements into part list rows.
 * CreateSchedule, GetSize and GetLength all read the recorded kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.ErrorManagement;
using LantaNix.Prefab.Data;
using LantaNix.Utilities;

namespace LantaNix.Prefab
{
    /// <summary>
    /// Checks the elements chosen for a prefab, sorts them by kind and groups identical ones into
    /// part list rows.
    /// </summary>
    public class SelectionInfo
    {
        /// <summary>
        /// Categories that get a BelvodorMark, so only their elements can be marked and listed.
        /// </summary>
        private static readonly BuiltInCategory[] PrefabCategories =
        {
            BuiltInCategory.OST_PipeAccessory, BuiltInCategory.OST_PipeFitting, BuiltInCategory.OST_DuctTerminal,
            BuiltInCategory.OST_PlumbingFixtures, BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_MechanicalEquipment,
            BuiltInCategory.OST_ElectricalFixtures, BuiltInCategory.OST_Conduit, BuiltInCategory.OST_ConduitFitting,
            BuiltInCategory.OST_DuctFitting, BuiltInCategory.OST_DuctCurves
        };

        private Document Doc => Context.Current.Doc;
        private IList<ElementId> SelIds { get; }
        private AssemblyInstance AssemblyInstance { get; }
        /// <summary>
        /// Filled by SortElement. Looking up an id that Initialize did not sort throws a
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<ElementId, ElementType> Kinds { get; } = new Dictionary<ElementId, ElementType>();

        public SelectionInfo(IList<ElementId> selIds, AssemblyInstance assemblyInstance)
        {
            SelIds = selIds;
            AssemblyInstance = assemblyInstance;
        }

        /// <summary>
        /// Stays invalid when no assembly is given, as for a new prefab.
        /// </summary>
        public ElementId ExistingAssemblyId { get; private set; } = ElementId.InvalidElementId;
        public PrefabJsonStorage ExistingStorage { get; private set; }
        public ICollection<ElementId> AllElements { get; private set; } = new List<ElementId>();
        public ICollection<ElementId> NewElementsToInclude { get; private set; } = new List<ElementId>();
        public ICollection<ElementId> ElementsProcessedForTheFirstTime { get; private set; } = new List<ElementId>();
        /// <summary>
        /// Hash sets, so an element is listed once however often it is sorted.
        /// </summary>
        public ICollection<ElementId> Pipes { get; } = new HashSet<ElementId>();
        public ICollection<ElementId> Conduits { get; } = new HashSet<ElementId>();
        public List<PipeInFamilyInstance> CurvesInFamilies { get; } = new List<PipeInFamilyInstance>();
        public bool UnavailableItemsDetected { get; private set; }
        public PrefabSchedule Schedule { get; private set; } = new PrefabSchedule();

        public void Initialize()
        {
            // Ids that no longer resolve to an element are dropped.
            List<Element> selected = SelIds.Select(Doc.GetElement).Where(e => e != null).ToList();
            // A selected assembly can't become part of a prefab, so any assembly in the selection
            // stops the run.
            if (selected.Any(e => e is AssemblyInstance))
            {
                throw new PFSelectionContainsAssembliesException();
            }

            ElementId ownAssemblyId = AssemblyInstance?.Id ?? ElementId.InvalidElementId;
            // Members of this prefab's own assembly may be reselected, and those of any other
            // assembly are refused. With no assembly given, any assembly membership is refused.
            if (selected.Any(e => e.AssemblyInstanceId != ElementId.InvalidElementId && e.AssemblyInstanceId != ownAssemblyId))
            {
                throw new PFElementsBelongToAssemblyException();
            }

            // Element types and elements outside the prefab categories are dropped here.
            List<ElementId> valid = selected.Where(IsPrefabElement).Select(e => e.Id).ToList();
            if (valid.Count == 0)
            {
                throw new PFNoValidElementsException();
            }

            ICollection<ElementId> members = new List<ElementId>();
            if (AssemblyInstance != null)
            {
                ExistingAssemblyId = AssemblyInstance.Id;
                ExistingStorage = PrefabJsonStorage.GetStorage(AssemblyInstance);
                // Existing members are filtered the same way as the selection, so non-prefab
                // members never reach the lists.
                members = AssemblyInstance.GetMemberIds().Where(id => IsPrefabElement(Doc.GetElement(id))).ToList();
            }

            // New elements are measured against the assembly's members, and first-time ones
            // against the stored JSON. Example: members {A,B}, selection {B,C}, storage {A} give
            // new {C}, all {A,B,C} and first-time {B,C}. With no storage, every element is
            // first-time.
            NewElementsToInclude = valid.Where(id => !members.Contains(id)).ToList();
            AllElements = members.Union(valid).ToList();
            ElementsProcessedForTheFirstTime = AllElements.Where(id => ExistingStorage == null || !ExistingStorage.ElementIds.Contains(id.Value)).ToList();

            // Old and new elements are both sorted, so Kinds covers all of AllElements.
            foreach (Element el in AllElements.Select(Doc.GetElement))
            {
                SortElement(el);
            }

            // Items whose type comments say "DO NOT ..." are not meant for prefabrication as they are.
            UnavailableItemsDetected = AllElements.Select(Doc.GetElement).Any(InformationUtils.ShouldBeIgnoredByTypeComments);
        }

        /// <summary>
        /// Groups the elements into part list rows: fittings by type and description, curves by
        /// type, diameter and length (whole millimetres), each kind in ascending order.
        /// </summary>
        public void CreateSchedule()
        {
            // A fresh schedule replaces the old one, so calling again does not duplicate rows.
            Schedule = new PrefabSchedule();
            // Rows are created in this order: type name, then size, then length. GetSize and
            // GetLength need the kinds from Initialize.
            var elements = AllElements.Select(Doc.GetElement)
                .OrderBy(e => Doc.GetElement(e.GetTypeId())?.Name)
                .ThenBy(GetSize)
                .ThenBy(GetLength);

            foreach (Element el in elements)
            {
                ElementType kind = Kinds[el.Id];
                // Flexible pipes and curves inside families fall to the default branch and share
                // the pipe rows.
                Dictionary<string, SingleDataRow> rows = kind switch
                {
                    ElementType.FittingOrOther => Schedule.FittingDataRows,
                    ElementType.Duct => Schedule.DuctDataRows,
                    ElementType.Conduit or ElementType.FlexConduit => Schedule.ConduitDataRows,
                    _ => Schedule.PipeDataRows
                };

                string description = InformationUtils.GetItemDescription(el);
                // The kind is part of a curve's key, so conduits and flexible conduits stay in
                // separate rows within one dictionary. Example: two pipes of one type and 22 mm
                // across, 1499.6 and 1500.4 mm long, both key to …|22|1500 and share a row, while
                // 1500.6 mm rounds to 1501.
                string key = kind == ElementType.FittingOrOther
                    ? $"{el.GetTypeId()}|{description}"
                    : $"{kind}|{el.GetTypeId()}|{Math.Round(Millimeters(GetSize(el)))}|{Math.Round(Millimeters(GetLength(el)))}";

                if (!rows.TryGetValue(key, out SingleDataRow row))
                {
                    // The first element of a key sets the row's description, size and length.
                    // Later elements only join the row, so their unrounded values are not kept.
                    row = new SingleDataRow { ItemDescriptionVal = description, PipeSize = GetSize(el), PipeLength = GetLength(el) };
                    rows.Add(key, row);
                }

                row.Elements.Add(el);
            }
        }

        private bool IsPrefabElement(Element el)
        {
            // Categories are compared by the numeric id of the built-in category.
            return el != null && el is not Autodesk.Revit.DB.ElementType && el.Category != null
                && PrefabCategories.Any(c => el.Category.Id.Value == (long)c);
        }

        private void SortElement(Element el)
        {
            // The order of the cases matters. A family instance is tested as flexible conduit
            // first, then as dummy curve, then as flexible pipe, and it takes the first kind that
            // matches.
            ElementType kind = el switch
            {
                Pipe => ElementType.Pipe,
                Conduit => ElementType.Conduit,
                Duct => ElementType.Duct,
                FamilyInstance when InformationUtils.IsFlexConduit(el) => ElementType.FlexConduit,
                FamilyInstance when InformationUtils.IsDummyCurveCreatedAsFamily(el) => ElementType.CurveInFamilyInstance,
                FamilyInstance when InformationUtils.IsFlexCurve(el) => ElementType.FlexPipe,
                _ => ElementType.FittingOrOther
            };
            Kinds[el.Id] = kind;

            if (kind is ElementType.Pipe or ElementType.FlexPipe or ElementType.CurveInFamilyInstance)
            {
                Pipes.Add(el.Id);
            }
            else if (kind is ElementType.Conduit or ElementType.FlexConduit)
            {
                Conduits.Add(el.Id);
            }

            if (kind is ElementType.FlexPipe or ElementType.CurveInFamilyInstance or ElementType.FlexConduit)
            {
                List<XYZ> ends = el.GetConnectors().Select(c => c.Origin).ToList();
                // The tag point is the average of the connector origins; for example, ends at
                // (0,0,0) and (10,0,0) give (5,0,0). Without connectors, the element's midpoint is
                // used.
                XYZ tagPoint = ends.Count == 0 ? Utils.GetMidPoint(el) : ends.Aggregate((a, b) => a + b) / ends.Count;
                CurvesInFamilies.Add(new PipeInFamilyInstance { Id = el.Id, TagPoint = tagPoint });
            }
        }

        private double GetSize(Element el)
        {
            if (Kinds[el.Id] == ElementType.FittingOrOther)
            {
                return 0;
            }

            if (el is FamilyInstance)
            {
                // Family-based curves take their largest connector diameter, or 0 when they have
                // no connectors.
                return el.GetConnectors().Select(c => c.Radius * 2).DefaultIfEmpty(0).Max();
            }

            // The first parameter present wins, in this order: pipe outer diameter, conduit outer
            // diameter, curve diameter, then width for elements without a diameter. If none is
            // present, the size is 0.
            Parameter size = el.get_Parameter(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER)
                ?? el.get_Parameter(BuiltInParameter.RBS_CONDUIT_OUTER_DIAM_PARAM)
                ?? el.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)
                ?? el.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM);
            return size?.AsDouble() ?? 0;
        }

        private double GetLength(Element el)
        {
            if (Kinds[el.Id] == ElementType.FittingOrOther)
            {
                return 0;
            }

            // Family-based curves read the tool's shared Length parameter, and system curves read
            // their curve length. A missing parameter gives 0.
            Parameter length = el is FamilyInstance
                ? el.get_Parameter(Constants.BelvodorParameters["Length"])
                : el.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH);
            return length?.AsDouble() ?? 0;
        }

        /// <summary>
        /// Internal units are feet, so 1.0 becomes 304.8.
        /// </summary>
        private static double Millimeters(double feet) => UnitUtils.ConvertFromInternalUnits(feet, UnitTypeId.Millimeters);
    }
}

/*
 * Picks, for each fitting instance, the family symbol that the selected pipe type's routing
 * preferences give for that fitting's kind and size. GetConvertToSymbol reads the family's part
 * type, and GetFamilyPartType turns it into a routing-preference rule group. GetFamilyToChange
 * then walks that group's rules in order against the size from GetInstanceDiameter. That size is
 * the largest connector diameter, optionally replaced through the diameter map, in millimetres.
 * Results that differ from the instance's current symbol are cached per source symbol, so later
 * instances of that symbol skip the rule search.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Linq;
using System.Collections.Generic;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;

namespace LantaNix.PipeTypeChange.Logic
{
    /// <summary>
    /// Holds the document, target pipe type and diameter map given at construction, plus the
    /// conversion cache. One finder serves one pipe type, since cached results are not keyed by
    /// type.
    /// </summary>
    public class FamilySymbolFinder
    {
        public Document ActiveDoc { get; set; }
        public Autodesk.Revit.DB.Plumbing.PipeType SelectedPipeType { get; set; }
        public Dictionary<double, double> PipesDiametersFromTo { get; private set; }

        /// <summary>
        /// Reads the shared log through Context.Current on every access, so a current context must
        /// be set before any method here runs.
        /// </summary>
        private LogFile Log { get { return Context.Current.LogFile; } }

        #region converting
        // dictionary containging converting "from" - "to" FamilySymbols for quicker lookup
        // filled when getting symbol form a conversion while "switching" pipe type
        private Dictionary<FamilySymbol, FamilySymbol> _convertFamSymFromToTable = new Dictionary<FamilySymbol, FamilySymbol>();
        #endregion

        /// <summary>
        /// The diameter map is keyed by the old connector diameter in internal units and gives the
        /// diameter to size against under the new type.
        /// </summary>
        public FamilySymbolFinder(Document activeDoc, PipeType selectedPipeType, Dictionary<double, double> pipedianeterFromTo)
        {
            this.ActiveDoc = activeDoc;
            this.SelectedPipeType = selectedPipeType;
            PipesDiametersFromTo = pipedianeterFromTo;
        }

        /// <summary>
        /// Gets family to convert instance's symbol to
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="partType"></param>
        /// <returns></returns>
        public FamilySymbol GetConvertToSymbol(FamilyInstance instance, out PartType partType)
        {
            Log.AppendLine("Getting symbol to convert from - " + instance.Symbol.FamilyName);

            var convertFrom = instance.Symbol;
            partType = PartType.Undefined;

            //look for family in the lookup table
            if (_convertFamSymFromToTable.ContainsKey(convertFrom))
            {
                // A cache hit returns before the part type parameter is read, so partType keeps
                // its Undefined value on this path.
                return _convertFamSymFromToTable[convertFrom];
            }

            // Families without the part type parameter fall through with a null result and are
            // logged as unconvertible.
            var familyPartParameter = instance.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE);

            FamilySymbol familyToChange = null;

            if (familyPartParameter != null)
            {
                partType = (PartType)familyPartParameter.AsInteger();
                RoutingPreferenceRuleGroupType ruleGroupType = GetFamilyPartType(partType, SelectedPipeType);
                familyToChange = GetFamilyToChange(ruleGroupType, this.SelectedPipeType, instance, PipesDiametersFromTo);
                // Only a real change is cached; a result equal to the current symbol is worked out
                // again for each instance. Add cannot meet a duplicate key because a cached key
                // returns above.
                if (familyToChange != null && instance.Symbol.Id != familyToChange.Id)
                {
                    _convertFamSymFromToTable.Add(convertFrom, familyToChange);
                }
            }

            if (familyToChange != null)
            {
                Log.AppendLine(instance.Symbol.FamilyName + " to " + familyToChange.FamilyName);
            }
            else
            {
               Log.AppendLine(instance.Symbol.FamilyName + " can't find symbol to convert");
            }

            // Null means there is no conversion: the family lacks the parameter, the part type has
            // no rule group, or the matched rule's part is not a FamilySymbol.
            return familyToChange;
        }

        /// <summary>
        /// Gets actual part type 
        /// </summary>
        /// <param name="partType"></param>
        /// <returns></returns>
        private RoutingPreferenceRuleGroupType GetFamilyPartType(PartType partType, PipeType selectedPipeType)
        {
            Log.AppendLine("Getting part type");
            RoutingPreferenceRuleGroupType partGroupType = RoutingPreferenceRuleGroupType.Undefined;

            // Only these seven fitting kinds map to a rule group; taps, offsets and any other part
            // type stay Undefined, which GetFamilyToChange answers with null.
            switch (partType)
            {
                case PartType.Elbow:
                    partGroupType = RoutingPreferenceRuleGroupType.Elbows;
                    break;
                case PartType.Tee:
                    partGroupType = RoutingPreferenceRuleGroupType.Junctions;
                    break;
                case PartType.Transition:
                    partGroupType = RoutingPreferenceRuleGroupType.Transitions;
                    break;
                case PartType.Cross:
                    partGroupType = RoutingPreferenceRuleGroupType.Crosses;
                    break;
                case PartType.Cap:
                    partGroupType = RoutingPreferenceRuleGroupType.Caps;
                    break;
                case PartType.Union:
                    partGroupType = RoutingPreferenceRuleGroupType.Unions;
                    break;
                case PartType.PipeMechanicalCoupling:
                    partGroupType = RoutingPreferenceRuleGroupType.MechanicalJoints;
                    break;
                case PartType.TapPerpendicular:
                case PartType.TapAdjustable:
                case PartType.Offset:
                    break;
                default:
                    break;
            }

            return partGroupType;
        }

        /// <summary>
        /// Gets family symbol to change the instance to
        /// </summary>
        /// <param name="ruleGroupType"></param>
        /// <param name="selectedPipeType"></param>
        /// <returns></returns>
        private FamilySymbol GetFamilyToChange(RoutingPreferenceRuleGroupType ruleGroupType, PipeType selectedPipeType, FamilyInstance instance, Dictionary<double, double> pipesDiametersFromTo)
        {
            // An Undefined group has no rules to search, so there is nothing to convert to.
            if (ruleGroupType == RoutingPreferenceRuleGroupType.Undefined)
            {
                return null;
            }

            double? instanceDiameter = GetInstanceDiameter(instance, pipesDiametersFromTo);

            // Starting from the current symbol means an instance whose size fits no rule keeps its
            // own symbol rather than getting null.
            var familyToChange = instance.Symbol;

            var routingPreferenceManager = selectedPipeType.RoutingPreferenceManager;

            int numberOfRules = routingPreferenceManager.GetNumberOfRules(ruleGroupType);

            // Rules are tried in the manager's order and the first match wins, so rule order in
            // the pipe type decides between overlapping ranges.
            for (int ruleIndex = 0; ruleIndex < numberOfRules; ruleIndex++)
            {
                var rule = routingPreferenceManager.GetRule(ruleGroupType, ruleIndex);

                if (familyToChange != null)
                {
                    // Only the first criterion of each rule is read and treated as the primary
                    // size range. Its bounds are converted to millimetres to compare with the
                    // instance diameter, which GetInstanceDiameter also returns in millimetres.
                    var primarySize = rule.GetCriterion(0) as PrimarySizeCriterion;

                    //IN METRIC
                    double currentRoutingPrefRangeMin = UnitConversionUtils.ConvertFromInternalUnits(primarySize.MinimumSize, BelvodorUnit.Millimeters);
                    double currentRoutingPrefRangeMax = UnitConversionUtils.ConvertFromInternalUnits(primarySize.MaximumSize, BelvodorUnit.Millimeters);
                    //

                    //in ALL Range
                    // example : 32-40 covering all - matching all
                    if (primarySize == PrimarySizeCriterion.All())
                    {
                        familyToChange = this.ActiveDoc.GetElement(rule.MEPPartId) as FamilySymbol;
                        break;
                    }

                    else if (instanceDiameter >= currentRoutingPrefRangeMin && instanceDiameter <= currentRoutingPrefRangeMax)
                    {
                        // Bounds are inclusive. With a 50.8 mm diameter, a 40–50 mm rule fails and
                        // a 50–65 mm rule matches.
                        familyToChange = this.ActiveDoc.GetElement(rule.MEPPartId) as FamilySymbol;
                        break;
                    }

                }
            }


            return familyToChange;
        }



        /// <summary>
        /// Public so callers can size an instance the same way the rule search does. It always
        /// returns a value, in millimetres.
        /// </summary>
        public double? GetInstanceDiameter(FamilyInstance instance, Dictionary<double, double> pipesDiametersFromTo)
        {
            Log.AppendLine($"Getting instance diameter for  {instance.Id}");
            var instanceFamilyName = instance.Symbol.FamilyName;
            var instanceId = instance.Id;

            var connectorManager = instance.MEPModel.ConnectorManager;
            // Null connectors are dropped, and DefaultIfEmpty(null) gives Max a null when there
            // are none. A null ConnectorManager also yields null.
            double? maxConnDiam = connectorManager?.Connectors.Cast<Connector>()
                .Where(x => x is not null)
                .Select(x => (double?)x.Radius)
                .DefaultIfEmpty(null)
                .Max();

            // Without connectors the diameter stays 0. It can still hit a 0 key in the map, and
            // otherwise comes out as 0 mm, which only a rule whose range includes 0 or the All
            // range can match.
            double instanceConnectorDiameter = 0;
            if (maxConnDiam.HasValue)
            {
                // Uses the largest connector radius doubled to a diameter, in internal feet like
                // the map's keys.
                instanceConnectorDiameter = maxConnDiam.Value * 2;
            }

            Log.AppendLine($"InstanceConnectorDiameter- {instanceConnectorDiameter}");

            // The lookup is an exact match on a double, so a diameter that differs only by
            // rounding from a map key keeps its own value. The result is given in millimetres,
            // like the rule ranges it is compared with.
            if (pipesDiametersFromTo.TryGetValue(instanceConnectorDiameter, out double mappedDiameter))
            {
                // The mapped value replaces the raw one and is then converted the same way, so the
                // map's values are also internal-unit diameters.
                instanceConnectorDiameter = mappedDiameter;
            }
            // Example: a largest radius of 1/12 ft gives 1/6 ft, which with no map entry becomes
            // 50.8 mm.
            var instanceNormalRadius = UnitConversionUtils.ConvertFromInternalUnits(instanceConnectorDiameter, BelvodorUnit.Millimeters);

            return instanceNormalRadius;
        }

    }
}

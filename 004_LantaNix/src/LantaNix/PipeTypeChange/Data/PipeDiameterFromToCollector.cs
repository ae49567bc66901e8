/*
 * Builds a map from pipe diameters to nominal diameters of a chosen pipe type. Each nominal size
 * of the type's segments first maps to itself. Diameters of the selected pipes and of the selected
 * families' connectors that are not nominal are then mapped to a nearby nominal size, either the
 * one below or the one above, as LowerDiameterPriority decides. CollectPipesDiametersFromTo clears
 * and rebuilds the map on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.ErrorManagement;

namespace LantaNix.PipeTypeChange.Data
{
    public class PipeDiameterFromToCollector
    {
        private Document ActiveDoc { get; }
        /// <summary>
        /// Keys are source diameters and values the nominal diameter each becomes; every key is
        /// added once.
        /// </summary>
        private Dictionary<double, double> PipesDiametersFromTo { get; set; } = [];
        public IEnumerable<ElementId> SelectedCurves { get; }
        public IEnumerable<ElementId> SelectedFamilies { get; }
        public PipeType SelectedPipeType { get; }
        public bool LowerDiameterPriority { get; set; }

        public PipeDiameterFromToCollector(Document activeDoc, IEnumerable<ElementId> selectedCurves, IEnumerable<ElementId> selectedFamilies, PipeType selectedPipeType, bool lowerDiameterPriority)
        {
            ActiveDoc = activeDoc;
            SelectedCurves = selectedCurves;
            SelectedFamilies = selectedFamilies;
            SelectedPipeType = selectedPipeType;
            LowerDiameterPriority = lowerDiameterPriority;
        }

        public Dictionary<double, double> CollectPipesDiametersFromTo()
        {
            PipesDiametersFromTo = [];
            //retrieve values from pipetype
            List<double> nominalDiams = CollectNominalDiamsFromSegments();
            foreach (double nominalDiam in nominalDiams)
            {
                PipesDiametersFromTo.Add(nominalDiam, nominalDiam);
            }
            //collect from curves
            SearchCurvesFromToDiameters(nominalDiams);
            //collect from families
            SearchFamiliesFromToDiameters(nominalDiams, SelectedFamilies);
            return PipesDiametersFromTo;
        }
        /// <summary>
        /// Gathers nominal diameters from every segment rule of the pipe type's routing
        /// preferences, keeping only sizes flagged UsedInSizeLists and dropping repeats, in
        /// first-seen order.
        /// </summary>
        private List<double> CollectNominalDiamsFromSegments()
        {
            List<double> diams = [];
            int numberOfClassifications = SelectedPipeType.RoutingPreferenceManager.GetNumberOfRules(RoutingPreferenceRuleGroupType.Segments);
            for (int i = 0; i < numberOfClassifications; i++)
            {
                RoutingPreferenceRule routingPreferenceRule = SelectedPipeType.RoutingPreferenceManager.GetRule(RoutingPreferenceRuleGroupType.Segments, i);
                foreach (double nominalDiameter in ((ActiveDoc.GetElement(routingPreferenceRule.MEPPartId) as PipeSegment).GetSizes().Where(x => x.UsedInSizeLists)).Select(x => x.NominalDiameter))
                {
                    if (!diams.Contains(nominalDiameter)) diams.Add(nominalDiameter);
                }
            }
            return diams;
        }
        private void SearchFamiliesFromToDiameters(IEnumerable<double> nominalDiams, IEnumerable<ElementId> selectedFamilies)
        {
            foreach (ElementId id in selectedFamilies)
            {
                IEnumerable<Connector> connectors = ((ActiveDoc.GetElement(id) as FamilyInstance).MEPModel.ConnectorManager)?.Connectors.Cast<Connector>().Where(x => x != null);
                foreach (Connector connector in connectors)
                {
                    // The connector radius is doubled; zero results are skipped, as are diameters
                    // that are already mapped or exactly nominal.
                    double diameter = connector.Radius * 2;
                    if (!PipesDiametersFromTo.ContainsKey(diameter) && !nominalDiams.Contains(diameter) && diameter != 0)
                    {
                        VeryfiDiameterCandicate(nominalDiams, diameter);
                    }
                }
            }
        }
        private void SearchCurvesFromToDiameters(IEnumerable<double> nominalDiams)
        {
            foreach (ElementId id in SelectedCurves)
            {
                // Ids that are not pipes are ignored; the nominal test here is exact, so a
                // diameter off by rounding goes on to the tolerance match.
                if (ActiveDoc.GetElement(id) is Pipe pipe && !nominalDiams.Contains(pipe.Diameter))
                {
                    VeryfiDiameterCandicate(nominalDiams, pipe.Diameter);
                }
            }
        }
        /// <summary>
        /// Makes three lookups: a nominal within 0.000001 of the diameter, the smallest nominal
        /// above it and the largest nominal below it. A default of 0 means not found, so a nominal
        /// size of 0 counts as absent. With nominals 0.1, 0.15 and 0.2 and diameter 0.12, there is
        /// no near match, the size above is 0.15 and the size below is 0.1.
        /// </summary>
        private void VeryfiDiameterCandicate(IEnumerable<double> nominalDiams, double diameter)
        {
            if (!PipesDiametersFromTo.ContainsKey(diameter))
            {
                double zeroval = 0;
                double smallerNominalDimeter = nominalDiams.OrderBy(q => q).FirstOrDefault(q => Math.Abs(q - diameter) < 0.000001);
                double smallestDiameter = nominalDiams.OrderBy(q => q).FirstOrDefault(q => q > diameter);
                double largestDiameter = nominalDiams.OrderByDescending(q => q).FirstOrDefault(q => q < diameter);
                // With lower priority the size below wins and the size above is the fallback, so
                // 0.12 maps to 0.1. A diameter of 0.25 has only 0.2 below it, so both branches
                // give 0.2. An empty nominal list adds nothing.
                if (LowerDiameterPriority)
                {
                    if (smallerNominalDimeter != zeroval)
                    {
                        PipesDiametersFromTo.Add(diameter, smallerNominalDimeter);
                    }
                    else if (largestDiameter != zeroval)
                    {
                        PipesDiametersFromTo.Add(diameter, largestDiameter);
                    }
                    else if (smallestDiameter != zeroval)
                    {
                        PipesDiametersFromTo.Add(diameter, smallestDiameter);
                    }
                }
                else
                {
                    // Otherwise the size above wins, falling back to the size below, so 0.12 maps
                    // to 0.15.
                    if (smallerNominalDimeter != zeroval)
                    {
                        PipesDiametersFromTo.Add(diameter, smallerNominalDimeter);
                    }
                    else if (smallestDiameter != zeroval)
                    {
                        PipesDiametersFromTo.Add(diameter, smallestDiameter);
                    }
                    else if (largestDiameter != zeroval)
                    {
                        PipesDiametersFromTo.Add(diameter, largestDiameter);
                    }
                }
            }
        }
    }
}

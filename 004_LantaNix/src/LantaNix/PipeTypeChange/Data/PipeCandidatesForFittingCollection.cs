/*
 * Finds groups of pipes whose nearby ends could be joined by a fitting: pairs for bends and
 * transitions, and triples for tees. The constructor runs the whole search, so the three candidate
 * lists are filled when construction returns. Each curve is tried against every other curve. The
 * closest endpoints between them are gated by a distance scaled from the larger diameter, and the
 * connector directions at those ends then decide the fitting kind. Each accepted group is logged
 * and stored as pipe ids together with the connectors a fitting would join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.ErrorManagement;
using LantaNix.PipeTypeChange.Translations;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;

namespace LantaNix.PipeTypeChange.Data
{
    internal class PipeCandidatesForFittingCollection
    {
        private LogFile Log => Context.Current.LogFile;
        internal Document ActiveDoc { get; set; }
        public List<IfcCurveInfo> IfcCurveInfos { get; set; }
        /// <summary>
        /// Each entry holds three pipe ids and the connectors in the order returned by
        /// ConnectionUtils.GetTeeConnectorsInOrder.
        /// </summary>
        public List<PipeCandidatesForFittings> PipeCandidatesForTee { get; set; } = new();
        public List<PipeCandidatesForFittings> PipeCandidatesForBend { get; set; } = new();
        public List<PipeCandidatesForFittings> PipeCandidatesForTransition { get; set; } = new();
        private IProgressDialogAbort ProgressWindow { get; set; }
        /// <summary>
        /// Tee limit: the chosen endpoints may lie at most twice the largest diameter apart, e.g.
        /// 0.4 for diameters 0.1 and 0.2.
        /// </summary>
        private const double threeConsDictanceFactor = 2;
        /// <summary>
        /// Bend and transition limit: 1.5 times the larger of the two diameters, e.g. 0.3 for
        /// diameters 0.1 and 0.2.
        /// </summary>
        private const double twoConsFittingDistanceFactor = 1.5;

        public PipeCandidatesForFittingCollection(Document activeDoc, List<IfcCurveInfo> ifcCurveGeometryInfos, IProgressDialogAbort progressWindow)
        {
            ActiveDoc = activeDoc;
            IfcCurveInfos = ifcCurveGeometryInfos;
            ProgressWindow = progressWindow;
            // The search runs inside the constructor, so ProgressWindow and IfcCurveInfos must
            // already be set when this line runs.
            VeryfiCandidates();
        }

        #region VerifyCandidates
        /// <summary>
        /// Every ordered pair is visited for tees; a bend or transition is checked for one ordering
        /// of each pair only, so it is recorded once.
        /// </summary>
        private void VeryfiCandidates()
        {
            int h = 0;
            foreach (IfcCurveInfo curveInfo0 in IfcCurveInfos)
            {
                // h++ is read before it increments, so the text shows the curves already done (0/N
                // on the first pass) while the numeric progress gets the incremented value (1).
                ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.RetrievingData + h++.ToString() + "/" + IfcCurveInfos.Count.ToString(), h, IfcCurveInfos.Count);
                // Curves are told apart by CreatedCurveId, so a curve is never paired with itself.
                foreach (IfcCurveInfo curveInfo1 in IfcCurveInfos.Where(x => x.CreatedCurveId != curveInfo0.CreatedCurveId))
                {
                    // The nearest endpoint pair is computed once and shared by the bend,
                    // transition and tee checks.
                    IEnumerable<XYZ> closestPoints2 = GetClosestPoints(curveInfo0, curveInfo1);
                    // The id order picks one of the two orderings, e.g. ids 5 and 9 are checked as
                    // (5, 9) but not as (9, 5).
                    if (curveInfo0.CreatedCurveId.Value < curveInfo1.CreatedCurveId.Value)
                        Check2ConsFittings(curveInfo0, curveInfo1, closestPoints2);
                    Check3ConsFittings(curveInfo0, curveInfo1, closestPoints2);
                } 
            }
        }

        /// <summary>
        /// Tests one pair for a bend or a transition; both need the nearest endpoints no farther
        /// apart than twoConsFittingDistanceFactor times the larger diameter.
        /// </summary>
        private void Check2ConsFittings(IfcCurveInfo curveInfo0, IfcCurveInfo curveInfo1, IEnumerable<XYZ> closestPoints2)
        {
            double divider = twoConsFittingDistanceFactor * Math.Max(curveInfo0.Diameter, curveInfo1.Diameter);
            if (IsDistanceAcceptable(closestPoints2, divider))
            {
                IEnumerable<ElementId> listOfCandidates = new List<ElementId>() { curveInfo0.CreatedCurveId, curveInfo1.CreatedCurveId };
                // The directions are the BasisZ axes of the two nearest connectors of the created
                // pipes, and the same axes feed both the bend test and the transition test.
                IEnumerable<XYZ> directions = ConnectionUtils.GetClosestConnectors(ActiveDoc.GetElement(curveInfo0.CreatedCurveId) as Pipe, ActiveDoc.GetElement(curveInfo1.CreatedCurveId) as Pipe).Select(x => x.CoordinateSystem.BasisZ);
                // Ends facing each other head on have axes 180 degrees apart, a deviation of 0,
                // which counts as straight and gives no bend; a right-angle corner deviates by 90
                // and is accepted.
                if (IsBendAngleAcceptable(directions))
                {
                    Log.AppendLine("Bend Candidates Accepted");
                    Log.AppendLine(string.Join(",", listOfCandidates.Select(x => x.Value.ToString())) ?? "");
                    Pipe pipe0 = ActiveDoc.GetElement(curveInfo0.CreatedCurveId) as Pipe;
                    Pipe pipe1 = ActiveDoc.GetElement(curveInfo1.CreatedCurveId) as Pipe;
                    // The connectors are looked up again here and stored with the ids, so each
                    // candidate carries the exact ends to join.
                    Connector[] closestConnectors = ConnectionUtils.GetClosestConnectors(pipe0, pipe1);
                    PipeCandidatesForFittings pipeCandidatesForBend = new PipeCandidatesForFittings(listOfCandidates, closestConnectors);
                    PipeCandidatesForBend.Add(pipeCandidatesForBend);
                }
                // Only straight pairs whose diameters differ count as transitions; a pair can be
                // both a bend and a transition only if both tests pass, which the angle rules
                // exclude.
                if (IsTransitionnAgleAcceptable(directions) && curveInfo0.Diameter != curveInfo1.Diameter)
                {
                    Log.AppendLine("Transition Candidates Accepted");
                    Log.AppendLine(string.Join(",", listOfCandidates.Select(x => x.Value.ToString())) ?? "");
                    Pipe pipe0 = ActiveDoc.GetElement(curveInfo0.CreatedCurveId) as Pipe;
                    Pipe pipe1 = ActiveDoc.GetElement(curveInfo1.CreatedCurveId) as Pipe;
                    Connector[] closestConnectors = ConnectionUtils.GetClosestConnectors(pipe0, pipe1);
                    PipeCandidatesForFittings pipeCandidatesForTransition = new PipeCandidatesForFittings(listOfCandidates, closestConnectors);
                    PipeCandidatesForTransition.Add(pipeCandidatesForTransition);
                }
            }
        }
        /// <summary>
        /// Tests the pair against each further curve for a tee. The pair's endpoints are gated
        /// first at twice the pair's larger diameter, then the three chosen endpoints at twice the
        /// largest of all three diameters.
        /// </summary>
        private void Check3ConsFittings(IfcCurveInfo curveInfo0, IfcCurveInfo curveInfo1, IEnumerable<XYZ> closestPoints2)
        {
            foreach (IfcCurveInfo curveInfo2 in IfcCurveInfos.Where(x => x.CreatedCurveId != curveInfo1.CreatedCurveId))
            {
                // This limit does not depend on curveInfo2, so the pair test gives the same answer
                // on every pass of the loop.
                double divider = threeConsDictanceFactor * Math.Max(curveInfo0.Diameter, curveInfo1.Diameter);
                if (IsDistanceAcceptable(closestPoints2, divider))
                {
                    // Returns the pair's nearest endpoints plus the curveInfo2 endpoint nearest
                    // the first of them.
                    IEnumerable<XYZ> closestPoints3 = GetClosestPoints(curveInfo0, curveInfo1, curveInfo2);
                    divider = threeConsDictanceFactor * Math.Max(curveInfo0.Diameter, Math.Max(curveInfo1.Diameter, curveInfo2.Diameter));
                    if (IsDistanceAcceptable(closestPoints3, divider))
                    {
                        Pipe pipe0 = ActiveDoc.GetElement(curveInfo0.CreatedCurveId) as Pipe;
                        Pipe pipe1 = ActiveDoc.GetElement(curveInfo1.CreatedCurveId) as Pipe;
                        Pipe pipe2 = ActiveDoc.GetElement(curveInfo2.CreatedCurveId) as Pipe;
                        // GetTeeConnectorsInOrder may return null, which rejects the triple;
                        // otherwise AreTeeAnglesAcceptable reads its order as two opposite ends
                        // first and the branch third.
                        Connector[] listConsInOrder = ConnectionUtils.GetTeeConnectorsInOrder(ConnectionUtils.GetClosestConnectors(pipe0, pipe1, pipe2).ToList());
                        if (listConsInOrder != null && AreTeeAnglesAcceptable(listConsInOrder.ToList()))
                        {
                            IEnumerable<ElementId> listOfCandidates = new List<ElementId>() { pipe0.Id, pipe1.Id, pipe2.Id };
                            // The same three pipes found from another ordered pair are one tee.
                            if (PipeCandidatesForTee.Where(x => x.PipesToBuildIds.OrderBy(id => id).SequenceEqual(listOfCandidates.OrderBy(id => id))).Count() <= 0)
                            {
                                Log.AppendLine("Tee Candidates Accepted");
                                Log.AppendLine(string.Join(",", listOfCandidates.Select(x => x.Value.ToString())) ?? "");
                                PipeCandidatesForFittings pipeCandidatesForTee = new PipeCandidatesForFittings(listOfCandidates, listConsInOrder);
                                PipeCandidatesForTee.Add(pipeCandidatesForTee);
                            }
                        }
                    }
                } 
            }
        }
        #endregion
        #region Geomtery
        /// <summary>
        /// Returns false as soon as the first and last points of any permutation from
        /// GetPermutations(2) lie farther apart than distanceValidated; a distance equal to the
        /// limit still passes.
        /// </summary>
        private bool IsDistanceAcceptable(IEnumerable<XYZ> closestPoints, double distanceValidated)
        {
            IEnumerable<IEnumerable<XYZ>> pointsPermutations = closestPoints.GetPermutations(2);
            foreach (IEnumerable<XYZ> pointsPermutation in pointsPermutations)
            {
                if (pointsPermutation.First().DistanceTo(pointsPermutation.Last()) > distanceValidated)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Connectors 0 and 1 must deviate from exactly opposite by at most 1 degree, forming a
        /// straight run. Connector 2's deviation from opposite to connector 0 must fall within 42
        /// to 48, 87 to 93 or 132 to 138 degrees. For example, a perpendicular branch has axes 90
        /// degrees apart, giving |90 − 180| = 90, and passes.
        /// </summary>
        private bool AreTeeAnglesAcceptable(List<Connector> consInOrder)
        {
            if (consInOrder == null) return false;
            double angle0_1 = UnitConversionUtils.ConvertFromInternalUnits(Math.Abs(consInOrder[0].CoordinateSystem.BasisZ.AngleTo(consInOrder[1].CoordinateSystem.BasisZ) - Math.PI), BelvodorUnit.Degrees);
            if (angle0_1 > 1) return false;
            double angle0_2 = UnitConversionUtils.ConvertFromInternalUnits(Math.Abs(consInOrder[0].CoordinateSystem.BasisZ.AngleTo(consInOrder[2].CoordinateSystem.BasisZ) - Math.PI), BelvodorUnit.Degrees);
            if (!((angle0_2 >= 42 && angle0_2 <= 48) || (angle0_2 >= 87 && angle0_2 <= 93) || (angle0_2 >= 132 && angle0_2 <= 138))) return false;
            return true;
        }
        /// <summary>
        /// Works on the outward directions of the two nearest pipe ends; under 5 degrees from
        /// opposite counts as straight and is no bend.
        /// </summary>
        private bool IsBendAngleAcceptable(IEnumerable<XYZ> directions)
        {
            // AngleTo yields 0 to pi radians, so |angle − pi| is the deviation from exactly
            // opposite; axes 170 degrees apart give 10 and count as a bend.
            double angle = UnitConversionUtils.ConvertFromInternalUnits(Math.Abs(directions.First().AngleTo(directions.Last()) - Math.PI), BelvodorUnit.Degrees);
            if (angle < 5) return false;
            return true;
        }
        /// <summary>
        /// Under 5 degrees from opposite counts as straight, as for bends.
        /// </summary>
        private bool IsTransitionnAgleAcceptable(IEnumerable<XYZ> directions)
        {
            // Axes 177 degrees apart give a deviation of 3 and count as straight.
            double angle = UnitConversionUtils.ConvertFromInternalUnits(Math.Abs(directions.First().AngleTo(directions.Last()) - Math.PI), BelvodorUnit.Degrees);
            if (angle < 5)
            {
                return true;
            }
            return false;
        }

        #endregion
        #region IfcCurveGeometry
        /// <summary>
        /// Tries all four endpoint pairings between the two curves and returns the closest as a
        /// two-point array. For example, ends (0,0,0),(10,0,0) and (10.1,0,0),(20,0,0) give the
        /// pair 0.1 apart.
        /// </summary>
        private static IEnumerable<XYZ> GetClosestPoints(IfcCurveInfo ifcCurveInfo1, IfcCurveInfo ifcCurveInfo2)
        {
            List<XYZ> points0 = new List<XYZ>();
            points0.Add(ifcCurveInfo1.FarthestCenterPoints.Item1);
            points0.Add(ifcCurveInfo1.FarthestCenterPoints.Item2);
            IEnumerable<XYZ> points1 = new List<XYZ>() { ifcCurveInfo2.FarthestCenterPoints.Item1, ifcCurveInfo2.FarthestCenterPoints.Item2 };
            Dictionary<XYZ[], double> dict = [];
            foreach (XYZ point0 in points0)
            {
                foreach (XYZ point1 in points1)
                {
                    // Each key is a new array, so equal points in different pairings never collide
                    // as dictionary keys.
                    dict.Add(new XYZ[] { point0, point1 }, point0.DistanceTo(point1));
                }
            }
            var minDistance= dict.OrderBy(x => x.Value).FirstOrDefault();
            return minDistance.Key;
        }
        /// <summary>
        /// Starts like the two-curve version, then fills the third slot with the ifcCurveInfo3
        /// endpoint nearest the first curve's chosen point, not the second curve's.
        /// </summary>
        public static IEnumerable<XYZ> GetClosestPoints(IfcCurveInfo ifcCurveInfo1, IfcCurveInfo ifcCurveInfo2, IfcCurveInfo ifcCurveInfo3)
        {
            List<XYZ> points0 = new List<XYZ>();
            points0.Add(ifcCurveInfo1.FarthestCenterPoints.Item1);
            points0.Add(ifcCurveInfo1.FarthestCenterPoints.Item2);
            IEnumerable<XYZ> points1 = new List<XYZ>() { ifcCurveInfo2.FarthestCenterPoints.Item1, ifcCurveInfo2.FarthestCenterPoints.Item2 };
            IEnumerable<XYZ> points2 = new List<XYZ>() { ifcCurveInfo3.FarthestCenterPoints.Item1, ifcCurveInfo3.FarthestCenterPoints.Item2 };
            Dictionary<XYZ[], double> dict = [];
            foreach (XYZ point0 in points0)
            {
                foreach (XYZ point1 in points1)
                {
                    // The null slot is a placeholder for the third point written below; each entry
                    // owns its array, so that write changes only the returned one.
                    dict.Add(new XYZ[] { point0, point1, null }, point0.DistanceTo(point1));
                }
            }
            if (dict.OrderBy(x => x.Value).FirstOrDefault().Key == null)
                return null;
            XYZ[] closestPoints = dict.OrderBy(x => x.Value).FirstOrDefault().Key;
            var closetsPoint2 =	points2.OrderBy(x => x.DistanceTo(closestPoints[0])).First();
            closestPoints[2] = closetsPoint2;
            return closestPoints;
        }
        #endregion
    }

    /// <summary>
    /// Holds one accepted group: the ids of the pipes and the connectors a fitting would join, in
    /// the order the finder passed them.
    /// </summary>
    internal class PipeCandidatesForFittings
    {
        public IEnumerable<ElementId> PipesToBuildIds { get; set; }
        public IEnumerable<Connector> Connectors { get; set; }

        public PipeCandidatesForFittings(IEnumerable<ElementId> pipesToBuildIds, IEnumerable<Connector> connectors)
        {
            PipesToBuildIds = pipesToBuildIds;
            Connectors = connectors;
        }
    }

}

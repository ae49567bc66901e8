/*
 * Turns line and polyline geometry from chosen layers of an imported CAD drawing into Revit pipes,
 * ducts or conduits, then joins them with elbows and tees. DrawInstallationFromCadGeometry runs
 * every stage inside one transaction group. First it gathers straight segments into CadCandidates.
 * It then creates a curve per segment and records each new curve's open connectors in
 * AllPipesConnectors. Next it pairs connectors from two curves at one point into bend joints.
 * Finally it finds crossings of two curves, merges them per point, splits one curve at each
 * crossing so three meet, and places tees. Each stage logs counts and updates ProgressWindow,
 * which is opened before any stage runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using LantaNix.ErrorManagement;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.Translations;
using LantaNix.Utilities;
using Transform = Autodesk.Revit.DB.Transform;
using LantaNix.Utilities.Exceptions;
using LantaNix.Utilities.GUI;

namespace LantaNix.PipeTypeChange.Logic
{

    /// <summary>
    /// Holds the state handed from stage to stage of one conversion; the candidate, curve and
    /// connector lists are only ever appended to in this class.
    /// </summary>
    public class CadToRvtProcess
    {

        public Document ActiveDoc { get; set; }
        public ImportInstance Dwg { get; set; }
        /// <summary>
        /// Every curve created from a candidate, in creation order; the tee stage tests each of
        /// them against the curves behind the recorded connectors.
        /// </summary>
        public List<MEPCurve> CreatedMepCurves { get; set; } = new List<MEPCurve>();
        public List<GeometryObject> AllDwgGeoObjs { get; set; }
        /// <summary>
        /// Connectors that were open on each new curve right after it was created; both the bend
        /// search and the tee search scan this list.
        /// </summary>
        List<Connector> AllPipesConnectors { get; set; } = new List<Connector>();
        private LogFile Log { get { return Context.Current.LogFile; } }
        IProgressDialogAbort ProgressWindow { get; set; }
        /// <summary>
        /// Replaced as a whole in CreateTees with the merged and split intersections, so it holds
        /// only the entries that the tee stage will place.
        /// </summary>
        public HashSet<MEPCurvesIntersection> TeePipesIntersections { get; set; } = new HashSet<MEPCurvesIntersection>();
        /// <summary>
        /// Filled by CollectBendPipesIntersections with pairs of curves whose ends touch.
        /// </summary>
        public HashSet<MEPCurvesIntersection> BendPipesIntersections { get; set; } = new HashSet<MEPCurvesIntersection>();


        /// <summary>
        /// Points from allDwgGeoObjs are later mapped through the import's total transform, so the
        /// objects are expected in the drawing's own coordinates.
        /// </summary>
        public CadToRvtProcess(Document activeDoc, ImportInstance dwg, List<GeometryObject> allDwgGeoObjs)
        {
            ActiveDoc = activeDoc;
            Dwg = dwg;
            AllDwgGeoObjs = allDwgGeoObjs;
        }

        /// <summary>
        /// Each entry is one straight segment, already in model coordinates, that becomes at most
        /// one MEP curve.
        /// </summary>
        public List<CadCandidateToConversion> CadCandidates = new List<CadCandidateToConversion>();

        /// <summary>
        /// Returns Succeeded, or Cancelled when the user declines the large-drawing prompt; any
        /// other exception leaves the method, and the transaction group is disposed without being
        /// assimilated.
        /// </summary>
        public Result DrawInstallationFromCadGeometry(SelectedMepCurveItemCadToRvt selPipeItem, List<Category> selLayers)
        {
            var conversionResult = Result.Succeeded;
            try
            {

                using (var tg = new TransactionGroup(ActiveDoc, "Change Type - CAD Layer"))
                {
                    tg.Start();

                    ProgressWindow = ProgWindowWrapper.DisplayProgWindow(PipeTypeChangeDict.Running, true);

                    //Collect Candidates
                    var geoTransform = Dwg.GetTotalTransform();

                    CollectCandidatesFromCadLayers(selLayers, geoTransform);

                    // Above 5000 segments the user is asked whether to go on; declining throws,
                    // and nothing created so far survives because the group is never assimilated.
                    if (CadCandidates.Count > 5000)
                    {
                        if (IsProgramCanceled())
                        {
                            throw new ProcessAbortedByUserException();
                        }
                    }

                    // Curves are committed in their own transaction before the joint searches,
                    // which read their connectors and locations.
                    DrawMepCurves(selPipeItem);

                    // Elbows go first, on end-to-end pairs taken from the connectors recorded at
                    // creation; the tee stage that follows splits curves and adds new elements.
                    CreateBends();

                    CreateTees();

                    ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.Regenerating);

                    // Merges the inner transactions into a single undoable step.
                    tg.Assimilate();
                }

                ProgressWindow.Close();
            }
            catch (ProcessAbortedByUserException)
            {
                ProgressWindow?.Close();
                conversionResult = Result.Cancelled;
            }

            return conversionResult;
        }

        /// <summary>
        /// Returns true when the user picks No or dismisses the dialog, which AllowCancellation
        /// allows and which reports Cancel.
        /// </summary>
        private static bool IsProgramCanceled()
        {
            // Create a Task Dialog
            var td = new TaskDialog(PipeTypeChangeDict.BySelection);
            td.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
            td.MainContent = PipeTypeChangeDict.SelectedLayerSContainsThousandsOfObjectsWeSuggestYou + Environment.NewLine + " \t - " + PipeTypeChangeDict.IfPossiblePleaseSimplifyYourDrawing + Environment.NewLine + PipeTypeChangeDict.MakeItPartially + Environment.NewLine + PipeTypeChangeDict.UseBySelectionButton + Environment.NewLine + Environment.NewLine + PipeTypeChangeDict.OtherwiseConversionWillTakeSomeTime + Environment.NewLine + Environment.NewLine + PipeTypeChangeDict.DoYouWantToContinue;
            td.AllowCancellation = true;
            td.CommonButtons = TaskDialogCommonButtons.No | TaskDialogCommonButtons.Yes;
            var res = td.Show();

            if (res == TaskDialogResult.No || res == TaskDialogResult.Cancel)
            {
                return true;
            }

            return false;
        }

        private void DrawMepCurves(SelectedMepCurveItemCadToRvt selPipeItem)
        {
            using (var tx = new Transaction(ActiveDoc, "Cad Layers To Pipe"))
            {
                tx.Start();
                CreateMEPCurvesFromCadCandidates(selPipeItem);
                tx.Commit();
            }
        }

        private void CreateBends()
        {
            CollectBendPipesIntersections();
            MakeBendsTransaction();
        }

        private void CreateTees()
        {

            var tmpPipesIntersections = new List<MEPCurvesIntersection>();
            CollectTeeCandidatesPipesIntersections(tmpPipesIntersections);

            var tmpSecondPipesIntersections = new List<MEPCurvesIntersection>();
            SortAndGroupPipeIntersections(tmpPipesIntersections, tmpSecondPipesIntersections);
            SplitPipes(tmpSecondPipesIntersections);
            TeePipesIntersections = new HashSet<MEPCurvesIntersection>(tmpSecondPipesIntersections);
            MakeTeesTransaction();

        }

        /// <summary>
        /// A connector whose origin is shared with connectors of exactly one other curve marks a
        /// bend. Matches are reduced to one connector per owner, so two curves meeting end to end
        /// count as two. Three curves ending at one point count as three and are skipped here. The
        /// same pair is found once from each of its two connectors.
        /// </summary>
        private void CollectBendPipesIntersections()
        {
            Log.AppendLine("Collect BendPipesIntersections");

            foreach (var connector in AllPipesConnectors)
            {
                if (connector is null)
                {
                    continue;
                }

                var coincidingCons = AllPipesConnectors.Where(x => x.Origin.IsAlmostEqualTo(connector.Origin)).Cast<Connector>().ToList();

                coincidingCons = coincidingCons.GroupBy(x => x.Owner.Id)
                    .Select(g => g.First()).ToList();

                if (coincidingCons.Count == 2)
                {
                    var mepCurvesIntersection = new MEPCurvesIntersection
                    {
                        IntersectionPoint = connector.Origin
                    };
                    mepCurvesIntersection.MEPCurveIds.Add(coincidingCons[0].Owner.Id);
                    mepCurvesIntersection.MEPCurveIds.Add(coincidingCons[1].Owner.Id);
                    BendPipesIntersections.Add(mepCurvesIntersection);
                }
            }
            Log.AppendLine($"BendPipesIntersections - {BendPipesIntersections.Count}");
        }

        /// <summary>
        /// Each pair is resolved to its closest connectors, which must sit at the same point. An
        /// elbow is then placed between them. A failure is counted and logged, and the loop goes
        /// on, so the commit keeps every elbow that did succeed.
        /// </summary>
        private void MakeBendsTransaction()
        {
            Log.AppendLine("Create Bends");
            var exceptionCounter = 0;
            var resultCounter = 0;
            using (var tx = new Transaction(ActiveDoc, "Create Bends"))
            {
                tx.Start();

                foreach (var pipesIntersection in BendPipesIntersections)
                {
                    var abort = ProgressWindow.AbortFlag;

                    if (ActiveDoc.GetElement(pipesIntersection.MEPCurveIds[0]) is not MEPCurve pipe1)
                    {
                        continue;
                    }

                    if (ActiveDoc.GetElement(pipesIntersection.MEPCurveIds[1]) is not MEPCurve pipe2)
                    {
                        continue;
                    }

                    var cons = pipe1.GetClosestConnectors(pipe2);

                    if (cons is null) continue;

                    if (!IsConnectorsOverlapped(cons)) continue;
                    try
                    {
                        // NewElbowFitting takes exactly two connectors, so results of any other
                        // size are skipped.
                        if (cons.Count() == 2)
                        {
                            var zaxis1 = cons[0].CoordinateSystem.BasisZ;
                            var zaxis2 = cons[1].CoordinateSystem.BasisZ;
                            // Connector Z axes point out of the curve ends, so an angle near pi
                            // (within about 5 degrees) means the two curves continue in a straight
                            // line and need no elbow.
                            if (Math.Abs(zaxis1.AngleTo(zaxis2) - Math.PI) < 0.087222223) continue;

                            ActiveDoc.Create.NewElbowFitting(cons[0], cons[1]);
                            resultCounter++;
                            ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.CreatingBends, resultCounter, BendPipesIntersections.Count);
                        }
                    }
                    catch (Exception ex)
                    {
                        exceptionCounter++;
                        Log.AppendExceptionDetails(ex);
                    }
                }
                tx.Commit();
            }
            Log.AppendLine($"Created bends -{resultCounter}");
            Log.AppendLine($"Create Bends - Exceptions raised {exceptionCounter} times");
        }

        /// <summary>
        /// Tests every created curve against the owner of every recorded connector, skipping a
        /// curve paired with itself. Each pair needs an accepted angle and a crossing point on the
        /// second curve. A curve with two recorded connectors is tested twice, so duplicate entries
        /// arise here and are merged in SortAndGroupPipeIntersections.
        /// </summary>
        private void CollectTeeCandidatesPipesIntersections(List<MEPCurvesIntersection> tmpPipesIntersections)
        {
            Log.AppendLine("Collect tmpPipesIntersections - potential candidates for Tee");

            foreach (var pipe1 in CreatedMepCurves.ToList())
            {
                if (!pipe1.IsValidObject) continue;

                foreach (var con in AllPipesConnectors.ToList())
                {
                    if (!con.IsValidObject) continue;

                    var pipe2 = ActiveDoc.GetElement(con.Owner.Id) as MEPCurve;

                    if (pipe2.Id == pipe1.Id) continue;

                    if (!IsTeeToleranceCheck(pipe1, pipe2)) continue;

                    var pipesIntersection = CreatePipeIntersection(pipe1, pipe2);

                    if (pipesIntersection != null)
                    {
                        tmpPipesIntersections.Add(pipesIntersection);
                    }
                }
            }
        }

        /// <summary>
        /// Buckets intersection points by a hash of their coordinates rounded to six decimals and
        /// keeps the first point of each bucket. It then collects the distinct valid curve ids of
        /// every entry almost equal to that point. For example, A×B found twice at one point plus
        /// B×A there yield one entry with ids {A, B}.
        /// </summary>
        private void SortAndGroupPipeIntersections(List<MEPCurvesIntersection> tmpInputPipesIntersections,
            List<MEPCurvesIntersection> tmpOutputPipesIntersections)
        {
            Log.AppendLine($"Collect tmpInputPipesIntersections.Count -{tmpInputPipesIntersections.Count}");

            if (tmpInputPipesIntersections.Count > 0)
            {
                var hashQuery = tmpInputPipesIntersections.Select(x => new { P = x.IntersectionPoint, H = GetXyzHashCode(x.IntersectionPoint) });

                var groupedPoints = hashQuery.GroupBy(x => x.H)
                    .Select(x => x.First().P);


                foreach (var point in groupedPoints)
                {
                    var distinctPipes = (from pipeIntersection in tmpInputPipesIntersections.Where(x => x.IntersectionPoint.IsAlmostEqualTo(point)) from id in pipeIntersection.MEPCurveIds select id).Where(x => x != ElementId.InvalidElementId).Distinct().ToList();

                    var newIntersect = new MEPCurvesIntersection
                    {
                        IntersectionPoint = point,
                        MEPCurveIds = distinctPipes
                    };
                    tmpOutputPipesIntersections.Add(newIntersect);
                }
                Log.AppendLine($"Collect tmpOutputPipesIntersections.Count -{tmpOutputPipesIntersections.Count}");
            }
        }

        /// <summary>
        /// Handles only points shared by exactly two curves, where one curve ends and the other
        /// passes through. The passing curve is broken at the point, and the entry gains the new
        /// piece, so it then lists three curves for a tee. Points where neither curve has an open
        /// connector, such as plain crossings, are skipped.
        /// </summary>
        private void SplitPipes(List<MEPCurvesIntersection> tmpSecondPipesIntersections)
        {

            using (var splitTransaction = new Transaction(ActiveDoc, "splitting pipes"))
            {
                splitTransaction.Start();
                for (var index = 0; index < tmpSecondPipesIntersections.Count; index++)
                {
                    var pipesIntersection = tmpSecondPipesIntersections[index];
                    if (pipesIntersection.MEPCurveIds.Count != 2)
                    {
                        continue;
                    }

                    var pipe0 = ActiveDoc.GetElement(pipesIntersection.MEPCurveIds[0]) as MEPCurve;

                    var pipe1 = ActiveDoc.GetElement(pipesIntersection.MEPCurveIds[1]) as MEPCurve;


                    var con0 = pipe0.ConnectorManager.UnusedConnectors.Cast<Connector>()
                        .Where(x => x.Origin.IsAlmostEqualTo(pipesIntersection.IntersectionPoint)).FirstOrDefault();


                    var con1 = pipe1.ConnectorManager.UnusedConnectors.Cast<Connector>()
                        .Where(x => x.Origin.IsAlmostEqualTo(pipesIntersection.IntersectionPoint)).FirstOrDefault();

                    // con1 only takes part in this skip test; the choice of curve to break depends
                    // on con0 alone.
                    if (con0 is null && con1 is null) continue;

                    var pipeToBreak = IndentifyPipeToBreak(pipe0, pipe1, con0);

                    try
                    {
                        //Split in intersection point
                        var newPipe = SplitAndGetNewPipe(pipesIntersection, pipeToBreak);
                        //Send new created pipe section to correspondences intersectionPoints
                        UpdatePipesIntersections(tmpSecondPipesIntersections, pipesIntersection, pipeToBreak, newPipe);
                    }
                    catch (Exception ex)
                    {
                        Log.AppendExceptionDetails(ex);
                    }
                }
                splitTransaction.Commit();
            }
        }

        /// <summary>
        /// Places a tee wherever exactly three curves meet at connectors that coincide and that
        /// GetTeeConnectorsInOrder can put in order. Failures are counted and logged, and the
        /// single commit keeps all tees that were created.
        /// </summary>
        private void MakeTeesTransaction()
        {
            Log.AppendLine($"Start making Tees from PipesIntersections.Count -{TeePipesIntersections.Count}");
            var exceptionCounter = 0;
            var resultCounter = 0;
            using (var tx = new Transaction(ActiveDoc, "Make Tees"))
            {
                tx.Start();
                var abort = ProgressWindow.AbortFlag;
                foreach (var pipesIntersection in TeePipesIntersections)
                {
                    // Entries whose split failed still hold two ids, and points where four or more
                    // curves meet hold more than three; neither gets a tee.
                    if (pipesIntersection.MEPCurveIds.Count != 3) continue;
                    if (ActiveDoc.GetElement(pipesIntersection.MEPCurveIds[0]) is not MEPCurve pipe0) continue;

                    if (ActiveDoc.GetElement(pipesIntersection.MEPCurveIds[1]) is not MEPCurve pipe1) continue;

                    if (ActiveDoc.GetElement(pipesIntersection.MEPCurveIds[2]) is not MEPCurve pipe2) continue;

                    var teeConnectors = pipe0.GetClosestConnectors(pipe1, pipe2);

                    if (teeConnectors is null) continue;

                    var sortedCons = ConnectionUtils.GetTeeConnectorsInOrder(teeConnectors.ToList());

                    if (!IsConnectorsOverlapped(teeConnectors) || sortedCons == null)
                    {
                        continue;
                    }

                    try
                    {
                        ConnectionUtils.CreateTeeFrom3OrderedConnectors(ActiveDoc, sortedCons[0], sortedCons[1], sortedCons[2]);
                        resultCounter++;
                        ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.CreatingTees, resultCounter, TeePipesIntersections.Count);
                    }
                    catch (Exception ex)
                    {
                        exceptionCounter++;
                        Log.AppendExceptionDetails(ex);
                        // After a failed tee, a third connector that is linked to something is
                        // disconnected and linked again to the same connector before the loop goes
                        // on.
                        if (sortedCons[2].IsConnected)
                        {
                            var conConnected = ConnectionUtils.GetConnectorConnectedWith(sortedCons[2]);
                            sortedCons[2].DisconnectFrom(conConnected);
                            sortedCons[2].ConnectTo(conConnected);
                        }
                    }
                }
                tx.Commit();
            }
            Log.AppendLine($"Created Tees -{resultCounter}");
            Log.AppendLine($"Create Tees - Exceptions raised {exceptionCounter} times");
        }

        /// <summary>
        /// After a break, the original curve keeps one part and newPipe holds the other. Other
        /// entries that named the original and whose point lies on the new piece, as judged by
        /// IsOn, are redirected to it. For example, if curve P is crossed at a and b and the split
        /// at a leaves b on the new piece, b's entry swaps P for the new id. A later split at b
        /// then breaks the right element.
        /// </summary>
        private static void UpdatePipesIntersections(
            List<MEPCurvesIntersection> tmpSecondPipesIntersections,
            MEPCurvesIntersection pipesIntersection,
            MEPCurve pipeToBreak,
            MEPCurve newPipe)
        {
            // No new piece means the curve type was not handled, so no ids change.
            if (newPipe is null)
            {
                return;
            }
            pipesIntersection.MEPCurveIds.Add(newPipe.Id);

            // Update all other intersections
            var otherIntersections = tmpSecondPipesIntersections.Where(x => x != pipesIntersection)
                .Where(x => x.MEPCurveIds.Contains(pipeToBreak.Id))
                .Where(x => x.IsOn(newPipe));

            foreach (var intersect in otherIntersections)
            {
                intersect.MEPCurveIds.Remove(pipeToBreak.Id);
                intersect.MEPCurveIds.Add(newPipe.Id);
            }
        }

        /// <summary>
        /// The intersection point is projected onto the curve so the break lands exactly on it. The
        /// break method depends on the curve's class, and the element whose id it returns is passed
        /// back. A curve of any other class returns null.
        /// </summary>
        private MEPCurve SplitAndGetNewPipe(MEPCurvesIntersection pipesIntersection, MEPCurve pipeToBreak)
        {
            var pipeProj = (pipeToBreak.Location as LocationCurve).Curve.Project(pipesIntersection.IntersectionPoint);
            var point = pipeProj.XYZPoint;

            MEPCurve newPipe = null;

            if (pipeToBreak is Pipe)
            {
                var newPipeId = PlumbingUtils.BreakCurve(ActiveDoc, pipeToBreak.Id, point);
                newPipe = ActiveDoc.GetElement(newPipeId) as Pipe;
            }
            else if (pipeToBreak is Duct)
            {
                var newPipeId = MechanicalUtils.BreakCurve(ActiveDoc, pipeToBreak.Id, point);
                newPipe = ActiveDoc.GetElement(newPipeId) as Duct;
            }
            else if (pipeToBreak is Conduit)
            {
                var newPipeId = ConnectionUtils.BreakConduit(ActiveDoc, pipeToBreak.Id, point, false);
                newPipe = ActiveDoc.GetElement(newPipeId) as Conduit;
            }

            return newPipe;
        }

        /// <summary>
        /// A null con0 means p0 has no open end at the point, so p0 passes through it and is the
        /// one broken; otherwise p1 is broken.
        /// </summary>
        private static MEPCurve IndentifyPipeToBreak(MEPCurve p0, MEPCurve p1, Connector con0)
        {
            var pipeToBreak = con0 is null ?
                              p0 : p1;
            return pipeToBreak;
        }

        /// <summary>
        /// True only when every connector shares one origin within IsAlmostEqualTo tolerance; a
        /// null or empty array gives false because the loop never sets the flag.
        /// </summary>
        private static bool IsConnectorsOverlapped(Connector[] cons)
        {
            var result = false;
            if (cons is null) return result;
            foreach (var item in cons)
            {
                if (cons.Where(x => x.Origin.IsAlmostEqualTo(item.Origin)).Count() == cons.Count())
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns an entry holding both ids when the two location lines meet at a point lying on
        /// pipe2's segment. It returns null when either element can no longer be found or when the
        /// lines do not meet there.
        /// </summary>
        private static MEPCurvesIntersection CreatePipeIntersection(MEPCurve pipe1, MEPCurve pipe2)
        {
            if (pipe1.Document.GetElement(pipe1.Id) == null || pipe1.Document.GetElement(pipe2.Id) == null)
            {
                return null;
            }

            MEPCurvesIntersection pipesIntersection = null;
            Line line1 = (pipe1.Location as LocationCurve).Curve as Line;
            Line line2 = (pipe2.Location as LocationCurve).Curve as Line;

            XYZ start0 = line2.GetEndPoint(0);
            XYZ end0 = line2.GetEndPoint(1);

            // Only the Overlap result is taken as a crossing; any other comparison result leaves
            // the return value null.
            if (line1.Intersect(line2, out IntersectionResultArray interSectRes)
                            == SetComparisonResult.Overlap)
            {
                XYZ intersectPoint = interSectRes.get_Item(0).XYZPoint;

                // The point lies on pipe2's segment when the two partial distances add up to its
                // full length, within rounding. For example, 3 + 7 = 10 on a segment of length 10.
                if (Math.Abs(start0.DistanceTo(end0) - (start0.DistanceTo(intersectPoint) + intersectPoint.DistanceTo(end0))) <= 0.00001)
                {
                    pipesIntersection = new MEPCurvesIntersection();
                    pipesIntersection.IntersectionPoint = intersectPoint;
                    pipesIntersection.MEPCurveIds.Add(pipe1.Id);
                    pipesIntersection.MEPCurveIds.Add(pipe2.Id);
                }
            }

            return pipesIntersection;
        }

        /// <summary>
        /// Compares the Z axes of each curve's first connector, subtracts pi and converts to
        /// degrees. The result is accepted within 3 degrees of 45, 90 or 135. For example,
        /// perpendicular curves give axes 90 degrees apart, |90 − 180| = 90, which is accepted.
        /// Parallel or collinear curves give 0 or 180, which are rejected.
        /// </summary>
        private static bool IsTeeToleranceCheck(MEPCurve pipe1, MEPCurve pipe2)
        {
            var zaxis1 = (pipe1.ConnectorManager.Connectors.Cast<Connector>()).First().CoordinateSystem.BasisZ;
            var zaxis2 = (pipe2.ConnectorManager.Connectors.Cast<Connector>()).First().CoordinateSystem.BasisZ;
            var angle = UnitConversionUtils.ConvertFromInternalUnits((Math.Abs(zaxis2.AngleTo(zaxis1) - Math.PI)), BelvodorUnit.Degrees);

            if (angle >= 42 && angle <= 48)
            {
                return true;
            }

            if (angle >= 87 && angle <= 93)
            {
                return true;
            }

            if (angle >= 132 && angle <= 138)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one curve per candidate inside the caller's transaction. Segments shorter than
        /// InternalMinimalLineLength are skipped and counted. The kind of curve follows the class
        /// of the selected element type, and its size parameters are set straight after creation. A
        /// type of any other class leaves mep null, so nothing is recorded for that candidate.
        /// </summary>
        private void CreateMEPCurvesFromCadCandidates(SelectedMepCurveItemCadToRvt selPipeItem)
        {
            Log.AppendLine($"Create Pipes from CadCandidates - ({CadCandidates.Count}) ");
            var failsToCreateCounter = 0;
            var levelId = Dwg.ValidateLevelId();

            foreach (var candidate in CadCandidates)
            {
                var abort = ProgressWindow.AbortFlag;

                if (candidate.StartPoint.DistanceTo(candidate.EndPoint) < selPipeItem.InternalMinimalLineLength)
                {
                    failsToCreateCounter++;
                    continue;
                }

                var wType = ActiveDoc.GetElement(selPipeItem.Id);

                //Create Pipe
                MEPCurve mep = null;
                if (wType is PipeType)
                {
                    mep = Pipe.Create(ActiveDoc, selPipeItem.MepSystemType.Id, selPipeItem.Id, levelId,
                            candidate.StartPoint, candidate.EndPoint);
                    mep.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)
                        .Set(selPipeItem.InternalDiameter);
                }
                //Create Duct
                else if (wType is DuctType)
                {
                    mep = Duct.Create(Dwg.Document, selPipeItem.MepSystemType.Id, selPipeItem.Id, levelId,
                            candidate.StartPoint, candidate.EndPoint);

                    // Oval sections take width and height; otherwise a single diameter is set.
                    if (selPipeItem.IsOval)
                    {
                        mep.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).Set(selPipeItem.InternalWidth);
                        mep.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).Set(selPipeItem.InternalHeigth);
                    }
                    else
                    {
                        mep.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM)
                            .Set(selPipeItem.InternalDiameter);
                    }
                }
                //Create Conduit
                else if (wType is ConduitType)
                {
                    mep = Conduit.Create(Dwg.Document, selPipeItem.Id, candidate.StartPoint, candidate.EndPoint,
                        levelId);

                    if (selPipeItem.IsOval)
                    {
                        mep.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).Set(selPipeItem.InternalWidth);
                        mep.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).Set(selPipeItem.InternalHeigth);
                    }
                    else
                    {
                        mep.get_Parameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM)
                            .Set(selPipeItem.InternalDiameter);
                    }
                }

                if (mep != null)
                {
                    CreatedMepCurves.Add(mep);
                    ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.CreatingMepCurves, CreatedMepCurves.Count, CadCandidates.Count);

                    // The connectors are captured now, before any fitting links them, so the later
                    // joint searches see every open end that each new curve had.
                    var cons = mep.ConnectorManager.UnusedConnectors.Cast<Connector>().ToList();
                    AllPipesConnectors.AddRange(cons);
                }
            }

            Log.AppendLine($"Pipes shorter than InternalMinimalLineLength - ({failsToCreateCounter}) ");
            Log.AppendLine($"Created Pipes from Candidates {CreatedMepCurves.Count} / {CadCandidates.Count}");
        }

        /// <summary>
        /// Keeps only geometry whose graphics style category is one of the selected layers. A line
        /// becomes one candidate, and a polyline gives one candidate per pair of consecutive
        /// vertices, so four vertices give three candidates. Every point is mapped into model
        /// coordinates through transf, and any other geometry type is ignored.
        /// </summary>
        private void CollectCandidatesFromCadLayers(List<Category> selLayers, Transform transf)
        {
            Log.AppendLine("Collect CadCandidates");
            var count = 0;

            foreach (var geometryObject in AllDwgGeoObjs)
            {
                var abort = ProgressWindow.AbortFlag;

                ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.Analysing, ++count, AllDwgGeoObjs.Count);

                var geometryObjectGraphicsStyleId = (ActiveDoc.GetElement(geometryObject.GraphicsStyleId) as GraphicsStyle).GraphicsStyleCategory.Id;

                var layerCond = selLayers.Count(x => x.Id.Equals(geometryObjectGraphicsStyleId)) > 0;

                if (geometryObject is Line && layerCond)
                {
                    var l = geometryObject as Line;
                    var candidate = new CadCandidateToConversion
                    {
                        ParentType = CadCandidateParent.Line,
                        StartPoint = transf.OfPoint(l.GetEndPoint(0)),
                        EndPoint = transf.OfPoint(l.GetEndPoint(1)),
                    };

                    CadCandidates.Add(candidate);
                }

                if (geometryObject is PolyLine && layerCond)
                {
                    //Prepare Collection
                    var pl = geometryObject as PolyLine;

                    var coordinates = new List<XYZ>();
                    coordinates = pl.GetCoordinates().ToList();

                    // Where keeps a leading run of vertices, so Select's index i still matches the
                    // vertex position and coordinates[i + 1] is its successor.
                    var coupleOfPoints = coordinates.Where((e, i) => i < coordinates.Count - 1)
                        .Select((e, i) => new
                        {
                            StartPoint = transf.OfPoint(e),
                            EndPoint = transf.OfPoint(coordinates[i + 1])
                        });

                    foreach (var coupleItem in coupleOfPoints)
                    {
                        var candidate = new CadCandidateToConversion
                        {
                            ParentType = CadCandidateParent.PolyLine,
                            StartPoint = coupleItem.StartPoint,
                            EndPoint = coupleItem.EndPoint
                        };

                        CadCandidates.Add(candidate);
                    }
                }
            }

            Log.AppendLine($"No. of CadObjParent PolyLines - {CadCandidates.Where(x => x.ParentType == CadCandidateParent.PolyLine).Count()}");
            Log.AppendLine($"No. of CadObjParent Lines - {CadCandidates.Where(x => x.ParentType == CadCandidateParent.Line).Count()}");
        }

        /// <summary>
        /// Rounding to six decimals lets points that differ only by tiny floating-point error hash
        /// alike, so SortAndGroupPipeIntersections can bucket them together.
        /// </summary>
        private int GetXyzHashCode(XYZ xyz)
        {
            var rtX = Math.Round(xyz.X, 6);
            var rtY = Math.Round(xyz.Y, 6);
            var rtZ = Math.Round(xyz.Z, 6);
            return HashCode.Combine(rtX, rtY, rtZ);
        }
    }
}

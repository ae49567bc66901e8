/*
 * Rebuilds selected IFC pipe elements as native Revit pipes, then joins them with tees, elbows and
 * transitions, all inside one transaction group. Draw fixes the order of steps. GetGeometryCurves
 * reads each selected element's solid into an IfcCurveInfo: two end points plus a diameter snapped
 * to the chosen pipe type's internal diameters. DrawPipesFromGeometry creates one pipe per entry
 * and writes its id back onto that entry, DrawFittingsFromPipes passes the same list to
 * PipeCandidatesForFittingCollection, and GroupIfcObjects groups the selected IFC elements.
 * GetGeometryCurves must run first because it opens the progress window that every later step
 * updates.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;
using LantaNix.Utilities.Exceptions;
using LantaNix.Utilities.GUI;
using LantaNix.PipeTypeChange.Data;
using LantaNix.PipeTypeChange.Translations;

namespace LantaNix.PipeTypeChange.Logic
{
    /// <summary>
    /// Holds per-run state. Create a new instance for each run, since IfcCurveInfos only grows and
    /// is never cleared.
    /// </summary>
    internal class Ifc2RvtProcess
    {
        public Document ActiveDoc { get; set; }
        public List<ElementId> SelectedIfcPipeIds { get; set; }
        public List<ElementId> SelectedIfcPipeFittingIds { get; set; }
        /// <summary>
        /// Filled by GetGeometryCurves. DrawPipesFromGeometry later sets CreatedCurveId on each
        /// entry, and the candidate collection reads the list after that.
        /// </summary>
        public List<IfcCurveInfo> IfcCurveInfos { get; set; } = [];
        public SelectedPipeItemIfc2Rvt SelectedPipeItemIfc2Rvt { get; set; }
        private LogFile Log => Context.Current.LogFile;
        /// <summary>
        /// Null until GetGeometryCurves runs, which is why the catch blocks in Draw use ?. to close
        /// it.
        /// </summary>
        private IProgressDialogAbort ProgressWindow { get; set; }
        /// <summary>
        /// Shared progress counter. Each pipe and fitting stage resets it to 1. The message is
        /// built from its current value before the += 1 in the same call, so the text lags the
        /// passed progress value by one.
        /// </summary>
        private int Counter { get; set; }

        //constructor
        public Ifc2RvtProcess(Document activeDoc, SelectionCollector ifcIds, SelectedPipeItemIfc2Rvt selectedPipeItemXxxToRvt)
        {
            ActiveDoc = activeDoc;
            SelectedIfcPipeIds = ifcIds.SelectedIfcPipes;
            SelectedIfcPipeFittingIds = ifcIds.SelectedIfcPipeFittings;
            SelectedPipeItemIfc2Rvt = selectedPipeItemXxxToRvt;
        }

        //method
        public Result Draw()
        {
            // Stays Succeeded unless one of the catch blocks below replaces it.
            Result result = Result.Succeeded;
            try
            {
                //Get IfcCurveInfos
                GetGeometryCurves();
                Log.AppendLine("Take levels");
                //Get Levels
                IEnumerable<Level> lvlCollection = new FilteredElementCollector(ActiveDoc).OfClass(typeof(Level)).Cast<Level>();
                using TransactionGroup tg = new(ActiveDoc, "Draw");

                // Every later step opens its own transactions inside this group. If an exception
                // skips Assimilate, disposing the started group rolls all of them back.
                _ = tg.Start();

                //Create pipes from IfcCurveInfos
                DrawPipesFromGeometry(lvlCollection);

                //connect pipes to fittings and other pipes
                DrawFittingsFromPipes();

                //add to group
                GroupIfcObjects();

                // Merges all inner transactions into a single undo entry named "Draw".
                _ = tg.Assimilate();

                ProgressWindow.Close();
            }
            catch (ProcessAbortedByUserException)
            {
                // An abort raised as ProcessAbortedByUserException maps to Cancelled instead of
                // going to the error handler.
                ProgressWindow?.Close();
                result = Result.Cancelled;
            }
            catch (Exception ex)
            {
                ProgressWindow?.Close();
                ErrorHandler.HandleError(ex);
                result = Result.Failed;
            }
            return result;
        }

        /// <summary>
        /// Groups the originally selected IFC pipes and fittings, not the newly created pipes.
        /// </summary>
        private void GroupIfcObjects()
        {
            using Transaction trans = new(ActiveDoc, "Group Ifc Objects");
            _ = trans.Start();
            //add both pipe fitting and reconstructed pipe ids to enum
            List<ElementId> listOfKids = [];
            // Distinct drops any id present in both lists, so NewGroup gets each element only
            // once.
            listOfKids = SelectedIfcPipeFittingIds.Concat(SelectedIfcPipeIds).Distinct().ToList();

            //create group
            if (listOfKids.Count() > 0) _ = ActiveDoc.Create.NewGroup(listOfKids);

            _ = trans.Commit();
        }

        private void DrawPipesFromGeometry(IEnumerable<Level> lvlCollection)
        {
            // Restarts the shared counter, which GetGeometryCurves left at the element count plus
            // one.
            Counter = 1;
            using Transaction t = new(ActiveDoc, "Draw Pipes");

            _ = t.Start();

            Log.AppendLine("Draw pipes");
            foreach (IfcCurveInfo curveInfo in IfcCurveInfos)
            {
                ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.CreatingNewObject + Counter + "/" + IfcCurveInfos.Count, Counter += 1, IfcCurveInfos.Count);

                Log.AppendLine("Creating Pipe from parent " + curveInfo.IfcParentId);

                //find suitable level
                double pointElevation = Math.Min(curveInfo.FarthestCenterPoints.Item1.Z, curveInfo.FarthestCenterPoints.Item2.Z);
                // Picks the level whose elevation is closest to the lower end point. With levels
                // at 0 and 10 and Z = 4, the differences are 4 and 6, so level 0 wins. On an exact
                // tie the later level is kept. With no levels at all, Aggregate throws and Draw
                // returns Failed.
                Level suitableLvl = lvlCollection.Aggregate((x, y) => Math.Abs(x.Elevation - pointElevation) < Math.Abs(y.Elevation - pointElevation) ? x : y);

                //create pipe
                Pipe createdPipe = Pipe.Create(ActiveDoc, SelectedPipeItemIfc2Rvt.PipingSystemType.Id, SelectedPipeItemIfc2Rvt.Id, suitableLvl.Id, curveInfo.FarthestCenterPoints.Item1, curveInfo.FarthestCenterPoints.Item2);

                //change diameter
                _ = createdPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(curveInfo.Diameter);

                //save created pipe to property
                curveInfo.CreatedCurveId = createdPipe.Id;

                Log.AppendLine("Pipe created from Parent " + curveInfo.IfcParentId);
            }
            _ = t.Commit();
        }

        /// <summary>
        /// Opens the progress window (with abort enabled) and turns each selected IFC pipe into at
        /// most one IfcCurveInfo. Elements whose geometry matches no known shape are skipped
        /// without an error.
        /// </summary>
        private void GetGeometryCurves()
        {
            //create ProgresBar window
            ProgressWindow = ProgWindowWrapper.DisplayProgWindow(PipeTypeChangeDict.ChangeTypeProgress, true);

            string progMessage = PipeTypeChangeDict.LoadingGeometry;
            Log.AppendLine("GetGeometryCurves from objects - " + SelectedIfcPipeIds.Count);
            foreach (var ifcPipeId in SelectedIfcPipeIds)
            {
                ProgressWindow.UpdateProgressInfo(progMessage + Counter + "/" + SelectedIfcPipeIds.Count, Counter += 1, SelectedIfcPipeIds.Count);

                Element elem = ActiveDoc.GetElement(ifcPipeId);
                double ifcAproxDiam = 0;
                Tuple<XYZ, XYZ> farthestCenterPoints = null;
                Options opt = new()
                {
                    ComputeReferences = true,
                };

                // ComputeReferences is set on the options. Iteration stops at the first geometry
                // object that yields end points.
                foreach (GeometryObject go in elem.get_Geometry(opt))
                {
                    if (farthestCenterPoints != null) break;
                    Solid geomSolid = null;
                    // For an instance, only the first solid with non-zero volume is examined.
                    // Zero-volume solids are skipped on both paths.
                    if (go is GeometryInstance geomInst)
                    {
                        geomSolid = geomInst.GetInstanceGeometry()
                        .Where(x => x is Solid)
                        .Select(x => x as Solid)
                        .Where(x => x.Volume != 0)
                        .FirstOrDefault();
                        if (geomSolid is null) continue;
                    }
                    else
                    {
                        if (go is not Solid || (go as Solid).Volume == 0) continue;
                        geomSolid = go as Solid;
                    }

                    // The body works on the solid as a whole rather than on solidFace. The break
                    // after a successful match ends this loop, and a failed pass repeats the same
                    // checks.
                    foreach (Face solidFace in geomSolid.Faces)
                    {
                        if (geomSolid.Faces.OfType<CylindricalFace>().Count() > 0)
                        {
                            Log.AppendLine("CylindricalFace from object - " + ifcPipeId);
                            // Uses the first cylindrical face and the first edge loop of that
                            // face. The arcs in that loop are the circular ends, so their centres
                            // lie on the pipe axis.
                            var curves = geomSolid.Faces.OfType<CylindricalFace>().FirstOrDefault().GetEdgesAsCurveLoops().FirstOrDefault();
                            var centersOfArcs = curves.Where(x => x is Arc).Cast<Arc>().Select(x => x.Center);
                            // Diameter is twice the first non-zero arc radius: radius 0.25 gives
                            // 0.5.
                            ifcAproxDiam = 2 * curves.Where(x => x is Arc).Cast<Arc>().Where(x => x.Radius != 0).Select(x => x.Radius).FirstOrDefault();
                            // Keys are new arrays, so every ordered pair is stored, including each
                            // centre paired with itself at distance 0.
                            Dictionary<XYZ[], double> distances = [];
                            foreach (var center1 in centersOfArcs)
                            {
                                foreach (var center2 in centersOfArcs)
                                {
                                    distances.Add([center1, center2], center1.DistanceTo(center2));
                                }
                            }
                            // The last entry after sorting by distance is a pair with the greatest
                            // distance. For centres A and B 3 apart, (A,B) and (B,A) tie at 3, and
                            // the stable sort leaves (B,A) last. With no arcs the dictionary is
                            // empty and Last throws.
                            var kvp = distances.OrderBy(x => x.Value).Last();
                            farthestCenterPoints = Tuple.Create(kvp.Key[0], kvp.Key[1]);
                        }
                        else
                        {
                            Log.AppendLine("PlanarFace from object - " + ifcPipeId);
                            var planarFaces = geomSolid.Faces.OfType<PlanarFace>().ToList();
                            // A face whose first loop has 3 edges is preferred. A face with 24
                            // edges is the fallback, and if neither exists the next pass is tried.
                            PlanarFace nipplePlanarFace = planarFaces.Where(x => x.GetEdgesAsCurveLoops().FirstOrDefault().Count() == 3).FirstOrDefault();
                            if (nipplePlanarFace is null)
                            {
                                nipplePlanarFace = planarFaces.Where(x => x.GetEdgesAsCurveLoops().FirstOrDefault().Count() == 24).FirstOrDefault();
                                //elbow planar
                                if (nipplePlanarFace is null) continue;
                            }

                            if (nipplePlanarFace.GetEdgesAsCurveLoops().First().Count() == 24)
                            {
                                var base24Curves = planarFaces.Where(x => x.GetEdgesAsCurveLoops().FirstOrDefault().Count() == 24);

                                Log.AppendLine("base24Curves.Count == 24 from object - " + ifcPipeId);
                                // Treats the 24-edge face as a circle of equal area, since A =
                                // πd²/4 gives d = √(4A/π). An area of 0.785 gives d ≈ 1.
                                ifcAproxDiam = Math.Sqrt(4 * base24Curves.First().Area / Math.PI);
                                // The end points are the origins of the first and last 24-edge
                                // faces. If there is only one such face, both points come from it.
                                farthestCenterPoints = Tuple.Create(base24Curves.First().Origin, base24Curves.Last().Origin);
                            }
                            else if (nipplePlanarFace.GetEdgesAsCurveLoops().First().Count() == 3)
                            {
                                var triangleCurves = nipplePlanarFace.GetEdgesAsCurveLoops().First().ToList();
                                Log.AppendLine("triangleCurves.Count == 3 from object - " + ifcPipeId);
                                List<Curve> arms = [];
                                // Collects every edge whose length matches another edge within
                                // 1e-5. In an isosceles triangle with edges a, a, b this yields
                                // both a edges. In an equilateral triangle each edge is added
                                // twice.
                                foreach (var curv1 in triangleCurves)
                                {
                                    foreach (var curv2 in triangleCurves)
                                    {
                                        if (triangleCurves.IndexOf(curv1) != triangleCurves.IndexOf(curv2))
                                        {
                                            if (Math.Abs(curv1.Length - curv2.Length) <= 0.00001)
                                            {
                                                arms.Add(curv1);
                                            }
                                        }
                                    }
                                }
                                // The one edge not in arms. It is 0 when no edge is left, for
                                // example in an equilateral triangle, and that skips the block
                                // below.
                                var notEqualArmLength = triangleCurves.Except(arms).FirstOrDefault()?.Length ?? 0;

                                // An equal arm is taken as the radius, so an arm of 0.05 gives a
                                // diameter of 0.1. If no two edges match, arms is empty and this
                                // dereference throws, which ends Draw as Failed.
                                ifcAproxDiam = arms.FirstOrDefault().Length * 2;

                                // Tessellating the arms gives their end points. The point that
                                // appears twice is the vertex shared by the two equal arms.
                                var basicLines = arms.SelectMany(x => x.Tessellate()).ToList();
                                XYZ basicEndPoint = null;
                                foreach (var bl1 in basicLines)
                                {
                                    if (basicEndPoint is not null) break;
                                    foreach (var bl2 in basicLines)
                                    {
                                        if (basicLines.IndexOf(bl1) != basicLines.IndexOf(bl2) && bl1.IsAlmostEqualTo(bl2))
                                        {
                                            basicEndPoint = bl1;
                                            break;
                                        }
                                    }
                                }

                                // End points are produced only when the shared vertex, the odd
                                // edge and the diameter were all found.
                                if (basicEndPoint != null && notEqualArmLength != 0 && ifcAproxDiam != 0)
                                {
                                    Log.AppendLine("parallelogramCurves.Count == 4 from object - " + ifcPipeId);

                                    // Uses the first face with a four-edge loop.
                                    List<Curve> parallelogramCurves = planarFaces.Where(x => x.GetEdgesAsCurveLoops().FirstOrDefault().Count() == 4).FirstOrDefault().GetEdgesAsCurveLoops().FirstOrDefault().ToList();

                                    // Removes the parallelogram edges that match the triangle's
                                    // odd edge. The first remaining edge supplies the pipe length
                                    // and direction, and it must be a Line for the cast to
                                    // succeed.
                                    var equalArmsParallelog = parallelogramCurves.Where(x => Math.Abs(x.Length - notEqualArmLength) <= 0.00001);
                                    Curve restParallelog = parallelogramCurves.Except(equalArmsParallelog).FirstOrDefault();
                                    double parallelogLength = restParallelog.Length;
                                    XYZ direction = (restParallelog as Line).Direction;

                                    // The shared vertex, that edge's direction and its length go
                                    // to Utils.GetPointAtDistance to produce the far end point.
                                    XYZ pointAtDistance = Utils.GetPointAtDistance(basicEndPoint, direction, parallelogLength);

                                    farthestCenterPoints = Tuple.Create(basicEndPoint, pointAtDistance);
                                }
                            }
                        }

                        if (farthestCenterPoints != null)
                        {
                            Log.AppendLine("IfcCurveGeometryInfo from " + ifcPipeId);

                            // Snaps the approximate diameter to the nearest internal diameter of
                            // the chosen type. With 0.05, 0.08 and 0.1, an estimate of 0.075 picks
                            // 0.08.
                            double ifcDiameter = SelectedPipeItemIfc2Rvt.InternalDiameters.Aggregate((x, y) => Math.Abs(x - ifcAproxDiam) < Math.Abs(y - ifcAproxDiam) ? x : y);

                            IfcCurveInfo ifcCurveInfo = new();
                            ifcCurveInfo.Diameter = ifcDiameter;
                            ifcCurveInfo.FarthestCenterPoints = farthestCenterPoints;
                            ifcCurveInfo.IfcParentId = ifcPipeId;
                            IfcCurveInfos.Add(ifcCurveInfo);
                            // One IfcCurveInfo per element; this break ends the face loop, and the
                            // guard at the top then ends the geometry loop.
                            break;
                        }
                    }
                }
            }
            // Logs how many elements produced geometry against how many were selected.
            Log.AppendLine("IfcCurveGeometryInfos from FilteredObjects " + IfcCurveInfos.Count + " / " + SelectedIfcPipeIds.Count);
        }

        private void DrawFittingsFromPipes()
        {
            Log.AppendLine("Analyze Candidates");
            // Candidates are derived from the created pipes recorded in IfcCurveInfos, so this
            // must run after DrawPipesFromGeometry.
            PipeCandidatesForFittingCollection pipeCandidates = new(ActiveDoc, IfcCurveInfos, ProgressWindow);

            // Tees run first. Every stage skips candidates with connected connectors, so a
            // connector used by a tee is not reused by a bend or transition.
            CreateTees(pipeCandidates.PipeCandidatesForTee);

            CreateBends(pipeCandidates.PipeCandidatesForBend);

            CreateTransitions(pipeCandidates.PipeCandidatesForTransition);
        }

        private void CreateTees(List<PipeCandidatesForFittings> teeCandidates)
        {
            Counter = 1;
            Log.AppendLine("CreateTees - " + teeCandidates.Count);
            foreach (var nodeWithConnectors in teeCandidates)
            {
                using Transaction t = new(ActiveDoc, "Draw Tee");
                _ = t.Start();

                ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.CreatingNewTee + Counter + "/" + teeCandidates.Count, Counter += 1, teeCandidates.Count);

                // A candidate skipped here leaves its transaction uncommitted, and disposing it at
                // the end of the iteration rolls it back.
                if (nodeWithConnectors.Connectors.Any(x => !x.IsValidObject || x.IsConnected)) continue;
                try
                {
                    // The three connectors are passed in the order the candidate holds them.
                    ElementId teeId = ConnectionUtils.CreateTeeFrom3OrderedConnectors(ActiveDoc, nodeWithConnectors.Connectors.ElementAt(0), nodeWithConnectors.Connectors.ElementAt(1), nodeWithConnectors.Connectors.ElementAt(2));

                    Log.AppendLine(teeId.ToString());

                    _ = t.CommitWithOptions();
                }
                catch (Exception ex)
                {
                    Log.AppendExceptionDetails(ex);
                    // After a failure, a third connector that is connected is disconnected from
                    // its partner and reconnected, and that result is committed. Otherwise the
                    // transaction is disposed uncommitted and the candidate's changes roll back.
                    if (nodeWithConnectors.Connectors.ElementAt(2).IsConnected)
                    {
                        Connector connector3connectedWith = ConnectionUtils.GetConnectorConnectedWith(nodeWithConnectors.Connectors.ElementAt(2));
                        nodeWithConnectors.Connectors.ElementAt(2).DisconnectFrom(connector3connectedWith);

                        nodeWithConnectors.Connectors.ElementAt(2).ConnectTo(connector3connectedWith);

                        _ = t.CommitWithOptions();
                    }
                    continue;
                }
            }
        }

        private void CreateBends(List<PipeCandidatesForFittings> bendCandidates)
        {
            Counter = 1;
            Log.AppendLine("CreateBends - " + bendCandidates.Count);
            foreach (var candidate in bendCandidates)
            {
                using Transaction t = new(ActiveDoc, "Draw Bend");
                _ = t.Start();

                ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.CreatingNewBend + Counter + "/" + bendCandidates.Count, Counter += 1, bendCandidates.Count);

                if (candidate.Connectors.Any(x => !x.IsValidObject || x.IsConnected)) continue;
                try
                {
                    // The connectors are passed in reverse of their stored order.
                    FamilyInstance bend = ActiveDoc.Create.NewElbowFitting(candidate.Connectors.ElementAt(1), candidate.Connectors.ElementAt(0));

                    Log.AppendLine(bend.Id.ToString());

                    _ = t.CommitWithOptions();
                }
                catch (Exception ex)
                {
                    Log.AppendExceptionDetails(ex);
                    // Only this candidate's transaction is lost; the loop goes on with the next
                    // candidate.
                    continue;
                }
            }
        }

        private void CreateTransitions(List<PipeCandidatesForFittings> transCandidates)
        {
            Counter = 1;
            Log.AppendLine("CreateTransitions - " + transCandidates.Count);
            foreach (var candidate in transCandidates)
            {
                using Transaction t = new(ActiveDoc, "Draw Transition");
                _ = t.Start();

                ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.CreatingNewTransition + Counter + "/" + transCandidates.Count, Counter += 1, transCandidates.Count);

                if (candidate.Connectors.Any(x => !x.IsValidObject || x.IsConnected)) continue;
                try
                {
                    // Unlike the elbow call, the connectors go in their stored order.
                    FamilyInstance transition = ActiveDoc.Create.NewTransitionFitting(candidate.Connectors.ElementAt(0), candidate.Connectors.ElementAt(1));
                    Log.AppendLine(transition.Id.ToString());

                    _ = t.CommitWithOptions();
                }
                catch (Exception ex)
                {
                    // A failed transition is logged and its uncommitted transaction is rolled back
                    // on dispose, so the other candidates are unaffected.
                    Log.AppendExceptionDetails(ex);
                    continue;
                }
            }
        }
    }
}

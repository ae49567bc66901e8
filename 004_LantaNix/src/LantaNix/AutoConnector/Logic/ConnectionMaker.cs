/*
 * Performs the connection between two picked elements inside one Revit transaction.
 * ConnectUsingConnectionMethod refuses pinned elements, deletes whatever is already attached to
 * the connector pair the two elements share, then dispatches on the identified kind. Two families
 * are joined connector to connector, and two pipes or two ducts are aligned and joined with a
 * union, transition or elbow fitting. A family with a pipe or duct is handled either like two
 * fittings or by moving the curve onto the family's connector, depending on which was picked
 * first. Fitting and alignment errors are shown in a dialog and logged rather than rethrown, so
 * the transaction still commits.
 */
using LantaNix.AutoConnector.Data;
using LantaNix.ErrorManagement;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using LantaNix.Utilities;
using LantaNix.Utilities.Extensions;

namespace LantaNix.AutoConnector.Logic {
    public class ConnectionMaker {
        public KindOfConnection IdentifiedKindOfConnection { get; set; }
        /// <summary>
        /// Expected to hold the two picked elements; First and Last are read as the pair.
        /// </summary>
        public List<SelectedElement> SelectedElements { get; set; }
        public Document ActiveDoc { get; set; }
        private LogFile Log
        {
            get
            {
                return Context.Current.LogFile;
            }
        }

        public ConnectionMaker(KindOfConnection identifiedKindOfConnection,
                               List<SelectedElement> selectedElements,
                                                     Document activeDoc) {
            IdentifiedKindOfConnection = identifiedKindOfConnection;
            SelectedElements = selectedElements;
            ActiveDoc = activeDoc;
        }

        /// <summary>
        /// Leaving the using block without Commit, as the pinned branch and any uncaught exception
        /// do, lets disposal roll the transaction back, so nothing is deleted or moved in those
        /// cases.
        /// </summary>
        public void ConnectUsingConnectionMethod() {
            using(Transaction trans = new Transaction(ActiveDoc, "DirectConnect")) {
                trans.Start();
                Element e0 = ActiveDoc.GetElement(SelectedElements.First().Id);
                Element e1 = ActiveDoc.GetElement(SelectedElements.Last().Id);
                
                if(e0.Pinned || e1.Pinned) {                   
                    TaskDialog warningTaskDialog = new TaskDialog("Direct Connector");
                    warningTaskDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
                    warningTaskDialog.MainInstruction = "Unpin element(s) before connection";
                    warningTaskDialog.Show();
                    Log.AppendLine($"Elements are pinned e0.Pinned ={e0.Pinned},e1.Pinned ={e1.Pinned} ");
                    return;
                }
                Log.AppendLine($"Connection Method = {IdentifiedKindOfConnection}");
                // Whatever is already attached to the connector pair returned here is deleted
                // below, freeing both connectors for the new connection.
                Tuple<Connector, Connector> closestConnectors = e0.GetClosestConnectorsFrom(e1, null);

                DeleteOrDisconnectLinkedElement(closestConnectors.Item1, true, ActiveDoc);
                DeleteOrDisconnectLinkedElement(closestConnectors.Item2, true, ActiveDoc);

                // KindOfConnection.Other does nothing here, but the deletions above are still
                // committed.
                switch(IdentifiedKindOfConnection) {
                    case KindOfConnection.BothFamilies: {
                            ConnectFittings(e0, e1, ActiveDoc);
                            break;
                        };
                    case KindOfConnection.BothPipes:
                    case KindOfConnection.BothDucts: {
                            ConnectTwoLinearElements(e0, e1, ActiveDoc);
                            break;
                        };
                    case KindOfConnection.FamilyAndPipe:
                    case KindOfConnection.FamilyAndDuct: {
                            ConnectLinearElementAndFitting(e0, e1, ActiveDoc);
                            break;
                        };
                    case KindOfConnection.Other: {
                            break;
                        };
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// With remove true, as every call here passes, deletes the element owning the connector
        /// linked to this one; with remove false it only disconnects the two. An unconnected
        /// connector is left as is, so the linked connector is only used when one exists.
        /// </summary>
        private void DeleteOrDisconnectLinkedElement(Connector connector, bool remove, Document activeDoc) {
            Log.AppendLine($"Remove decision - {remove}");
            Connector? linkedConnector = ConnectionUtils.GetConnectorConnectedWith(connector);

            if(connector.IsConnected & remove) {
                ElementId elementToBeDeleted = linkedConnector.Owner.Id;
                activeDoc.Delete(elementToBeDeleted);
                Log.AppendLine($"Removed elementId - {elementToBeDeleted}");
            }
            if(connector.IsConnected && !remove) {
                connector.DisconnectFrom(linkedConnector);
                Log.AppendLine($"Disconnected elementId - {linkedConnector.Owner.Id}");
            }

        }

        /// <summary>
        /// The connector pair is taken before AdjustPart runs on e1 against e0, then the pair's
        /// first connector is connected to its second. This routine also serves the mixed case
        /// where the curve was picked first.
        /// </summary>
        private void ConnectFittings(Element e0, Element e1, Document activeDoc) {
            Log.AppendLine("Start connecting fittings");
            Tuple<Connector, Connector> closestConnectors = e0.GetClosestConnectorsFrom(e1, false);
            ConnectionUtils.AdjustPart(e1, e0, activeDoc);
            closestConnectors.Item1.ConnectTo(closestConnectors.Item2);
            Log.AppendLine($"{closestConnectors.Item1.Owner.Id} connected to {closestConnectors.Item2.Owner.Id}");
        }

        /// <summary>
        /// Parallel axes are made collinear by moving el1 sideways onto the line of el0 and then
        /// joined straight. Otherwise el1 is moved so the closest points of the two axes coincide,
        /// and the joint takes an elbow.
        /// </summary>
        private void ConnectTwoLinearElements(Element el0, Element el1, Document activeDoc) {
            Log.AppendLine("Connecting Two Linear Elements");
            Line line1 = el0.GetLine();
            Line line2 = el1.GetLine();
            bool isLineParallel = Utils.AreLinesParallel(line1, line2);
            Log.AppendLine($"Are lines parallel - {isLineParallel}");
            Log.AppendLine("Transform linear elements");

            if(isLineParallel) {
                //Is parallel
                XYZ displacementVector = GetDisplacementVectorFromParallelLines(line1, line2);
                MoveElement(el1, activeDoc, displacementVector);

                ConnectParallelLinearElements(el0, el1, activeDoc);
                return;
            }

            Tuple<XYZ, XYZ> tangentPoints = GetTangentPoints(line1, line2);
            // A failure to compute the points was already reported; returning here leaves the
            // elements unjoined while the caller still commits the earlier deletions.
            if(tangentPoints is null)
                return;
            // Example: closest points (0,0,0) on line1 and (0,0,3) on line2 give (0,0,-3),
            // dropping el1 by 3 so its axis meets line1 at the origin.
            XYZ dv = tangentPoints.Item1 - tangentPoints.Item2;
            MoveElement(el1, activeDoc, dv);
            ConnectUnParallelLinearElements(el0, el1, activeDoc, tangentPoints.Item1);
        }

        /// <summary>
        /// Handles a mixed pair. If the curve was picked first it goes through ConnectFittings.
        /// Otherwise the curve e1 is moved so its connector line passes through the family
        /// connector's origin, adjusted to that point, and then the connectors are joined.
        /// </summary>
        private void ConnectLinearElementAndFitting(Element e0, Element e1, Document activeDoc) {
            Log.AppendLine("Connecting linear element and fitting");
            bool e0IsPipe = e0 is Pipe && e1 is FamilyInstance;
            if((e0 is Duct && e1 is FamilyInstance) || e0IsPipe) {
                Log.AppendLine("Linear element first");
                ConnectFittings(e0, e1, activeDoc);
                return;
            }
            Log.AppendLine("Fitting element first");
            FamilyInstance instance = e0 as FamilyInstance;
            var closestConnectors = instance.GetClosestConnectorsFrom(e1, false);
            var line1 = closestConnectors.Item1.GetLine();
            var line2 = closestConnectors.Item2.GetLine();
            var isParallel = Utils.AreLinesParallel(line1, line2);
            Log.AppendLine($"Are lines parallel - {isParallel}");
            XYZ displacementVector = XYZ.Zero;
            // The family connector origin is projected onto the curve connector's line, and the
            // difference moves e1 so the line runs through that origin. Example: origin (2,1,0)
            // and a line along the Y axis give a projection of (0,1,0) and a move of (2,0,0).
            if(!isParallel) {
                XYZ pointTwo = XYZ.Zero;
                // Unbounding lets the projection land beyond the ends of the connector line.
                line2.MakeUnbound();
                var endPoint = closestConnectors.Item1.Origin;
                pointTwo = line2.Project(closestConnectors.Item1.Origin).XYZPoint;
                Log.AppendLine("Finding displacementVector");
                displacementVector = endPoint - pointTwo;
            } else {
                displacementVector = GetDisplacementVectorFromParallelLines(line1, line2);
            }
            MoveElement(e1, activeDoc, displacementVector);
            ConnectionUtils.AdjustMepCurve(e1, instance, closestConnectors.Item1.Origin);
            Log.AppendLine("Connecting element");
            closestConnectors.Item1.ConnectTo(closestConnectors.Item2);
            Log.AppendLine($"{closestConnectors.Item1.Owner.Id} connected to {closestConnectors.Item2.Owner.Id}");
        }

        private void MoveElement(Element el1, Document activeDoc, XYZ displacementVector) {
            Log.AppendLine($"Moving element {el1.Id}");
            ElementTransformUtils.MoveElement(activeDoc, el1.Id, displacementVector);
        }

        /// <summary>
        /// Radii equal within 0.0001 get a union fitting, which DeleteUnion then removes by id;
        /// unequal radii get a transition fitting. Errors from either are reported and swallowed.
        /// </summary>
        private void ConnectParallelLinearElements(Element el0, Element el1, Document activeDoc) {
            Log.AppendLine($"Connecting element {el1.Id} to {el0.Id}");
            Tuple<Connector, Connector> closestConnectors = el0.GetClosestConnectorsFrom(el1, false);
            AdjustMepCurves(el0, el1, closestConnectors.Item1.Origin);
            var r0 = closestConnectors.Item1.Radius;
            var r1 = closestConnectors.Item2.Radius;

            if(r0.IsEqualTo(r1, 0.0001)) {
                Log.AppendLine("Join pipes + union");
                try {
                    FamilyInstance union = activeDoc.Create.NewUnionFitting(closestConnectors.Item1, closestConnectors.Item2);
                    activeDoc.DeleteUnion(union.Id);
                } catch(Exception ex) {
                    CatchInfo(ex);
                }
                return;
            }

            Log.AppendLine("Join pipes + transition");
            try {
                activeDoc.Create.NewTransitionFitting(closestConnectors.Item1, closestConnectors.Item2);
            } catch(Exception ex) {
                CatchInfo(ex);
            }
        }

        /// <summary>
        /// Both curves are adjusted to the shared point first, and the connector pair is looked up
        /// only afterwards, so the elbow is placed on the connectors as they stand after
        /// adjustment.
        /// </summary>
        private void ConnectUnParallelLinearElements(Element el0, Element el1, Document activeDoc, XYZ pointOnLine1) {
            Log.AppendLine($"Connecting element {el1.Id} to {el0.Id}");
            AdjustMepCurves(el0, el1, pointOnLine1);
            Log.AppendLine("Connecting + elbow fitting");
            Tuple<Connector, Connector> closestConnectors = el0.GetClosestConnectorsFrom(el1, false);
            try {
                activeDoc.Create.NewElbowFitting(closestConnectors.Item1, closestConnectors.Item2);
            } catch(Exception ex) {
                CatchInfo(ex);
            }
        }

        /// <summary>
        /// Adjusts each curve against the other toward the given point, el0 first; an error skips
        /// the remaining call and is only reported.
        /// </summary>
        private void AdjustMepCurves(Element el0, Element el1, XYZ pointOnLine1) {
            try {
                ConnectionUtils.AdjustMepCurve(el0, el1, pointOnLine1);
                ConnectionUtils.AdjustMepCurve(el1, el0, pointOnLine1);
            } catch(Exception ex) {
                CatchInfo(ex);
            }
        }

        /// <summary>
        /// Returns the first closest-point pair between the two lines, the point on line1 first, or
        /// null if the computation throws.
        /// </summary>
        private Tuple<XYZ, XYZ> GetTangentPoints(Line line1, Line line2) {
            Log.AppendLine("GetTangentPoints");
            IList<ClosestPointsPairBetweenTwoCurves> closestpoints = new List<ClosestPointsPairBetweenTwoCurves>();
            XYZ cp0;
            XYZ cp1;
            try {
                line1.ComputeClosestPoints(line2, false, false, true, out closestpoints);
            } catch(Exception ex) {
                CatchInfo(ex);
                return null;
            }
            cp0 = closestpoints.First().XYZPointOnFirstCurve;
            cp1 = closestpoints.First().XYZPointOnSecondCurve;

            return Tuple.Create(cp0, cp1);
        }

        /// <summary>
        /// Returns the vector that moves line2's second end point onto its perpendicular foot on
        /// line1 extended; for parallel lines this makes them collinear. Example: line1 along X at
        /// y=0 and end point (5,2,0) give a foot of (5,0,0) and a vector of (0,-2,0). MakeUnbound
        /// changes the passed line1 itself.
        /// </summary>
        private XYZ GetDisplacementVectorFromParallelLines(Line line1, Line line2) {
            Log.AppendLine("GetParallelDisplacementVector()");
            XYZ pointOne = XYZ.Zero;
            XYZ pointTwo = XYZ.Zero;
            line1.MakeUnbound();
            pointTwo = line2.GetEndPoint(1);
            pointOne = line1.Project(pointTwo).XYZPoint;
            return pointOne - pointTwo;
        }

        /// <summary>
        /// Shows the exception message in a warning dialog and logs both message and stack trace,
        /// then lets the caller carry on.
        /// </summary>
        private void CatchInfo(Exception ex) {
            TaskDialog warningTaskDialog = new TaskDialog("Direct Connector");
            warningTaskDialog.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
            warningTaskDialog.MainInstruction = ex.Message;
            warningTaskDialog.Show();
            Log.AppendLine(ex.Message);
            Log.AppendLine(ex.StackTrace);
        }


    }
}

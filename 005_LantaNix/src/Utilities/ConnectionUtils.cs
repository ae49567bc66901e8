using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LantaNix.Utilities
{
    public static class ConnectionUtils
    {
        #region Get 'MEP' connector methods

        /// <summary>
        /// Orders three connectors so that the first two face each other and the third one is the remaining connector.
        /// </summary>
        /// <param name="connectorsIn">An unordered list of three Connectors</param>
        /// <returns>A Connector array of ordered connectors, or null if no two connectors face each other.</returns>
        public static Autodesk.Revit.DB.Connector[] GetTeeConnectorsInOrder(this List<Autodesk.Revit.DB.Connector> connectorsIn)
        {
            Connector[] outResults = new Connector[3];
            // Assumes exactly three connectors; fewer throws an index error, and any beyond the
            // third are never paired. The list passed in is mutated: the matched pair is removed
            // from it.
            for (int i = 0; i < 3; i++)
            {
                var connectorLoop = connectorsIn[i];
                var basisZ = connectorLoop.CoordinateSystem.BasisZ;
                for (int j = 0; j < 3; j++)
                {
                    if (i == j) continue;
                    var otherConnLoop = connectorsIn[j];
                    var otherBasisZ = otherConnLoop.CoordinateSystem.BasisZ;
                    // Two connectors face each other when their Z bases are opposite, within about
                    // one degree (0.01745 rad) of a straight angle. For example, an angle of 3.13
                    // rad differs from pi by 0.0116 and passes.
                    if (Math.Abs(basisZ.AngleTo(otherBasisZ) - Math.PI) < 0.01745)
                    {
                        outResults[0] = connectorLoop;
                        outResults[1] = otherConnLoop;
                        connectorsIn.Remove(connectorLoop);
                        connectorsIn.Remove(otherConnLoop);
                        // After the facing pair is removed, the first entry left is taken as the
                        // branch connector.
                        outResults[2] = connectorsIn.First();
                        return outResults;
                    }
                }
            }
            // No facing pair was found, so callers that index into the result must check for null
            // first.
            return null;
        }

        /// <summary>
        /// Get the closest connectors from two elements.
        /// </summary>
        /// <param name="pipe1">First MEP Curve.</param>
        /// <param name="pipe2">Second MEP Curve.</param>
        /// <returns>An Connector array with closest connectors from two MEP Curves.</returns>
        public static Autodesk.Revit.DB.Connector[] GetClosestConnectors(this MEPCurve pipe1, MEPCurve pipe2)
        {
            Dictionary<Autodesk.Revit.DB.Connector[], double> distList = new Dictionary<Autodesk.Revit.DB.Connector[], double>();
            foreach (var conPipe1 in pipe1.ConnectorManager.UnusedConnectors.Cast<Autodesk.Revit.DB.Connector>())
            {
                foreach (var conPipe2 in pipe2.ConnectorManager.UnusedConnectors.Cast<Autodesk.Revit.DB.Connector>())
                {
                    // Each pair is keyed by a fresh array, so keys never collide. If either curve
                    // has no unused connectors the dictionary stays empty.
                    distList.Add(new Autodesk.Revit.DB.Connector[] { conPipe1, conPipe2 }, conPipe1.Origin.DistanceTo(conPipe2.Origin));
                }
            }
            // FirstOrDefault on an empty sequence yields a default pair whose Key is null, which
            // the next line turns into a null result.
            KeyValuePair<Autodesk.Revit.DB.Connector[], double> shortDist = distList.OrderBy(x => x.Value).FirstOrDefault();
            if (shortDist.Key == null) return null;
            return shortDist.Key;
        }

        /// <summary>
        /// Gets the closest connectors from 3 pipes.
        /// </summary>
        /// <param name="pipe1">The first pipe.</param>
        /// <param name="pipe2">The second pipe.</param>
        /// <param name="pipe3">The third pipe.</param>
        /// <returns>An array with the 3 closest connectors</returns>
        public static Autodesk.Revit.DB.Connector[] GetClosestConnectors(this MEPCurve pipe1, MEPCurve pipe2, MEPCurve pipe3)
        {
            Dictionary<Autodesk.Revit.DB.Connector[], double> distList = new Dictionary<Autodesk.Revit.DB.Connector[], double>();
            foreach (var conPipe1 in pipe1.ConnectorManager.UnusedConnectors.Cast<Autodesk.Revit.DB.Connector>())
            {
                foreach (var conPipe2 in pipe2.ConnectorManager.UnusedConnectors.Cast<Autodesk.Revit.DB.Connector>())
                {
                    // The third slot stays empty until the closest pair is known, and is filled
                    // afterwards from pipe3.
                    distList.Add(new Autodesk.Revit.DB.Connector[] { conPipe1, conPipe2, null }, conPipe1.Origin.DistanceTo(conPipe2.Origin));
                }
            }
            var shortestDist = distList.OrderBy(x => x.Value).FirstOrDefault().Key;
            if (shortestDist == null) return null;
            // The third connector is the unused connector of pipe3 nearest to pipe1's chosen
            // connector. It stays null if pipe3 has no unused connector.
            shortestDist[2] = pipe3.ConnectorManager.UnusedConnectors.Cast<Autodesk.Revit.DB.Connector>().OrderBy(x => x.Origin.DistanceTo(shortestDist[0].Origin)).FirstOrDefault();
            return shortestDist;
        }

        /// <summary>
        /// Gets the interconnected connectors from the parameter <see cref="FamilyInstance"/>.
        /// </summary>
        /// <param name="fi">The <see cref="FamilyInstance"/> to get connectors from.</param>
        /// <returns>A list of the <see cref="Connector"/>s to which the connectors of the parameter are connected to</returns>
        public static List<Autodesk.Revit.DB.Connector> GetInterConnectedConnectors(this FamilyInstance fi)
        {
            // Returns null rather than an empty list when the instance has no MEP model, so
            // callers must handle both.
            if (fi.MEPModel is null) return null;
            List<Autodesk.Revit.DB.Connector> result = new List<Autodesk.Revit.DB.Connector>();
            IEnumerable<Autodesk.Revit.DB.Connector> fiConnectors = fi.MEPModel.ConnectorManager.Connectors.Cast<Autodesk.Revit.DB.Connector>();
            foreach (var conFi in fiConnectors.Where(x => x.IsConnected))
            {

                // Can add null when the connector's only references are MEP systems or its own
                // owner.
                Autodesk.Revit.DB.Connector pipeCon = GetConnectorConnectedWith(conFi);
                result.Add(pipeCon);
            }
            return result;
        }

        /// <summary>
        /// Gets the interconnected connectors from pipes which are connected with the parameter <see cref="Pipe"/>.
        /// </summary>
        /// <param name="pipeInstance">The <see cref="Pipe"/> instance.</param>
        /// <returns>A collection with the connectors of the pipes connected to the parameter</returns>
        public static List<Autodesk.Revit.DB.Connector> GetInterConnectedConnectorsFromPipes(this Autodesk.Revit.DB.Plumbing.Pipe pipeInstance)
        {
            List<Autodesk.Revit.DB.Connector> result = new List<Autodesk.Revit.DB.Connector>();
            IEnumerable<Autodesk.Revit.DB.Connector> pipeConnectors = pipeInstance.ConnectorManager.Connectors.Cast<Autodesk.Revit.DB.Connector>();
            foreach (var con in pipeConnectors.Where(x => x.IsConnected))
            {
                // Null entries are possible, as in GetInterConnectedConnectors.
                var fiCon = GetConnectorConnectedWith(con);
                result.Add(fiCon);
            }
            return result;
        }

        /// <summary>
        /// Gets the interconnected pipes from.
        /// </summary>
        /// <param name="fi">The fi.</param>
        /// <returns>List&lt;ElementId&gt;.</returns>
        public static List<ElementId> GetInterconnectedPipesFrom(this FamilyInstance fi)
        {
            if (fi.MEPModel is null) return null;
            List<ElementId> result = new List<ElementId>();

            var fiConnectors = fi.MEPModel.ConnectorManager.Connectors.Cast<Autodesk.Revit.DB.Connector>();
            foreach (var conFi in fiConnectors.Where(x => x.IsConnected))
            {

                var pipeCon = GetConnectorConnectedWith(conFi);
                // A null partner here throws, because Owner is read without a check.
                if (pipeCon.Owner is Pipe)
                {
                    result.Add(pipeCon.Owner.Id);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the interconnected mep curves from the parameter <see cref="FamilyInstance"/>.
        /// </summary>
        /// <param name="fi">The <see cref="FamilyInstance"/> to get connectors from.</param>
        /// <returns>A list of the <see cref="ElementId"/>s of the MEP Curves connected to the parameter</returns>
        public static List<ElementId> GetInterconnectedMepCurvesFrom(FamilyInstance fi)
        {
            if (fi.MEPModel is null) return null;
            List<ElementId> result = new List<ElementId>();

            var fiConnectors = fi.MEPModel.ConnectorManager.Connectors.Cast<Autodesk.Revit.DB.Connector>();
            foreach (var conFi in fiConnectors.Where(x => x.IsConnected))
            {

                var pipeCon = GetConnectorConnectedWith(conFi);
                // MEPCurve covers pipes, ducts, conduits and cable trays, unlike the Pipe-only
                // filter in GetInterconnectedPipesFrom.
                if (pipeCon.Owner is MEPCurve)
                {
                    result.Add(pipeCon.Owner.Id);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the interconnected families from the parameter <see cref="FamilyInstance"/>.
        /// </summary>
        /// <param name="fi">The <see cref="FamilyInstance"/> to get connectors from.</param>
        /// <returns>A list of the <see cref="ElementId"/>s of the components connected to the parameter</returns>
        public static List<ElementId> GetInterconnectedFamiliesFrom(this FamilyInstance fi)
        {
            if (fi.MEPModel is null) return null;
            List<ElementId> result = new List<ElementId>();

            var fiConnectors = fi.MEPModel.ConnectorManager.Connectors.Cast<Autodesk.Revit.DB.Connector>();
            foreach (var conFi in fiConnectors.Where(x => x.IsConnected))
            {

                var pipeCon = GetConnectorConnectedWith(conFi);
                if (pipeCon.Owner is FamilyInstance)
                {
                    result.Add(pipeCon.Owner.Id);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the interconnected Family Instances from pipe connected to the parameter <see cref="MEPCurve"/>.
        /// </summary>
        /// <param name="pipeInstance">The <see cref="MEPCurve"/> instance.</param>
        /// <returns>A list of the <see cref="ElementId"/>s of the Family Instances connected to the parameter</returns>
        public static List<ElementId> GetInterconnectedFamiliesFromPipe(this MEPCurve pipeInstance)
        {
            List<ElementId> result = new List<ElementId>();
            IEnumerable<Autodesk.Revit.DB.Connector> pipeConnectors = pipeInstance.ConnectorManager.Connectors.Cast<Autodesk.Revit.DB.Connector>();
            foreach (var con in pipeConnectors.Where(x => x.IsConnected))
            {
                // Reads Owner without a null check, so a connector linked only to a system would
                // throw.
                var pipeCon = GetConnectorConnectedWith(con);
                if (pipeCon.Owner is FamilyInstance)
                {
                    result.Add(pipeCon.Owner.Id);
                }
            }
            return result;
        }
        #endregion 

        #region Break and Adjust

        /// <summary>
        /// Breaks the parameter <see cref="Conduit"/> at the parameter <see cref="XYZ"/>, reorienting the first part, 
        /// copying it in the <see cref="XYZ"/> point and reordering the second part.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="conduitId">The identifier of the conduit to break.</param>
        /// <param name="breakPoint">The point to break.</param>
        /// <param name="disconnect">if set to <c>true</c> [disconnect].</param>
        /// <returns>The <see cref="ElementId"/> of the new conduit</returns>
        public static ElementId BreakConduit(Document doc, ElementId conduitId, XYZ breakPoint, bool disconnect = false)
        {
            Element conduit = doc.GetElement(conduitId);
            LocationCurve lc = conduit.Location as LocationCurve;
            XYZ p1 = lc.Curve.GetEndPoint(0);
            XYZ p2 = lc.Curve.GetEndPoint(1);

            // The copy is offset by breakPoint minus p1, which puts its start at the break point
            // before it is reshaped. For example, with p1 at (0,0,0) and the break at (4,0,0), the
            // copy moves 4 along X.
            ICollection<ElementId> ids = ElementTransformUtils.CopyElement(doc, conduit.Id, breakPoint - p1);
            ElementId newId = ids.First();

            // The original keeps p1 up to the break point, and the copy spans from the break point
            // to p2. Since p2 was read before the reshaping, the copy still reaches the old far
            // end.
            AdjustMepCurve(conduit, p1, breakPoint, disconnect);
            AdjustMepCurve(doc.GetElement(newId), breakPoint, p2, disconnect);

            return newId;
        }

        /// <summary>
        /// Adjusts the parameter <see cref="MEPCurve"/>, reorienting it to the parameter <see cref="XYZ"/>.
        /// </summary>
        /// <param name="mepCurve">The MEP Curve to adjust.</param>
        /// <param name="p1">The first point for the <see cref="MEPCurve"/>.</param>
        /// <param name="p2">The second point for the <see cref="MEPCurve"/>.</param>
        /// <param name="disconnect">if set to <c>true</c> disconnect the connected elements of parameter.</param>
        public static void AdjustMepCurve(this Element mepCurve, XYZ p1, XYZ p2, bool disconnect)
        {
            // Disconnecting before the curve is reassigned lets the ends move freely instead of
            // dragging connected parts along.
            if (disconnect) Disconnect(mepCurve);

            var lc = mepCurve.Location as LocationCurve;
            lc.Curve = Line.CreateBound(p1, p2);
        }

        /// <summary>
        /// Adjusts the parameter <see cref="Pipe"/>, reorienting it to the closest <see cref="Connector"/>s from an <see cref="Element"/> 
        /// and preserving the slope if the second parameter is true.
        /// </summary>
        /// <param name="pipeToAdjust">The pipe to adjust.</param>
        /// <param name="elementToAdjustTo">The element to adjust to.</param>
        /// <param name="preserveSlope">if set to <c>true</c> [preserve slope].</param>
        public static void AdjustPipe(Pipe pipeToAdjust, Element elementToAdjustTo, bool preserveSlope)
        {
            var cons = GetClosestConnectorsFrom(pipeToAdjust, elementToAdjustTo);
            var opposite = GetOppositeConnector(pipeToAdjust, cons);
            // Connector 0 is treated as the curve's start and connector 1 as its end. The moved
            // end takes the target element's connector origin.
            var p1 = opposite.Id == 0 ? opposite.Origin : cons.Item2.Origin;
            var p2 = opposite.Id == 1 ? opposite.Origin : cons.Item2.Origin;

            if (preserveSlope)
            {
                double slope = InformationUtils.GetSlope(pipeToAdjust);
                double fiDist = InformationUtils.GetPlanDistance(p1, p2);
                // Keeps the end opposite the moved connector fixed and recomputes the height of
                // the moved end from the plan distance. For example, with slope 0.02 and a plan
                // distance of 10, the moved end sits 0.2 above or below the fixed one. The sign
                // depends on which end moves.
                if (cons.Item1.Id == 1)
                    p1 = new XYZ(p1.X, p1.Y, p2.Z + fiDist * (- slope));
                else
                    p2 = new XYZ(p2.X, p2.Y, p1.Z + fiDist * slope);
            }

            var lc = pipeToAdjust.Location as LocationCurve;
            lc.Curve = Line.CreateBound(p1, p2);
        }

        /// <summary>
        /// Adjusts the parameter <see cref="Element"/>, moving it to the second parameter <see cref="Element"/>.
        /// </summary>
        /// <param name="moving">The element to move.</param>
        /// <param name="fixedPlace">The element that will remain unmoved.</param>
        /// <param name="activeDoc">The document.</param>
        public static void AdjustPart(Element moving, Element fixedPlace, Document activeDoc)
        {
            Tuple<Connector, Connector> cons = GetClosestConnectorsFrom(moving, fixedPlace); 
            // Moves the whole element so that its closest free connector lands on the fixed
            // element's closest free connector. Rotation is not changed.
            var translation = cons.Item2.Origin - cons.Item1.Origin;
            ElementTransformUtils.MoveElement(activeDoc, moving.Id, translation);
        }
        #endregion

        #region Union methods

        /// <summary>
        /// Deletes the <see cref="FamilyInstance"/> union, 
        /// leaving only a stright <see cref="MEPCurve"/> 
        /// if the <see cref="FamilyInstance"/> is connected to two <see cref="MEPCurve"/>s.
        /// </summary>
        /// <param name="doc">The document instance.</param>
        /// <param name="unionId">The element to delete.</param>
        public static bool DeleteUnion(this Document doc, ElementId unionId)
        {
            var union = doc.GetElement(unionId) as FamilyInstance;
            // Only a union with exactly two connected, non-skipped MEP curves gets its pipes
            // merged. Any other union is simply deleted.
            if (IsUnionConnectedWith2LoosePipes(union, out var pipes))
            {
                // End data is captured before deletion, because the pipes' connector links vanish
                // once the union is removed.
                EndInfo tmpPipe1 = GetPairedEndInfo(pipes.Keys.ElementAt(0), union);
                EndInfo tmpPipe2 = GetPairedEndInfo(pipes.Keys.ElementAt(1), union);
                if (doc.Delete(unionId).Count > 0)
                {
                    // Deleting the union can cascade to the pipes, so merging goes ahead only if
                    // both pipes still exist.
                    int elmsCount = pipes.Keys.Where(x => doc.GetElement(x) != null).Count();
                    if (elmsCount == 2)
                    {
                        // The first pipe is removed, and the second is stretched between the two
                        // outer end points, so it spans the whole former run.
                        doc.Delete(pipes.Keys.ElementAt(0));
                        MEPCurve pipe = doc.GetElement(pipes.Keys.ElementAt(1)) as MEPCurve;
                        AdjustMepCurve(pipe, tmpPipe1.EndPoint, tmpPipe2.EndPoint, true);
                        // Regenerate so the reshaped curve's connectors sit at their new positions
                        // before the closest-connector search in Connect runs.
                        doc.Regenerate();
                        // Reconnects each outer end only to a fitting that still exists. The
                        // connection is made by proximity, not by a stored connector.
                        if (tmpPipe1.ConnectedWith != null && pipe != null && doc.GetElement(tmpPipe1.ConnectedWith.Id) != null)
                            ConnectionUtils.Connect(pipe, tmpPipe1.ConnectedWith);
                        if (tmpPipe2.ConnectedWith != null && pipe != null && doc.GetElement(tmpPipe2.ConnectedWith.Id) != null)
                            ConnectionUtils.Connect(pipe, tmpPipe2.ConnectedWith);
                        doc.Regenerate();
                    }
                    return true;
                }
                else
                    return false;
            }
            else return doc.Delete(unionId).Count > 0;
        }

        /// <summary>
        /// End information for different end on MEP Curves.
        /// </summary>
        /// <seealso cref="System.Object" />
        public class EndInfo
        {
            /// <summary>
            /// Gets or sets the end point.
            /// </summary>
            /// <value>The end point.</value>
            public XYZ EndPoint { get; set; }
            /// <summary>
            /// Gets or sets the connector with.
            /// </summary>
            /// <value>The connected element.</value>
            public FamilyInstance ConnectedWith { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="EndInfo"/> class.
            /// </summary>
            /// <param name="endPoint">The end point.</param>
            /// <param name="connectedWith">The connected element.</param>
            public EndInfo(XYZ endPoint, FamilyInstance connectedWith)
            {
                this.EndPoint = endPoint;
                this.ConnectedWith = connectedWith;
            }
        }

        #endregion

        #region Connect and Disconnect

        /// <summary>
        /// Connects the closest not connected <see cref="Connector"/>s of two <see cref="Element"/>s.
        /// </summary>
        /// <param name="el1">The first element.</param>
        /// <param name="el2">The second element.</param>
        public static void Connect(Element el1, Element el2)
        {
            var closestCons = GetClosestConnectorsFrom(el1, el2);
            // Throws if either element has no free connector, because the search then returns
            // null.
            closestCons.Item1.ConnectTo(closestCons.Item2);
        }

        /// <summary>
        /// Gets the clostest connectors of two Elements.
        /// </summary>
        /// <param name="el1">The first element.</param>
        /// <param name="el2">The second element.</param>
        /// <returns>A tuple with the closest connectors </returns>
        public static Tuple<Connector, Connector> GetClosestConnectorsFrom(this Element el1, Element el2, bool? used = false)
        {
            // With the default false only unused connectors are paired, true gives only connected
            // ones, and null gives all of them.
            var el1Conns = GetConnectors(el1, used);

            var el2Conns = GetConnectors(el2, used);

            var tuples = from e1C in el1Conns
                         from e2C in el2Conns
                         select new
                         {
                             el1C = e1C,
                             el2C = e2C,
                             dist = e1C.Origin.DistanceTo(e2C.Origin)
                         };
            // Returns null when either side has no matching connectors.
            return tuples.OrderBy(x => x.dist).Select(x => new Tuple<Connector, Connector>(x.el1C, x.el2C)).FirstOrDefault();
        }

        /// <summary>
        /// Gets the closest pair of a connector from the list and a connector of the element.
        /// </summary>
        /// <returns>A tuple with the list's connector first, or null when either side has none</returns>
        public static Tuple<Connector, Connector> ClosestConnectorsFrom(this List<Connector> connectors, Element el)
        {
            var elConns = GetConnectors(el);
            return connectors.SelectMany(c => elConns.Select(e => new Tuple<Connector, Connector>(c, e)))
                .OrderBy(t => t.Item1.Origin.DistanceTo(t.Item2.Origin)).FirstOrDefault();
        }

        public static Tuple<Connector, Connector> GetClosestAndPositionedConnectorsFrom(Element el1, Element el2, bool? used = false)
        {
            // Only pairs whose Z bases are within 5.1 degrees of opposite count as positioned to
            // meet.
            double tolerance = 0.08901179185171079; // 5.1 degrees in radians

            var el1Conns = GetConnectors(el1, used);

            var el2Conns = GetConnectors(el2, used);

            var tuples = from e1C in el1Conns
                         from e2C in el2Conns
                         select new
                         {
                             el1C = e1C,
                             el2C = e2C,
                             dist = e1C.Origin.DistanceTo(e2C.Origin),
                             angle = e1C.CoordinateSystem.BasisZ.AngleTo(e2C.CoordinateSystem.BasisZ)
                         };
            // Facing connectors are filtered first, then the nearest of those is chosen. The
            // result is null when no pair faces.
            tuples = tuples.Where(a => (Math.Abs(Math.PI - a.angle) < tolerance));
            return tuples.OrderBy(x => x.dist).Select(x => new Tuple<Connector, Connector>(x.el1C, x.el2C)).FirstOrDefault();
        }

        /// <summary>
        /// Gets the connectors from <see cref="Element"/>.
        /// </summary>
        /// <param name="el">The element.</param>
        /// <param name="used">If set to <c>true</c> [used].</param>
        /// <returns>A collection with the connectors.</returns>
        public static IEnumerable<Connector> GetConnectors(this Element el, bool? used = null)
        {
            var cm = GetConnectorManager(el);
            // Elements without MEP connectors yield an empty sequence instead of null.
            if (cm == null) return Enumerable.Empty<Connector>();
            
            if (!used.HasValue)
                return cm.Connectors.Cast<Connector>();

            if (used == true)
                return cm.Connectors.Cast<Connector>().Where(c => c.IsConnected);
            else
                return cm.UnusedConnectors.Cast<Connector>();
        }

        /// <summary>
        /// Gets the opposite <see cref="Connector"/>.
        /// </summary>
        /// <param name="elementWith2Connectors">The element with 2 connectors.</param>
        /// <param name="closestCons">The closest connectors.</param>
        /// <returns><see cref="Connector"/>.</returns>
        public static Connector GetOppositeConnector(Element elementWith2Connectors, Tuple<Connector, Connector> closestCons)
        {
            // Intended for two-connector elements: it returns the first connector whose Id differs
            // from the matched one. It throws if there is none.
            return GetConnectors(elementWith2Connectors).Where(c => c.Id != closestCons.Item1.Id).First();
        }

        /// <summary>
        /// Adjusts the parameter <see cref="MEPCurve"/>, reorienting it to the closest <see cref="Connector"/>s of an <see cref="Element"/>.
        /// </summary>
        /// <param name="mepCurve">The MEP Curve to adjust.</param>
        /// <param name="e">The element whose closest connector will be chosen.</param>
        public static void AdjustMepCurve(this Element mepCurve, Element e, XYZ newEnd)
        {
            var closestCons = GetClosestConnectorsFrom(mepCurve, e);
            var oppositeCon = GetOppositeConnector(mepCurve, closestCons);
            // Connector Id 0 maps to the start point and Id 1 to the end, so the kept end stays in
            // place and the other end becomes newEnd.
            var p1 = oppositeCon.Id == 0 ? oppositeCon.Origin : newEnd;
            var p2 = oppositeCon.Id == 1 ? oppositeCon.Origin : newEnd;
            // Leaves the curve unchanged when the new length would be shorter than the
            // application's short-curve tolerance, because creating such a line would fail.
            if (p1.IsAlmostEqualTo(p2) || p1.DistanceTo(p2) < mepCurve.Document.Application.ShortCurveTolerance)
            {
                return;
            }
            if (mepCurve.Location is LocationCurve lc)
                lc.Curve = Line.CreateBound(p1, p2);
        }

        /// <summary>
        /// Disconnects the specified element.
        /// </summary>
        /// <param name="el">The element.</param>
        public static void Disconnect(Element el)
        {
            // With used left null every connector is listed, and IsConnected then filters them.
            var cons = GetConnectors(el);
            foreach (Connector c in cons)
            {
                if (c.IsConnected)
                    c.DisconnectFrom(GetConnectorConnectedWith(c));
            }
        }

        #endregion

        #region private methods and classes

        /// <summary>
        /// Gets the <see cref="ConnectorManager"/> of <see cref="Element"/>
        /// </summary>
        /// <param name="el">The element</param>
        /// <returns>A <see cref="ConnectorManager"/> for the parameter</returns>
        private static ConnectorManager GetConnectorManager(Element el)
        {
            ConnectorManager cm = null;
            if (el is MEPCurve)
                cm = (el as MEPCurve).ConnectorManager;
            else if (el is FamilyInstance)
                cm = (el as FamilyInstance).MEPModel?.ConnectorManager;
            return cm;
        }

        /// <summary>
        /// Creates a tee from 3 pipes and return the <see cref="ElementId"/> of the created <see cref="FamilyInstance"/> if it is created.
        /// </summary>
        /// <param name="activeDoc">The document.</param>
        /// <param name="p0">The first pipe.</param>
        /// <param name="p1">The second pipe.</param>
        /// <param name="p2">The third pipe. from which a <see cref="FamilyInstance"/> is created</param>
        public static ElementId CreateTeeFrom3Pipes(Document activeDoc, Pipe p0, Pipe p1, Pipe p2)
        {
            var closestCons = GetClosestConnectors(p0, p1, p2);
            if (closestCons == null || closestCons[2] == null) return ElementId.InvalidElementId;
            var connectors = GetTeeConnectorsInOrder(closestCons.ToList());
            if (connectors == null) return ElementId.InvalidElementId;

            return CreateTeeFrom3OrderedConnectors(activeDoc, connectors[0], connectors[1], connectors[2]);
        }

        /// <summary>
        /// Creates a tee from 3 connectors and returns the <see cref="ElementId"/> of the created <see cref="FamilyInstance"/>.
        /// </summary>
        /// <param name="activeDoc">The document.</param>
        /// <param name="c0">The first connector.</param>
        /// <param name="c1">The second connector.</param>
        /// <param name="c2">The third connector.</param>
        public static ElementId CreateTeeFrom3OrderedConnectors(Document activeDoc, Connector c0, Connector c1, Connector c2)
        {
            var pa = c0.CoordinateSystem.BasisZ.AngleTo(c2.CoordinateSystem.BasisZ);
            // When the branch is perpendicular to the main run (within 0.001 rad), the connectors
            // can go straight to NewTeeFitting.
            if (Math.Abs(pa - (Math.PI / 2)) < 0.001)
                return activeDoc.Create.NewTeeFitting(c0, c1, c2).Id;

            //target connector is the connector with a different coordinate system
            Connector mainC1, mainC2, newC;

            mainC1 = c0; mainC2 = c1; newC = c2;

            MEPCurve mc1 = activeDoc.GetElement(mainC1.Owner.Id) as MEPCurve;
            MEPCurve mc2 = activeDoc.GetElement(newC.Owner.Id) as MEPCurve;
            MEPCurve mainElm = activeDoc.GetElement(mainC2.Owner.Id) as MEPCurve;


            LocationCurve lc1 = mc1.Location as LocationCurve;
            LocationCurve lc2 = mc2.Location as LocationCurve;
            var v1 = lc1.Curve.GetEndPoint(0) - lc1.Curve.GetEndPoint(1);
            // v2 points from the branch pipe's far end toward the branch connector, whichever end
            // that connector sits on.
            var v2 = c2.Origin.IsAlmostEqualTo(lc2.Curve.GetEndPoint(0)) ? c2.Origin - lc2.Curve.GetEndPoint(1) : c2.Origin - lc2.Curve.GetEndPoint(0);
            // Measures how far the branch deviates from the main run's direction. The tee is
            // attempted only near 45, 90 or 135 degrees, each with a 3-degree margin.
            var angle = UnitConversionUtils.ConvertFromInternalUnits(Math.Abs(v1.AngleTo(v2) - Math.PI), BelvodorUnit.Degrees);
            if (!((angle >= 42 && angle <= 48 || angle >= 87 && angle <= 93 || angle >= 132 && angle <= 138)))
                return ElementId.InvalidElementId;

            Autodesk.Revit.DB.Line l1 = Autodesk.Revit.DB.Line.CreateUnbound(mainC1.Origin, v1);
            Autodesk.Revit.DB.Line l2 = Autodesk.Revit.DB.Line.CreateUnbound(newC.Origin, v2);
            IList<ClosestPointsPairBetweenTwoCurves> close = new List<ClosestPointsPairBetweenTwoCurves>();
            // Closest points of the two unbounded axes, used to see whether the branch actually
            // meets the main line.
            l1.ComputeClosestPoints(l2, false, false, false, out close);
            var closest = close.First();
            var dist = UnitConversionUtils.ConvertFromInternalUnits(closest.Distance, BelvodorUnit.Millimeters);
            // Branch axes more than 5 mm from the main axis are rejected with an exception rather
            // than an invalid id.
            if (dist > 5)
                throw new ApplicationException($"Cannot insert a tee because inersecting pipes have an offset of {dist} mm");
            var temppointB2 = closest.XYZPointOnFirstCurve;

            // Crossing twice gives a direction perpendicular to v1 that lies in the plane of the
            // two runs. It is the direction a perpendicular stub takes.
            var v3 = v1.CrossProduct(v2);
            v3 = v1.CrossProduct(v3);

            MEPCurve sourcePipe = c1.Owner as MEPCurve;
            ElementId typeId = GetSystemTypeId(c0, c1, c2);

            // A temporary stub 5 units long starts at the point on the main axis, so a regular
            // perpendicular tee can be made.
            var end = Utils.GetPointAtDistance(temppointB2, v3, 5);

            MEPCurve newPipe = null;
            switch (sourcePipe)
            {
                case Pipe p:
                    newPipe = Pipe.Create(activeDoc, typeId, sourcePipe.GetTypeId(), sourcePipe.ReferenceLevel.Id, temppointB2, end);
                    break;
                case Duct duct:
                    newPipe = Duct.Create(activeDoc, typeId, sourcePipe.GetTypeId(), sourcePipe.ReferenceLevel.Id, temppointB2, end);
                    break;
                case Conduit c:
                    newPipe = Conduit.Create(activeDoc, sourcePipe.GetTypeId(), temppointB2, end, sourcePipe.ReferenceLevel.Id);
                    break;
                // Other curve types leave newPipe null, and the loop below would then throw.
                default: break;
            }

            //in case the pipe will be repositioned, we verify the pipetype first.
            foreach (Autodesk.Revit.DB.Connector con in newPipe.ConnectorManager.Connectors)
            {
                if (con.Shape == ConnectorProfileType.Round)
                {
                    // The stub is sized to match the branch curve, so the tee gets the branch
                    // size.
                    newPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(mc2.Diameter);
                }
                else
                {
                    newPipe.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).Set(mc2.Width);
                    newPipe.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).Set(mc2.Height);
                }
            }
            // Now the connectors are sorted relative to our new pipe.
            Autodesk.Revit.DB.Connector[] closestCons = GetClosestConnectors(mc1, newPipe, mainElm);
            // The stub stands in for the real branch. It becomes the third connector once the
            // facing main connectors are found.
            Autodesk.Revit.DB.Connector[] teeCons = GetTeeConnectorsInOrder(closestCons.ToList());

            ElementId dnFiId = ElementId.InvalidElementId;
            if (teeCons == null)
            {
                activeDoc.Delete(newPipe.Id);
                return dnFiId;
            }

            try
            {
                dnFiId = activeDoc.Create.NewTeeFitting(teeCons[0], teeCons[1], teeCons[2]).Id;
            }
            catch
            {
                throw;
            }
            finally
            {
                // The stub is always deleted, whether or not the tee was created.
                activeDoc.Delete(newPipe.Id);
            }

            Autodesk.Revit.DB.FamilyInstance dnFi = activeDoc.GetElement(dnFiId) as FamilyInstance;

            // Assumes the tee family's branch connector has Id 3 and a main connector has Id 2.
            Autodesk.Revit.DB.Connector currentCoonector = GetConnectors(dnFi).First(x => x.Id == 3);

            //set orientation of our new family
            Autodesk.Revit.DB.Connector d = GetConnectors(dnFi).First(x => x.Id == 2);
            // Turns the branch connector so the tee aligns with the real branch direction. Then
            // the branch is connected.
            double angle1 = d.CoordinateSystem.BasisZ.AngleTo(-newC.CoordinateSystem.BasisZ);
            currentCoonector.Angle = angle1;
            newC.ConnectTo(currentCoonector);

            return dnFiId;
        }

        /// <summary>
        /// Gets the system typeId from the owner of connector 0 if it is valid, otherwise from connector 1, otherwise from connector 2.
        /// </summary>
        /// <param name="c0">The connector 0.</param>
        /// <param name="c1">The connector 1.</param>
        /// <param name="c2">The connector 2.</param>
        /// <returns>The system typeId</returns>
        private static ElementId GetSystemTypeId(Autodesk.Revit.DB.Connector c0, Autodesk.Revit.DB.Connector c1, Autodesk.Revit.DB.Connector c2)
        {
            ElementId typeId = ElementId.InvalidElementId;
            if (c1.Owner is Pipe)
            {
                var p1 = c1.Owner as Pipe;
                // Assumes all three owners share c1's curve type. A mixed set throws on the null
                // cast.
                var sysId1 = (c0.Owner as Pipe).get_Parameter(BuiltInParameter.RBS_PIPE_SYSTEM_TYPE_PARAM).AsElementId();
                var sysId2 = (c1.Owner as Pipe).get_Parameter(BuiltInParameter.RBS_PIPE_SYSTEM_TYPE_PARAM).AsElementId();
                var sysId3 = (c2.Owner as Pipe).get_Parameter(BuiltInParameter.RBS_PIPE_SYSTEM_TYPE_PARAM).AsElementId();

                // The first valid system type wins, in the order c0, c1, c2. Conduits keep
                // InvalidElementId.
                if (sysId1 != ElementId.InvalidElementId)
                    typeId = sysId1;
                else if (sysId2 != ElementId.InvalidElementId) typeId = sysId2;
                else typeId = sysId3;
            }
            else if (c1.Owner is Duct)
            {
                var d1 = c1.Owner as Duct;
                var sysDId1 = (c0.Owner as Duct).get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM).AsElementId();
                var sysDId2 = (c1.Owner as Duct).get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM).AsElementId();
                var sysDId3 = (c2.Owner as Duct).get_Parameter(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM).AsElementId();

                if (sysDId1 != ElementId.InvalidElementId)
                    typeId = sysDId1;
                else if (sysDId2 != ElementId.InvalidElementId) typeId = sysDId2;
                else typeId = sysDId3;
            }

            return typeId;
        }

        private static EndInfo GetPairedEndInfo(ElementId pipeId, FamilyInstance union)
        {
            var doc = union.Document;
            var pipe = doc.GetElement(pipeId);
            foreach (Connector c in GetConnectors(pipe))
            {
                var unionPipeCon = GetConnectorConnectedWith(c);
                // Skips the end joined to the union and returns the pipe's other end together with
                // whatever fitting sits there, if any.
                if (unionPipeCon != null && unionPipeCon.Owner.Id == union.Id)
                {
                    continue;
                }
                else
                {
                    if (unionPipeCon == null) return new EndInfo(c.Origin, null);
                    return new EndInfo(c.Origin, unionPipeCon.Owner as FamilyInstance);
                }
            }
            // Null only if every connector of the pipe is joined to the union.
            return null;
        }

        private static bool IsUnionConnectedWith2LoosePipes(FamilyInstance union, out Dictionary<ElementId, Connector> pipes)
        {
            pipes = new Dictionary<ElementId, Connector>();
            var cm = union.MEPModel.ConnectorManager;

            // Requires exactly two connectors, both in use.
            if (cm.Connectors.Size != 2 || cm.UnusedConnectors.Size > 0)
                return false;

            int cnt = 0;
            foreach (Connector con in cm.Connectors)
            {
                var pipeCon = GetConnectorConnectedWith(con);
                // Pinned, grouped or assembly members are excluded, so such unions are deleted
                // without merging.
                if (pipeCon.Owner is MEPCurve p && !ElementShouldBeSkipped(p))
                {
                    cnt++;
                    pipes.Add(p.Id, pipeCon);
                }
            }
            return cnt == 2;
        }

        public static Tuple<Connector, Connector> GetFarthestConnectors(this IEnumerable<Connector> connectors)
        {
            Dictionary<Autodesk.Revit.DB.Connector[], double> distList = new Dictionary<Autodesk.Revit.DB.Connector[], double>();
            foreach (var connector in connectors)
            {
                // Includes self-pairs at distance zero. An empty input makes Last throw.
                foreach (var otherConnector in connectors.ToList())
                {
                    distList.Add(new Connector[] { connector, otherConnector }, connector.Origin.DistanceTo(otherConnector.Origin));
                }
            }
            var longestDist = distList.OrderBy(x => x.Value).Last();

            var resultTuple = Tuple.Create(longestDist.Key[0], longestDist.Key[1]);
            return resultTuple;
        }

        private static bool ElementShouldBeSkipped(Element instance)
        {
            // Elements that are pinned, or belong to a group or an assembly, are treated as not to
            // be modified.
            return (instance.Pinned || instance.GroupId != ElementId.InvalidElementId
                 || instance.AssemblyInstanceId != ElementId.InvalidElementId);
        }

        /// <summary>
        /// Gets the <see cref="Connector"/> of another element that the parameter is connected with, ignoring systems.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <returns>The connected <see cref="Connector"/>, or null if there is none.</returns>
        public static Connector GetConnectorConnectedWith(this Connector connector)
        {
            // Skips the connector's own owner and any MEP system references, leaving the physical
            // partner.
            return connector.AllRefs.Cast<Connector>().FirstOrDefault(x => x.Owner.Id != connector.Owner.Id && !(x.Owner is MEPSystem));
        }

        #endregion
    }
}

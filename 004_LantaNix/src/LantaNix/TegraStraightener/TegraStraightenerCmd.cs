/*
 * Straightens tilted chamber family instances in a Revit selection so each stands vertical, then
 * shifts the attached pipe network to close the gaps. RealExecute picks the chambers out of the
 * selection, records the lowest pipe or family instance, and inside one transaction loops over the
 * chambers: each tilted chamber is disconnected, gets its invert parameter set, is rotated upright
 * or upside-down, and each former neighbour's connected network is moved and reconnected. Network
 * collection walks connectors recursively and stops at pinned elements and steep pipes, pruning
 * back toward a bounding chamber. Pipe slopes seen during collection are stored and compared after
 * commit for the summary dialog.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using LantaNix.ErrorManagement;
using LantaNix.TegraStraightener.Translations;
using LantaNix.Utilities;
using LantaNix.Utilities.Exceptions;
using LantaNix.Utilities.GUI;

namespace LantaNix.TegraStraightener
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for the command; the Transaction in
    /// RealExecute is what allows the model edits.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class TegraStraightenerCmd : AbstractCommand
    {
        private Document ActiveDoc
        {
            get
            {
                return CurrentContext.Doc;
            }
        }

        private LogFile Logger
        {
            get
            {
                return CurrentContext.LogFile;
            }
        }
        /// <summary>
        /// Assigned at the start of RealExecute; CancelWithDialog, the catch blocks and the abort
        /// check in StreightenChambers all use it, so it must be set before any of them runs.
        /// </summary>
        private IProgressDialogAbort ProgressWindow { get; set; }

        /// <summary>
        /// Set once per run before the transaction; AdjustConnectedNetwork uses it to decide which
        /// side of a gap stays fixed, so the network holding this element is not the one moved.
        /// </summary>
        private ElementId LowestElementId { get; set; }

        /// <summary>
        /// Filled by GetChambersIds and used both as the loop list and as the denominator in the
        /// progress and summary texts.
        /// </summary>
        private List<ElementId> ChamberIds { get; set; } = new List<ElementId>();
        /// <summary>
        /// Slope of each pipe at the moment it is first reached during network collection, keyed by
        /// id; later sightings do not overwrite it. GetSlopeChanges compares against these after
        /// commit.
        /// </summary>
        private Dictionary<ElementId, double> OriginalSlopes { get; } = new Dictionary<ElementId, double>();

        public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Selection sel = commandData.Application.ActiveUIDocument.Selection;
            ICollection<ElementId> selEls = sel.GetElementIds();
            Result result = Result.Succeeded;

            try
            {
                ProgressWindow = ProgWindowWrapper.DisplayProgWindow(TegraStraightenerDict.CollectingChambers, true);

                if (!selEls.Any())
                {
                    return CancelWithDialog(TegraStraightenerDict.Selection, TegraStraightenerDict.SelectionIsEmptySelectBelvodorChambersToInitiateFeature);
                }
                // Computed before the transaction and before the pinned and chamber checks; if the
                // selection holds no pipe or family instance, Aggregate has nothing to fold,
                // throws, and the general catch reports the error.
                LowestElementId = GetLowestElementId(selEls);

                // Rotation, deletion of transitions and network moves all happen inside this one
                // transaction; its final status is what DisplaySummary checks.
                using (Transaction t = new Transaction(ActiveDoc, "Straighten Chambers"))
                {
                    t.Start();

                    // Only the selected elements are checked here; pinned elements reached later
                    // through connectors are handled by IsRecursionTerminating instead of
                    // cancelling.
                    if (IsAnyElementPinned(selEls))
                    {
                        return CancelWithDialog(TegraStraightenerDict.Selection, TegraStraightenerDict.AtLeastOneElementInTheSelectionIsPinnedPleaseUnpinAllElementsBeforeStartingTheStraightener);
                    }

                    GetChambersIds(selEls, ChamberIds);

                    if (ChamberIds.Count == 0 || selEls.Count == 0)
                    {
                        return CancelWithDialog(TegraStraightenerDict.Selection, TegraStraightenerDict.PleaseSelectASystemIncludingBelvodorChambersBeforeStartingTheStraightener);
                    }

                    int straightened = StreightenChambers(ChamberIds, out List<ElementId> failedIds);

                    // Commit regenerates the model, so the progress text is switched before it.
                    ProgressWindow.UpdateProgressInfo(TegraStraightenerDict.Regenerating);

                    t.Commit();

                    // Read after Commit so that any status other than Committed produces the
                    // failure dialog instead of the summary.
                    TransactionStatus status = t.GetStatus();

                    ProgressWindow.Close();

                    DisplaySummary(straightened, status);
                }

                result = Result.Succeeded;
            }
            catch (ProcessAbortedByUserException)
            {
                // A user abort closes the window and reports Cancelled without going through
                // ErrorHandler, unlike other exceptions, which end as Failed.
                ProgressWindow?.Close();
                result = Result.Cancelled;
            }
            catch (Exception e)
            {
                ProgressWindow?.Close();
                ErrorHandler.HandleError(e);
                result = Result.Failed;
            }

            // Restores the user's original selection once the try/catch completes, including after
            // a caught exception.
            sel.SetElementIds(selEls);
            return result;
        }

        /// <summary>
        /// Keeps only pipes and family instances, takes the Z of each one's midpoint and folds to
        /// the minimum; the strict &lt; keeps the earlier element on ties. Example: midpoints at Z
        /// 3.0, 1.5 and 1.5 give the id of the first 1.5 element.
        /// </summary>
        private ElementId GetLowestElementId(IEnumerable<ElementId> elids)
        {
            return elids.Select(x => ActiveDoc.GetElement(x))
                .Where(e => e is Pipe || e is FamilyInstance)
                .Select(x => new {
                    Id = x.Id,
                    Z = Utils.GetMidPoint(x).Z
                })
                .Aggregate((curMin, x) => x.Z < curMin.Z ? x : curMin).Id;
        }

        private bool IsAnyElementPinned(ICollection<ElementId> selEls)
        {
            Logger.AppendLine("checking pinned elements");
            return selEls.Any(e => IsPinned(e));
        }

        private bool IsPinned(ElementId elid)
        {
            return ActiveDoc.GetElement(elid).Pinned;
        }

        /// <summary>
        /// Closes the progress window before the modal dialog and always reports Cancelled; callers
        /// return this result straight away.
        /// </summary>
        private Result CancelWithDialog(string title, string mainInstruction)
        {
            ProgressWindow.Close();
            TaskDialog.Show(title, mainInstruction);
            return Result.Cancelled;
        }

        /// <summary>
        /// Appends into the passed list rather than replacing it, so a second call would add the
        /// same ids again.
        /// </summary>
        private void GetChambersIds(ICollection<ElementId> selEls, List<ElementId> chambersId)
        {
            foreach (ElementId elid in selEls)
            {
                Logger.AppendLine($"verifying element: {elid}");
                if (IsChamber(elid))
                {
                    chambersId.Add(elid);
                }
            }
        }

        /// <summary>
        /// A chamber is a family instance whose type carries the shared parameter with this GUID
        /// set to integer 1; a missing parameter, no value or any other integer means not a
        /// chamber. Non-family elements return false before any lookup.
        /// </summary>
        private bool IsChamber(ElementId elid)
        {
            Element el = ActiveDoc.GetElement(elid);
            if (!(el is FamilyInstance))
            {
                return false;
            }
            Logger.AppendLine("checking IsChamber parameter");
            Parameter param = ActiveDoc.GetElement(el.GetTypeId()).get_Parameter(new Guid("eea007bb-3d91-4dab-91d3-89a40955d226"));
            if (param == null || !param.HasValue || param.AsInteger() != 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles chambers in list order. Chambers already pointing straight up are counted
        /// without changes; the others go through disconnect, invert parameter, rotation, network
        /// realignment, reconnection and the post-check. The result is chambers counted minus
        /// failures: 5 chambers, 2 already upright and 1 failing the check give 4. The abort flag
        /// is polled once per chamber and returns 0 at once.
        /// </summary>
        private int StreightenChambers(List<ElementId> chambersId, out List<ElementId> failedIds)
        {
            failedIds = new List<ElementId>();
            int chambersCount = 0;
            int failedCount = 0;

            foreach (ElementId elid in chambersId)
            {
                if (ProgressWindow.AbortFlag)
                {
                    return 0;
                }

                Logger.AppendLine($"straightening element: {elid}");

                if (ActiveDoc.GetElement(elid) is FamilyInstance fi)
                {
                    chambersCount++;
                    ProgressWindow.UpdateProgressInfo
                        (TegraStraightenerDict.StraighteningChambers + chambersCount.ToString()
                        + " / " + ChamberIds.Count.ToString(), chambersCount, ChamberIds.Count);
                    Transform transform = fi.GetTransform();
                    // IsAlmostEqualTo tolerates tiny deviations, so nearly upright chambers are
                    // left alone; an exactly upside-down chamber does not match and goes through
                    // the steps, where only its invert parameter changes because the rotation
                    // angle is zero.
                    if (!transform.BasisZ.IsAlmostEqualTo(XYZ.BasisZ))
                    {
                        ValidateChamberPosition(transform, out XYZ verticalAxis, out bool negativeChamber);
                        Logger.AppendLine("disconecting pipes from chamber");
                        // Neighbours are gathered before Disconnect, since afterwards the chamber
                        // has no connections to query; this call may also delete equal-size
                        // transitions and fit their pipe to the chamber.
                        IEnumerable<ElementId> partIds = GetInterconnectedPartsFrom(fi);
                        ConnectionUtils.Disconnect(fi);
                        SetInvertParameter(fi, negativeChamber);
                        // Networks are realigned only after rotation, because the gap offsets are
                        // measured from the rotated chamber's connectors.
                        RotateChamber(fi, transform, verticalAxis);
                        ReconnectParts(fi, partIds);
                        if (!HasProcessSucceded(fi))
                        {
                            failedIds.Add(fi.Id);
                            failedCount++;
                        }
                    }
                }
            }

            return chambersCount - failedCount;
        }

        /// <summary>
        /// Chooses the target axis: +Z when the chamber's local Z has a positive or zero vertical
        /// part, -Z when it points downward, so a tilted chamber turns to the nearer vertical.
        /// Example: BasisZ (0, 0.17, -0.98) has Z &lt; 0, giving target -Z and negativeChamber
        /// true.
        /// </summary>
        private void ValidateChamberPosition(Transform transform, out XYZ verticalAxis, out bool negativeChamber)
        {
            verticalAxis = XYZ.BasisZ;
            negativeChamber = false;
            Logger.AppendLine("checking if chamber position is negative");
            if (transform.BasisZ.Z < 0)
            {
                verticalAxis *= -1;
                negativeChamber = true;
            }
        }

        /// <summary>
        /// Returns the ids to reconnect after rotation: the directly connected pipes and families,
        /// except that a transition with equal radii is deleted and replaced in the list by the
        /// first pipe connected to it, which is then fitted to the chamber. A transition with no
        /// connected pipe stays in the list.
        /// </summary>
        private IEnumerable<ElementId> GetInterconnectedPartsFrom(FamilyInstance chamber)
        {
            List<ElementId> pipeIds = ConnectionUtils.GetInterconnectedPipesFrom(chamber);
            List<ElementId> famIds = ConnectionUtils.GetInterconnectedFamiliesFrom(chamber);
            List<ElementId> partIds = pipeIds.Concat(famIds).ToList();

            foreach (ElementId famId in famIds)
            {
                if (ActiveDoc.GetElement(famId) is FamilyInstance fi && IsEqualTransition(fi))
                {
                    ElementId pipeId = ConnectionUtils.GetInterconnectedPipesFrom(fi).FirstOrDefault();
                    if (pipeId != null)
                    {
                        partIds.Remove(famId);
                        partIds.Add(pipeId);
                        ActiveDoc.Delete(fi.Id);
                        ConnectionUtils.AdjustPipe(ActiveDoc.GetElement(pipeId) as Pipe, chamber, true);
                    }
                }
            }
            return partIds;
        }

        /// <summary>
        /// Only transitions whose first two connectors have equal radii count; connectors are read
        /// by index 0 and 1, so at least two are expected.
        /// </summary>
        private bool IsEqualTransition(FamilyInstance fi)
        {
            if (GetPartType(fi) == PartType.Transition)
            {
                IEnumerable<Connector> connectors = ConnectionUtils.GetConnectors(fi);
                return Utils.LengthsAreEqual(connectors.ElementAt(0).Radius, connectors.ElementAt(1).Radius);
            }
            return false;
        }

        /// <summary>
        /// Reads the part type from the family rather than the instance or type, and falls back to
        /// -1 cast to PartType when the parameter is missing or has no value.
        /// </summary>
        private PartType GetPartType(FamilyInstance instance)
        {
            Parameter partTypeParameter = instance.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
            if (partTypeParameter != null && partTypeParameter.HasValue)
            {
                return (PartType)partTypeParameter.AsInteger();
            }
            return (PartType)(-1);
        }

        /// <summary>
        /// Writes only when the current value is the opposite one: 0 becomes 1 for a downward
        /// chamber, 1 becomes 0 for an upward one, and any other integer is left as is. A missing
        /// parameter just logs and returns.
        /// </summary>
        private void SetInvertParameter(FamilyInstance famInst, bool negativeChamber)
        {
            Logger.AppendLine($"{famInst.Id} - {famInst.Symbol.FamilyName} - set invert parameter");
            Parameter invertParam = GetInvertParameter(famInst);
            if (invertParam == null)
            {
                Logger.AppendLine($"{famInst.Symbol.FamilyName} - invertParam N/A");
                return;
            }
            if (negativeChamber == true)
            {
                if (invertParam.AsInteger() == 0)
                {
                    invertParam.Set(1);
                }
            }
            else
            {
                if (invertParam.AsInteger() == 1)
                {
                    invertParam.Set(0);
                }
            }
        }

        /// <summary>
        /// Two-step lookup: the type parameter with this GUID holds the name of an instance
        /// parameter, which is then looked up by that name on the instance. Returns null when the
        /// type parameter is absent or empty, otherwise whatever LookupParameter finds for that
        /// name.
        /// </summary>
        private Parameter GetInvertParameter(FamilyInstance famInst)
        {
            Parameter invertNameParam = ActiveDoc.GetElement(famInst.GetTypeId()).get_Parameter(new Guid("40c9b340-39e2-472d-be96-a622603844db"));
            if (invertNameParam != null && invertNameParam.HasValue)
            {
                string invertName = invertNameParam.AsString();
                return famInst.LookupParameter(invertName);
            }
            else
            {
                Logger.AppendLine($"{famInst.Symbol.FamilyName} - invertNameParam N/A");
            }
            return null;
        }

        /// <summary>
        /// Rotates about an unbound line through the location point, perpendicular to both current
        /// and target Z, by the angle between them. Example: BasisZ (0, sin 10°, cos 10°) against
        /// +Z gives angle 10° and cross product (sin 10°, 0, 0), an axis along X; a positive
        /// rotation about a × b turns a onto b. Parallel or opposite vectors give a zero cross
        /// product and no rotation.
        /// </summary>
        private void RotateChamber(FamilyInstance famInst, Transform transform, XYZ verticalAxis)
        {
            Logger.AppendLine("rotating chamber");
            XYZ point = (famInst.Location as LocationPoint).Point;

            double angle = transform.BasisZ.AngleTo(verticalAxis);

            XYZ vector = transform.BasisZ.CrossProduct(verticalAxis);
            if (!vector.IsZeroLength())
            {
                Line axis = Line.CreateUnbound(point, vector);
                ElementTransformUtils.RotateElement(ActiveDoc, famInst.Id, axis, angle);
            }
        }

        /// <summary>
        /// Each part's network is moved into place before Connect, so the connectors meet when the
        /// connection is made; parts are processed in the order GetInterconnectedPartsFrom returned
        /// them.
        /// </summary>
        private void ReconnectParts(FamilyInstance chamber, IEnumerable<ElementId> partIds)
        {
            Logger.AppendLine("reconnecting pipes with chamber");

            foreach (ElementId partId in partIds)
            {
                Element el = ActiveDoc.GetElement(partId);
                AdjustConnectedNetwork(el, chamber);
                ConnectionUtils.Connect(el, chamber);
            }
        }

        /// <summary>
        /// Closes the gap between one former neighbour and the rotated chamber by moving the
        /// network reachable from the part by the offset between the closest part and chamber
        /// connectors. If that network contains the selection's lowest element, the chamber side is
        /// collected instead and moved by the opposite offset, so the lowest element stays put.
        /// When pruning leaves nothing to move, the last excluded element is fitted to the chamber
        /// through AdjustPipe or AdjustPart.
        /// </summary>
        private void AdjustConnectedNetwork(Element el, FamilyInstance chamber)
        {
            List<ElementId> network = new List<ElementId>();
            List<ElementId> excludedParts = new List<ElementId>();
            CollectConnectedElIdsRecursive(el, network, excludedParts);

            var closestConnectors = ConnectionUtils.GetClosestConnectorsFrom(el, chamber, false);
            XYZ vector = closestConnectors.Item2.Origin - closestConnectors.Item1.Origin;

            if (network.Contains(LowestElementId))
            {
                Logger.AppendLine("reset network, start from chamber");
                network.Clear();
                // excludedParts is kept from the first walk, so elements pruned there stay out of
                // the chamber-side network too.
                CollectConnectedElIdsRecursive(chamber, network, excludedParts);
                vector = -vector;
            }

            if (network.Count > 0)
            {
                ElementTransformUtils.MoveElements(ActiveDoc, network, vector);
            }
            else
            {
                Logger.AppendLine("adjusting pipe excluded from network");
                Element excluded = ActiveDoc.GetElement(excludedParts.LastOrDefault());
                // if pipe is excluded from network, lock its position with the chamber
                if (excluded is Pipe pipe)
                {
                    ConnectionUtils.AdjustPipe(pipe, chamber, false);
                    return;
                }
                else
                {
                    Logger.AppendLine("adjusting part excluded from network");
                    // otherwise lock part position with the chamber
                    ConnectionUtils.AdjustPart(excluded, chamber, ActiveDoc);
                }
            }
        }

        /// <summary>
        /// Depth-first walk over connectors. Each element is added once, and pipes also get their
        /// first-seen slope stored. A neighbour is visited only if it is not yet in the network and
        /// IsRecursionTerminating returns false; that check has side effects, pruning part of the
        /// collected network into excludedParts, so the final network can be smaller than what was
        /// walked.
        /// </summary>
        private void CollectConnectedElIdsRecursive(Element el, List<ElementId> network, List<ElementId> excludedParts)
        {
            ElementId elid = el.Id;
            if (!excludedParts.Contains(elid) && !network.Contains(elid))
            {
                Logger.AppendLine($"adding {elid} to network recursively");
                network.Add(elid);
            }
            else
            {
                return;
            }
            if (el is Pipe pipe && !OriginalSlopes.ContainsKey(elid))
            {
                OriginalSlopes.Add(elid, InformationUtils.GetSlope(pipe));
            }

            foreach (Connector conAny in ConnectionUtils.GetConnectors(el, true))
            {
                Element connectedTo = ConnectionUtils.GetConnectorConnectedWith(conAny).Owner;
                if (!excludedParts.Contains(elid) && !network.Contains(connectedTo.Id) && !IsRecursionTerminating(connectedTo, network, excludedParts))
                {
                    CollectConnectedElIdsRecursive(connectedTo, network, excludedParts);
                }
            }
        }

        /// <summary>
        /// Pinned elements and pipes steeper than 45° are boundaries: the walk does not enter them,
        /// and they are excluded along with the path back toward a chamber. A pinned chamber prunes
        /// in chamber mode, a pinned non-chamber uses the other mode of ShouldElementBeExcluded,
        /// and a steep pipe always uses chamber mode.
        /// </summary>
        private bool IsRecursionTerminating(Element el, List<ElementId> network, List<ElementId> excludedParts)
        {
            if (el.Pinned)
            {
                Logger.AppendLine($"element {el.Id} is pinned");
                bool startFromChamber = IsChamber(el.Id);
                ReduceNetworkToPreviousChamberRecursive(el, network, excludedParts, startFromChamber, true);
                return true;
            }
            if (el is Pipe pipe && IsPipeMoreThan45Deg(pipe))
            {
                Logger.AppendLine($"element {el.Id} is pipe > 45 deg");
                ReduceNetworkToPreviousChamberRecursive(el, network, excludedParts, true, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Marks the element excluded and removes it from the network, then spreads to connected
        /// elements still in the network while ShouldElementBeExcluded allows, so the excluded
        /// region grows back from the boundary.
        /// </summary>
        private void ReduceNetworkToPreviousChamberRecursive(Element el, List<ElementId> network, List<ElementId> excludedParts, bool startFromChamber, bool firstRun = false)
        {
            Logger.AppendLine($"removing {el.Id} from network recursively");
            excludedParts.Add(el.Id);
            network.Remove(el.Id);

            foreach (Connector conAny in ConnectionUtils.GetConnectors(el, true))
            {
                Element connectedTo = ConnectionUtils.GetConnectorConnectedWith(conAny).Owner;
                if (network.Contains(connectedTo.Id) && !excludedParts.Contains(connectedTo.Id) && ShouldElementBeExcluded(connectedTo, startFromChamber, excludedParts))
                {
                    ReduceNetworkToPreviousChamberRecursive(connectedTo, network, excludedParts, startFromChamber);
                }
            }
        }

        /// <summary>
        /// Decides where pruning stops. In chamber mode it excludes every non-chamber and every
        /// rigid chamber, stopping at a flexible one (tee, elbow, cross or multiport). Otherwise it
        /// excludes non-chambers, and chambers only until a flexible chamber is already excluded.
        /// Example in chamber mode: pipe, rigid chamber, pipe are excluded up to a tee chamber,
        /// which stays in the network.
        /// </summary>
        private bool ShouldElementBeExcluded(Element el, bool startFromChamber, List<ElementId> excludedParts)
        {
            ElementId elid = el.Id;
            bool isChamber = IsChamber(elid);
            if (startFromChamber)
            {
                return !isChamber || (isChamber && !IsChamberFlexible(el as FamilyInstance));
            }
            return (isChamber && !ListContainsFlexChamber(excludedParts)) || !isChamber;
        }

        private bool IsChamberFlexible(FamilyInstance chamber)
        {
            PartType partType = GetPartType(chamber);
            return partType == PartType.Tee || partType == PartType.Elbow || partType == PartType.Cross || partType == PartType.MultiPort;
        }

        private bool ListContainsFlexChamber(List<ElementId> excludedParts)
        {
            return excludedParts.Any(id => IsChamber(id) && IsChamberFlexible(ActiveDoc.GetElement(id) as FamilyInstance));
        }

        /// <summary>
        /// Post-check after rotation: the chamber must point straight up or down, and when its
        /// invert parameter has a value, 1 must go with down and any other value with up. No
        /// parameter, or one without a value, needs only the vertical orientation. Example: BasisZ
        /// equal to -Z with the parameter at 0 fails.
        /// </summary>
        private bool HasProcessSucceded(FamilyInstance famInst)
        {
            bool vertical = false; bool negativeChamber = false; bool? negativeParam = null;

            Transform transform = famInst.GetTransform();
            vertical = transform.BasisZ.IsAlmostEqualTo(XYZ.BasisZ) || transform.BasisZ.IsAlmostEqualTo(-XYZ.BasisZ);
            negativeChamber = transform.BasisZ.Z < 0;

            Parameter invertParam = GetInvertParameter(famInst);
            if (invertParam != null && invertParam.HasValue)
            {
                negativeParam = invertParam.AsInteger() == 1;
            }
            bool positiveTransformAndParam = vertical && !negativeChamber && negativeParam.HasValue && !negativeParam.Value;
            bool negativeTransformAndParam = vertical && negativeChamber && negativeParam.HasValue && negativeParam.Value;
            bool noParam = !negativeParam.HasValue && vertical;
            return positiveTransformAndParam || negativeTransformAndParam || noParam;
        }

        /// <summary>
        /// Compares rise with horizontal run between the curve end points, so steeper than 45°
        /// means |dz| strictly greater than the run. Example: dx 3 and dy 4 give run 5; dz 6 is
        /// steep, dz 5 is not.
        /// </summary>
        private bool IsPipeMoreThan45Deg(Pipe pipe)
        {
            Curve curve = (pipe.Location as LocationCurve).Curve;
            XYZ vector = curve.GetEndPoint(0) - curve.GetEndPoint(1);
            double horizontalLength = new XYZ(vector.X, vector.Y, 0).GetLength();
            return Math.Abs(vector.Z) > horizontalLength;
        }

        /// <summary>
        /// Any status other than Committed shows only the failure warning. Otherwise it reports
        /// straightened out of ChamberIds.Count, and if any recorded pipe slope changed, lists
        /// those ids as integers and adds a clipboard link and warning icon; without slope changes
        /// there is no command link, so the clipboard branch is not reached.
        /// </summary>
        private void DisplaySummary(int straightened, TransactionStatus status)
        {
            if (status != TransactionStatus.Committed)
            {
                DisplayFailedSummary();
                return;
            }

            TaskDialog tdsummary = new TaskDialog(TegraStraightenerDict.Finished);
            tdsummary.MainInstruction = straightened.ToString() + TegraStraightenerDict.OutOf + ChamberIds.Count.ToString() + TegraStraightenerDict.SelectedBelvodorChambersHaveBeenStraightenedNetworkHasBeenAlignedToTheLowestChamberInSelectionWithTheSlopesPreserved;
            IEnumerable<ElementId> slopeChanges = GetSlopeChanges();
            if (slopeChanges.Count() > 0)
            {
                tdsummary.MainContent = TegraStraightenerDict.SomePipesChangedSlopeDuringStraighteningProcessPleaseVerifyItForTheBelowMentionedElementIds + Environment.NewLine;
                tdsummary.MainContent += string.Join(", ", slopeChanges.Select(x => $"{x.Value}"));
                tdsummary.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, TegraStraightenerDict.CopyReportToClipboard);
                tdsummary.CommonButtons = TaskDialogCommonButtons.Close;
                tdsummary.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
            }

            if (tdsummary.Show() == TaskDialogResult.CommandLink1)
                System.Windows.Forms.Clipboard.SetText(tdsummary.MainInstruction + Environment.NewLine + tdsummary.MainContent);
        }

        /// <summary>
        /// Lazy sequence: every enumeration re-reads the current slope of each recorded pipe, so
        /// the Count and Join in DisplaySummary each query the model again. Differences are judged
        /// with Utils.LengthsAreEqual, the same tolerance helper used for connector radii.
        /// </summary>
        private IEnumerable<ElementId> GetSlopeChanges()
        {
            foreach (ElementId elid in OriginalSlopes.Keys)
            {
                if (
                    !Utils.LengthsAreEqual(InformationUtils.GetSlope(ActiveDoc.GetElement(elid) as Pipe), OriginalSlopes[elid])
                    )
                {
                    yield return elid;
                }
            }
        }

        private void DisplayFailedSummary()
        {
            GuiUtils.ShowWarningDialog(TegraStraightenerDict.Failure, TegraStraightenerDict.ChambersCouldNotBeStraightenedForTheSelectionItIsPossibleThatSomeOfTheSelectedElementsAreConstrainedDisallowingThePluginToMoveTheSystemTryToTemporarilyDisconnectTheSystemAtTheSpotWhereYouWouldLikeToStopTheStraighteningProcessAndConnectItAgainAfterCompletion);
        }
    }
}

/*
 * Converts the selected pipes, conduits and pipe fittings to a chosen PipeType. All edits happen
 * inside one Revit transaction group, so the run becomes a single undo step. ChangeType runs the
 * steps in order: it builds a map from old to new diameters, collects info objects and deletes
 * unions, disconnects everything, rebuilds the elements through ObjectRestorer, swaps family
 * symbols, then reconnects the recorded pairs and saves a JSON report of items that were not
 * converted. InfosCollector and ObjectRestorer receive this instance and share its properties.
 * PipesDiametersFromTo must be filled before RestoreObjects creates FamilySymbolFinder, which
 * ChangeFamilies then uses. A DocumentChanged handler collects transitions created along the way,
 * and those get their own symbol change at the end.
 */
#nullable enable

using System.Drawing.Printing;
using System.Runtime.ExceptionServices;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using LantaNix.App.Data;
using LantaNix.ErrorManagement;
using LantaNix.PipeTypeChange.GUI;
using LantaNix.PipeTypeChange.Translations;
using LantaNix.Utilities;
using LantaNix.Utilities.Exceptions;
using LantaNix.Utilities.GUI;
using System.Runtime.CompilerServices;
using LantaNix.PipeTypeChange.Data;
using System.Linq;
using Autodesk.Revit.UI.Events;

namespace LantaNix.PipeTypeChange.Logic
{
    /// <summary>
    /// Holds the state of one conversion run; create a new instance for each run, because the
    /// selection sets and info lists are changed while the run proceeds.
    /// </summary>
    public class TypeChangeProcess
    {
        internal List<ElementId> SelectedPipes { get; set; }
        internal List<ElementId> SelectedConduits { get; set; }
        /// <summary>
        /// The collection expression builds a new HashSet, so RemoveUnions can drop deleted union
        /// ids without changing the collector's own family set.
        /// </summary>
        internal HashSet<ElementId> SelectedFamilies { get; set; }
        /// <summary>
        /// Null until ManageObjects runs; unions that fail to delete are removed from this list in
        /// RemoveUnions.
        /// </summary>
        internal List<UnionInfo> UnionInfos { get; set; }
        internal List<TeeInfo> TeeInfos { get; set; }
        internal List<BendInfo> BendInfos { get; set; }
        /// <summary>
        /// PipeInfos, BendInfos, TeeInfos and TransitionInfos are filled by ManageObjects;
        /// ConnectAllConnectors reads their Id, ConnectedFamilies and ConnectedPipes to rebuild
        /// connections.
        /// </summary>
        internal List<PipeInfo> PipeInfos { get; set; }
        internal List<TransitionInfo> TransitionInfos { get; set; }
        /// <summary>
        /// Category ids that IsMatchingCategory checks when the DocumentChanged handler decides
        /// whether a new element is a transition to track.
        /// </summary>
        internal List<ElementId> MatchingCategories { get; set; }
        internal Document ActiveDoc { get; set; }
        internal ExternalCommandData CommandData { get; set; }
        /// <summary>
        /// Every element that could not be converted or reconnected is added here, and ChangeType
        /// saves the list as the JSON report.
        /// </summary>
        public List<ErrorItemInfo> NonConvertedItemInfos { get; set; } = [];

        internal LogFile Log => Context.Current.LogFile;

        /// <summary>
        /// Null until ChangeType shows the window; later methods use the null-forgiving operator,
        /// so they can only run after that point.
        /// </summary>
        internal IProgressDialogAbort? ProgressWindow { get; set; }
        /// <summary>
        /// Filled by ThisDocument_DocumentChanged with transitions that appear during the run, then
        /// converted in ChangeFamiliesCreatedDuringConversion.
        /// </summary>
        internal List<ElementId> AddedTransitions { get; set; } = [];
        internal int Counter { get; set; }
        /// <summary>
        /// Computed on each read, so the total grows as transitions are added. For example, 3
        /// families, 5 pipes and 2 added transitions give 10. Conduits are not counted.
        /// </summary>
        internal int TotalCount => SelectedFamilies.Count + SelectedPipes.Count + AddedTransitions.Count;
        /// <summary>
        /// Assigned in RestoreObjects; ChangeFamilies depends on it, so it must run after
        /// RestoreObjects.
        /// </summary>
        public FamilySymbolFinder FamilySymbolFinder { get; private set; }
        public bool LowerDiameterPriority { get; set; }

        /// <summary>
        /// Keys are old diameters and values are new ones, both in internal units. ChangeTypeOf
        /// looks up exact double keys, so a diameter that differs even slightly finds no entry and
        /// is left unchanged.
        /// </summary>
        internal Dictionary<double, double> PipesDiametersFromTo { get; set; } = [];

        /// <summary>
        /// Starts as an identity map over every selected id.
        /// </summary>
        internal Dictionary<ElementId, ElementId> Replacements { get; private set; }= [];


        
        /// <summary>
        /// Copies the selection into this run's state and resolves the active document from the
        /// command data.
        /// </summary>
        public TypeChangeProcess(ExternalCommandData commandData, SelectionCollector selectionCollector, bool lowerDiameterPriority)
        {
            this.SelectedPipes = selectionCollector.SelectedPipes;
            this.SelectedFamilies = [.. selectionCollector.SelectedFamilies];
            this.SelectedConduits = selectionCollector.SelectedConduits;
            this.MatchingCategories = selectionCollector.MatchingCategories;
            this.CommandData = commandData;
            this.ActiveDoc = this.CommandData.Application.ActiveUIDocument.Document;
            LowerDiameterPriority = lowerDiameterPriority;
            // ToDictionary throws if the same id appears in more than one of the three lists.
            Replacements = SelectedPipes.Concat(SelectedFamilies).Concat(SelectedConduits).ToDictionary(k => k, k => k);
        }

        /// <summary>
        /// Returns Succeeded when every step completes, Cancelled when
        /// ProcessAbortedByUserException is raised, and Failed for any other exception after
        /// passing it to ErrorHandler.
        /// </summary>
        public Result ChangeType(PipeType selectedPipeType)
        {
            Result result = Result.Succeeded;
            bool failuresProcessingEvent = false;
            try
            {
                // If an exception leaves this block before Assimilate, disposing the started group
                // rolls back every nested transaction, so the document is left unchanged.
                using (TransactionGroup tRansactionGroup = new(ActiveDoc, "Change Type"))
                {
                    tRansactionGroup.Start();

                    ProgressWindow = ProgWindowWrapper.DisplayProgWindow(PipeTypeChangeDict.ChangeTypeProgress, true);

                    // Subscribed before any edit, so transitions that Revit creates during restore
                    // or reconnect are recorded in AddedTransitions.
                    CommandData.Application.Application.DocumentChanged += ThisDocument_DocumentChanged;

                    // The pre-increment makes the first progress step 1 of TotalCount.
                    ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.Converting, ++Counter, TotalCount);

                    // Union merges conduits into the pipe set and drops any id that appears in
                    // both.
                    PipeDiameterFromToCollector pipeDiameterFromToCollector = new(ActiveDoc, SelectedPipes.Union(SelectedConduits), SelectedFamilies, selectedPipeType, LowerDiameterPriority);

                    PipesDiametersFromTo = pipeDiameterFromToCollector.CollectPipesDiametersFromTo();

                    // Info objects must be collected while the original connections still exist,
                    // because the next step removes them.
                    ManageObjects(selectedPipeType);

                    DisconnectAllConnectors();

                    RestoreObjects(selectedPipeType);

                    // The swallower is attached only for the family swap and reconnect steps; the
                    // flag makes finally detach it only when it was attached.
                    CommandData.Application.Application.FailuresProcessing += AppEvent_FailuresProcessing_Handler;
                    failuresProcessingEvent = true;

                    ChangeFamilies(selectedPipeType, SelectedFamilies, AddedTransitions);

                    ConnectAllConnectors();

                    // Saving the report writes data into the document, so it needs its own
                    // transaction inside the group.
                    using (Transaction transaction = new(ActiveDoc, "Serialize families to Json"))
                    {
                        transaction.Start();
                        Log.AppendLine("Serialising to json");
                        var reportStorage = new JsonReportStorage(PipeTypeChangeDict.ChangeTypeReportName);
                        reportStorage.Save(ActiveDoc, NonConvertedItemInfos, true);
                        transaction.Commit();
                    }

                    ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.Regenerating, TotalCount, TotalCount);

                    tRansactionGroup.Assimilate();
                }
                // This runs only on success; the catch blocks use ?. because the exception may
                // come before the window exists.
                ProgressWindow.Close();
            }
            catch (ProcessAbortedByUserException)
            {
                ProgressWindow?.Close();
                result = Result.Cancelled;
            }
            catch (Exception ex)
            {
                ProgressWindow?.Close();
                ErrorHandler.HandleError(ex);
                result = Result.Failed;
            }
            finally
            {
                // Detached whatever the outcome, so the handler does not keep firing on later
                // edits after this run.
                CommandData.Application.Application.DocumentChanged -= ThisDocument_DocumentChanged;
                if (failuresProcessingEvent)
                {
                    CommandData.Application.Application.FailuresProcessing -= AppEvent_FailuresProcessing_Handler;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a (owner, partner) pair for each recorded connection of pipes, bends, tees and
        /// transitions; union infos are not included. Each remaining pair is then connected in its
        /// own transaction. Pairs whose elements are gone or already joined are skipped; pairs that
        /// cannot be joined are reported as disconnected.
        /// </summary>
        private void ConnectAllConnectors()
        {
            Log.AppendLine("Make Connection Pairs");
            
            // Placeholder; it is replaced by the distinct query below.
            IEnumerable<ConnectionPair> cps = [];

            List<ConnectionPair> connectionPairs = new();
            foreach ((PipeInfo info, ElementId elid) in from PipeInfo info in PipeInfos
                                                           from ElementId elid in info.ConnectedFamilies
                                                           select (info, elid))
            {
                ConnectionPair cp = new();
                cp.Id1 = info.Id;
                cp.Id2 = elid;
                connectionPairs.Add(cp);
            }
            foreach ((BendInfo info, ElementId elid) in from BendInfo info in BendInfos
                                                          from ElementId elid in info.ConnectedFamilies
                                                          select (info, elid))
            {
                ConnectionPair cp = new();
                cp.Id1 = info.Id;
                cp.Id2 = elid;
                connectionPairs.Add(cp);
            }
            foreach ((BendInfo info, ElementId elid) in from BendInfo info in BendInfos
                                                        from ElementId elid in info.ConnectedPipes
                                                        select (info, elid))
            {
                ConnectionPair cp = new();
                cp.Id1 = info.Id;
                cp.Id2 = elid;
                connectionPairs.Add(cp);
            }
            foreach ((TeeInfo info, ElementId elid) in from TeeInfo info in TeeInfos
                                                       from ElementId elid in info.ConnectedFamilies
                                                       select (info, elid))
            {
                ConnectionPair cp = new();
                cp.Id1 = info.Id;
                cp.Id2 = elid;
                connectionPairs.Add(cp);
            }
            foreach ((TeeInfo info, ElementId elid) in from TeeInfo info in TeeInfos
                                                       from ElementId elid in info.ConnectedPipes
                                                       select (info, elid))
            {
                ConnectionPair cp = new();
                cp.Id1 = info.Id;
                cp.Id2 = elid;
                connectionPairs.Add(cp);
            }
            foreach ((TransitionInfo info, ElementId elid) in from TransitionInfo info in TransitionInfos
                                                         from ElementId elid in info.ConnectedFamilies
                                                         select (info, elid))
            {
                ConnectionPair cp = new();
                cp.Id1 = info.Id;
                cp.Id2 = elid;
                connectionPairs.Add(cp);
            }
            foreach ((TransitionInfo info, ElementId elid) in from TransitionInfo info in TransitionInfos
                                                              from ElementId elid in info.ConnectedPipes
                                                              select (info, elid))
            {
                ConnectionPair cp = new();
                cp.Id1 = info.Id;
                cp.Id2 = elid;
                connectionPairs.Add(cp);
            }

            // Drops pairs where either id was never resolved or is invalid, for example a
            // neighbour that was deleted and not recreated.
            connectionPairs.RemoveAll(x => x.Id1 == null || x.Id2 == null || x.Id1 == ElementId.InvalidElementId || x.Id2 == ElementId.InvalidElementId);

            // Distinct is deferred, so cps is enumerated once by Count() and again by the loop
            // below.
            cps = connectionPairs.Distinct(new ConnectionPairComparer());

            Log.AppendLine($"Connect All Pairs - {cps.Count()}");

            foreach (var pair in cps)
            {
                Element? element1 = ActiveDoc.GetElement(pair.Id1);
                Element? element2 = ActiveDoc.GetElement(pair.Id2);

                if (element1 is null || element2 is null)
                {
                    continue;
                }

                // Looks at element1's connectors and checks whether any of them is already joined
                // to element2, so pairs seen from both sides are not connected twice.
                bool alreadyConnected = 
                    ConnectionUtils.GetConnectors(element1, true)
                    .Any(x => ConnectionUtils.GetConnectorConnectedWith(x).Owner.Id == element2.Id);

                if (alreadyConnected)
                {
                    continue;
                }

                Log.AppendLine($"Connect {element1.Name} with {element2.Name} ");
                Log.AppendLine($"{element1.Id} with {element2.Id}");

                bool connected = true;
                using (Transaction transaction = new(ActiveDoc, "Connect All"))
                {
                    transaction.Start();

                    // Whichever element is a Pipe or Duct is passed as the second argument, so the
                    // fitting is e0 and stays in place while the linear element moves.
                    if (element1 is Pipe or Duct)
                    {
                        Log.AppendLine("ConnectLinearElementAndFitting el1 is Pipe");
                        connected = ConnectLinearElementAndFitting(element2, element1);
                    }
                    else if (element2 is Pipe or Duct)
                    {
                        Log.AppendLine("ConnectLinearElementAndFitting el2 is Pipe");
                        connected = ConnectLinearElementAndFitting(element1, element2);
                    }
                    else
                    {
                        Log.AppendLine("ConnectFittings");
                        connected = ConnectFittings(element1, element2, ActiveDoc);
                    }

                    // Regenerate updates geometry and connector positions before the commit, so
                    // the next pair sees where elements actually are.
                    ActiveDoc.Regenerate();
                    transaction.CommitWithOptions();
                }

                // A failed pair that involves a tee gets one retry: the tee is turned half a
                // revolution and connected again with diameter matching enabled. The tee is passed
                // first in both branches.
                if (!connected)
                {
                    if (TeeInfos.Where((TeeInfo x) => x.Id == element1.Id).FirstOrDefault() is not null)
                    {
                        ReverseTeeAlongAxis(element1);

                        using (Transaction transaction = new(ActiveDoc, "Connect All"))
                        {
                            transaction.Start();
                            connected = ConnectLinearElementAndFitting(element1, element2, true);
                            transaction.CommitWithOptions();
                        }
                    }
                    else if (TeeInfos.Where((TeeInfo x) => x.Id == element2.Id).FirstOrDefault() is not null)
                    {
                        ReverseTeeAlongAxis(element2);

                        using (Transaction transaction = new(ActiveDoc, "Connect All"))
                        {
                            transaction.Start();
                            connected = ConnectLinearElementAndFitting(element2, element1, true);
                            transaction.CommitWithOptions();
                        }
                    }
                }

                // Only element1 is reported, even when the failure came from element2.
                if (!connected)
                {
                    Log.AppendLine($"Disconnected - {element1.Id} - {element2.Id}");
                    ErrorItemInfo dEl = new ErrorItemInfo(ErrorItemType.Undefined, element1.Id, element1.Name, PipeTypeChangeDict.ElementIsDisconnected, true, ErrorType.Error);
                    NonConvertedItemInfos.Add(dEl);
                }

            }
        }

        /// <summary>
        /// The rotation axis passes through the first connector's origin along its BasisZ, so that
        /// connector keeps its position and direction while the rest of the tee turns around it.
        /// </summary>
        private void ReverseTeeAlongAxis(Element tee)
        {
            using (Transaction transaction = new(ActiveDoc, "Rotate Tee"))
            {
                transaction.Start();

                Connector con = ConnectionUtils.GetTeeConnectorsInOrder([.. ConnectionUtils.GetConnectors(tee)]).First();

                XYZ ori = con.Origin;

                XYZ p1 = ori;
                XYZ p2 = ori + con.CoordinateSystem.BasisZ;

                Line line = Line.CreateBound(p1, p2);

                // 180 degrees, converted to radians because RotateElement takes radians.
                double angle = 180;

                ElementTransformUtils.RotateElement(ActiveDoc, tee.Id, line, angle.Convert(BelvodorUnit.Degrees, BelvodorUnit.Radians));

                transaction.CommitWithOptions();
            }
        }

        //Moving linear element
        private bool ConnectLinearElementAndFitting(Element e0, Element e1, bool adjustDiameters = false)
        {
            // Returns false when no connector pair is found, when the element to move is pinned,
            // or when the fitting connector is no longer valid after the move. Otherwise it
            // returns true.
            Document doc = e0.Document;

            Log.AppendLine("Connecting linear element and fitting");

            // isLinear ends up true only when e0 is a Pipe or Duct and e1 is a FamilyInstance. In
            // that case the work goes to ConnectFittings, which moves e0. In every other case e1
            // is moved onto the fitting e0.
            bool isLinearEl0 = e0 is Pipe && e1 is FamilyInstance;
            bool isLinearEl1 = e0 is Duct && e1 is FamilyInstance;

            Tuple<Connector, Connector>? conns = ConnectionUtils.GetClosestAndPositionedConnectorsFrom(e0, e1, false);

            if (conns is null)
            {
                return false;
            }

            bool isLinear = isLinearEl1 || isLinearEl0;
            // Connector radius doubled, so a radius of 0.05 gives a diameter of 0.1.
            double el0Diameter = conns.Item1.Radius * 2;
            double el1Diameter = conns.Item2.Radius * 2;

            // The resize runs only when the caller asks for it, both diameters are known, and they
            // differ by more than 1e-7. A zero diameter (non-round connector) skips it.
            if (adjustDiameters && el0Diameter != 0 && el1Diameter != 0)
            {
                if (Math.Abs(el0Diameter - el1Diameter) > 0.0000001)
                {
                    using (var st = new SubTransaction(e0.Document))
                    {
                        st.Start();
                        // The fitting-side connector takes the other element's diameter. With
                        // isLinear the fitting is Item2; otherwise it is Item1 and takes Item2's
                        // diameter.
                        if (isLinear)
                        {
                            GetAssociatedParameter(conns.Item2, BuiltInParameter.CONNECTOR_DIAMETER)?.Set(el0Diameter);
                        }
                        else
                        {
                            GetAssociatedParameter(conns.Item1, BuiltInParameter.CONNECTOR_DIAMETER)?.Set(el1Diameter);
                        }
                        st.Commit();
                    }
                }
            }



            if (isLinear)
            {
                Log.AppendLine("Linear element first");
                // The return value is discarded, so this branch reports true even if
                // ConnectFittings found no pair or the element was pinned.
                ConnectFittings(e0, e1, doc);
            }
            else
            {
                Log.AppendLine("Fitting element first");

                FamilyInstance famIns = e0 as FamilyInstance;
                Line line0 = conns.Item1.GetLine();
                Line line1 = conns.Item2.GetLine();

                bool areParallel = Utils.AreLinesParallel(line0, line1);
                Log.AppendLine($"Are lines parallel - {areParallel}");

                XYZ displacementVector = XYZ.Zero;

                // For parallel connector lines, the offset moves the linear element sideways onto
                // the fitting's axis. Otherwise the fitting connector origin is projected onto the
                // linear element's infinite line. For example, origin (0,0,1) and a line along X
                // at z=0 project to (0,0,0), which gives a move of (0,0,1).
                if (areParallel)
                {
                    displacementVector = GetDisplacementVectorFromParallelLines(line0, line1);
                }
                else
                {
                    _ = new XYZ(0, 0, 0);
                    XYZ sameLinePoint = new();
                    line1.MakeUnbound();
                    XYZ originPoint = conns.Item1.Origin;
                    sameLinePoint = line1.Project(conns.Item1.Origin).XYZPoint;

                    Log.AppendLine($"Finding displacementVector");

                    displacementVector = originPoint - sameLinePoint;
                }

                // This check comes after any diameter change above, so a pinned element can leave
                // the fitting resized but unmoved.
                if (e1.Pinned)
                {
                    return false;
                }

                MoveElement(e1, doc, displacementVector);

                // Moving can invalidate connector objects, so Item1 is checked before it is used.
                if(!conns.Item1.IsValidObject)
                {
                    return false;
                }

                // The linear element is adjusted using the fitting connector origin as the target
                // point, before the two connectors are joined.
                ConnectionUtils.AdjustMepCurve(e1, famIns, conns.Item1.Origin);

                Log.AppendLine("Connecting element");
                conns.Item1.ConnectTo(conns.Item2);

                Log.AppendLine($"{conns.Item1.Owner.Id} connected to {conns.Item2.Owner.Id}");
            }
            return true;
        }

        /// <summary>
        /// Projects the end point of line2 onto the infinite extension of line1 and returns the
        /// vector from that end point to its projection. For example, line1 along X at z=0 and end
        /// point (5,0,2) give (0,0,-2). MakeUnbound changes the caller's Line object.
        /// </summary>
        private XYZ GetDisplacementVectorFromParallelLines(Line line1, Line line2)
        {
            Log.AppendLine("GetParallelDisplacementVector()");

            _ = new XYZ(0, 0, 0);
            XYZ sameLinePoint = new();
            line1.MakeUnbound();
            XYZ originPoint = line2.GetEndPoint(1);
            sameLinePoint = line1.Project(originPoint).XYZPoint;

            return sameLinePoint - originPoint;
        }

        /// <summary>
        /// Thin wrapper so every move is written to the log.
        /// </summary>
        private void MoveElement(Element el1, Document activeDoc, XYZ displacementVector)
        {
            Log.AppendLine($"Moving element {el1.Id}");

            ElementTransformUtils.MoveElement(activeDoc, el1.Id, displacementVector);
        }

        //Moving fitting element
        private bool ConnectFittings(Element moving, Element fixedPlace, Document activeDoc)
        {
            // Moves the first element so that its closest connector sits on the second element's
            // connector, then joins them. It returns false without moving when no pair is found or
            // the moving element is pinned.
            Log.AppendLine("Start connecting fittings");
            Tuple<Connector, Connector>? conns = ConnectionUtils.GetClosestAndPositionedConnectorsFrom(moving, fixedPlace, false);

            if (conns is null)
            {
                return false;
            }

            if (moving.Pinned)
            {
                return false;
            }

            // Origin difference, so a connector at (1,2,0) moving to (1,2,3) gives a translation
            // of (0,0,3).
            XYZ displacementVector = conns.Item2.Origin - conns.Item1.Origin;

            ElementTransformUtils.MoveElement(activeDoc, moving.Id, displacementVector);
            conns.Item1.ConnectTo(conns.Item2);

            Log.AppendLine($"{conns.Item1.Owner.Id} connected to {conns.Item2.Owner.Id}");
            return true;
        }
        /// <summary>
        /// FamilySymbolFinder is created here from the diameter map, before anything is restored.
        /// Pipes are then restored first, followed by tees, bends, transitions and unions. The
        /// using declaration disposes the group at the end of the method, after Assimilate.
        /// </summary>
        private void RestoreObjects(PipeType selectedPipeType)
        {
            using TransactionGroup transactionGroup = new(ActiveDoc, "Restore Objects");
            transactionGroup.Start();
            this.FamilySymbolFinder = new FamilySymbolFinder(ActiveDoc, selectedPipeType, PipesDiametersFromTo);
            ObjectRestorer objectRestorer = new(this, selectedPipeType);
            objectRestorer.RestorePipes();
            objectRestorer.RestoreTees();
            objectRestorer.RestoreBends();
            objectRestorer.RestoreTransitions();
            objectRestorer.RestoreUnions();

            transactionGroup.Assimilate();
        }

        /// <summary>
        /// Unions are handled and deleted before the other collections, so pipes, bends, tees and
        /// transitions are collected from a model that no longer has those unions.
        /// </summary>
        private void ManageObjects(PipeType selectedPipeType)
        {
            InfosCollector infosCollector = new(this, selectedPipeType);

            UnionInfos = infosCollector.ManageUnions();

            RemoveUnions();

            PipeInfos = infosCollector.ManagePipes();

            BendInfos = infosCollector.ManageBends();

            TeeInfos = infosCollector.ManageTees();

            TransitionInfos = infosCollector.ManageTranstions();
        }

        /// <summary>
        /// Iterates over a copy so failed unions can be removed from UnionInfos inside the loop.
        /// When a union is deleted, its id leaves SelectedFamilies and the first selected pipe that
        /// no longer exists leaves SelectedPipes. If no pipe vanished, FirstOrDefault yields null
        /// and Remove finds nothing.
        /// </summary>
        private void RemoveUnions()
        {
            using (TransactionGroup transactionGroup = new(ActiveDoc, "Manage objects"))
            {
                transactionGroup.Start();

                using (Transaction transaction = new(ActiveDoc, "Remove unions"))
                {
                    transaction.Start();
                    // The value is discarded, so this line exists only to run the AbortFlag
                    // getter.
                    _ = ProgressWindow!.AbortFlag;

                    foreach (UnionInfo unionInfo in UnionInfos.ToList())
                    {
                        if (ConnectionUtils.DeleteUnion(ActiveDoc, unionInfo.Id))
                        {
                            SelectedFamilies.Remove(unionInfo.Id);
                            ElementId deletedPipeId = SelectedPipes.FirstOrDefault(x => ActiveDoc.GetElement(x) == null);
                            SelectedPipes.Remove(deletedPipeId);
                        }
                        else
                        {
                            UnionInfos.Remove(unionInfo);
                        }
                    }

                    transaction.CommitWithOptions();
                }

                transactionGroup.Assimilate();
            }
        }

        /// <summary>
        /// Only ids that resolve to a Pipe or a FamilyInstance are disconnected. SelectedConduits
        /// is not in either loop.
        /// </summary>
        private void DisconnectAllConnectors()
        {
            Log.AppendLine("DisconnectAllConnectors");
            using Transaction transaction = new(ActiveDoc, "Disconnect Elements");
            transaction.Start();
            foreach (ElementId elId in SelectedPipes)
            {
                if (ActiveDoc.GetElement(elId) is Pipe pipe)
                {
                    ConnectionUtils.Disconnect(pipe);
                }
            }
            foreach (ElementId elId in SelectedFamilies)
            {
                if (ActiveDoc.GetElement(elId) is FamilyInstance familyInstance)
                {
                    ConnectionUtils.Disconnect(familyInstance);
                }
            }
            transaction.CommitWithOptions();
        }

        /// <summary>
        /// Selected families are converted first, then transitions added during the run. Both sets
        /// of edits end up in one group.
        /// </summary>
        private void ChangeFamilies(PipeType selectedPipeType, HashSet<ElementId> selectedFamilies, List<ElementId> addedTransitions)
        {
            using (TransactionGroup transactionGroup = new(ActiveDoc, "Change Families"))
            {

                transactionGroup.Start();

                ChangeFamiliesFromSelection(selectedFamilies);

                ChangeFamiliesCreatedDuringConversion(addedTransitions);

                transactionGroup.Assimilate();
            }
        }

        /// <summary>
        /// A plain for loop is used, so Count is read again on each pass. The transaction is
        /// committed only when the element is a transition whose target symbol differs; otherwise
        /// it is disposed without commit, which rolls it back. Failures here are not reported.
        /// </summary>
        private void ChangeFamiliesCreatedDuringConversion(List<ElementId> addedTransitions)
        {
            Log.AppendLine("Changing Families Created During Conversion");
            for (int i = 0; i < addedTransitions.Count; i++)
            {
                ProgressWindow!.UpdateProgressInfo(PipeTypeChangeDict.ConvertingFamilies, ++Counter, TotalCount);

                _ = ProgressWindow.AbortFlag;

                ElementId selectedFamily = addedTransitions[i];
                Log.AppendLine($"FamilyInstance id - {selectedFamily}");
                using (Transaction transaction = new(ActiveDoc, "Change Added Family"))
                {
                    transaction.Start();
                    if (ActiveDoc.GetElement(selectedFamily) is FamilyInstance famInstance)
                    {
                        // partType is filled by the finder and used below to limit this pass to
                        // transitions.
                        FamilySymbol convertToSymbol = FamilySymbolFinder.GetConvertToSymbol(famInstance, out PartType partType);

                        if (convertToSymbol != null && partType == PartType.Transition && convertToSymbol.Id != famInstance.Symbol.Id)
                        {
                            famInstance.Symbol = convertToSymbol;
                            transaction.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A family with no target symbol is reported as not available in routing preferences. A
        /// family that already has its target is skipped, and the transaction is disposed without
        /// commit. After a change, the symbol id is compared again, and a mismatch is reported as a
        /// failed conversion.
        /// </summary>
        private void ChangeFamiliesFromSelection(HashSet<ElementId> selectedFamilies)
        {
            Log.AppendLine("Changing Families From Selection ");

            foreach (ElementId selectedFamily in selectedFamilies)
            {
                ProgressWindow!.UpdateProgressInfo(PipeTypeChangeDict.ConvertingFamilies, ++Counter, TotalCount);

                _ = ProgressWindow.AbortFlag;

                Log.AppendLine($"FamilyInstance id - {selectedFamily} ");

                if (ActiveDoc.GetElement(selectedFamily) is FamilyInstance fi)
                {

                    var convertToSymbol = FamilySymbolFinder.GetConvertToSymbol(fi, out PartType partType);

                    if (convertToSymbol is null)
                    {
                        Log.AppendLine($"NonConvertedItem  - {selectedFamily} ");

                        ErrorItemInfo notConvEl = new ErrorItemInfo(ErrorItemType.Family, selectedFamily, fi.Symbol.FamilyName, "N/A in Routing Preferences", true, ErrorType.Error);
                        NonConvertedItemInfos.Add(notConvEl);
                        continue;
                    }
                    using (Transaction transaction = new(ActiveDoc, "Change Family"))
                    {
                        transaction.Start();
                        // continue inside the using block still disposes the started transaction,
                        // which rolls it back.
                        if (convertToSymbol is null || fi.Symbol.Id == convertToSymbol.Id)
                        {
                            continue;
                        }

                        ChangeTypeOf(fi, convertToSymbol);
                        transaction.Commit();
                    }

                    // Checks the symbol actually in place after the commit, since the assignment
                    // may not hold.
                    if (fi.Symbol.Id != convertToSymbol.Id)
                    {
                        Log.AppendLine($"NonConvertedItem  - {selectedFamily} ");

                        ErrorItemInfo notConvEl = new ErrorItemInfo(ErrorItemType.Family, selectedFamily, fi.Symbol.FamilyName, PipeTypeChangeDict.ConversionFailed, true, ErrorType.Error);
                        NonConvertedItemInfos.Add(notConvEl);
                    }
                }



            }
        }

        /// <summary>
        /// Snapshots each connector's diameter, radius and angle before the swap, because the new
        /// symbol's connectors take their values from the new type. The k-th snapshot in ascending
        /// connector Id order is applied to the new connector whose Id is k; when no connector has
        /// that Id, the snapshot is skipped.
        /// </summary>
        private void ChangeTypeOf(FamilyInstance famInstance, FamilySymbol convertTo)
        {
            var originalParameters = ConnectionUtils.GetConnectors(famInstance).Select(c =>
            {
                Parameter? diameterParam = GetAssociatedParameter(c, BuiltInParameter.CONNECTOR_DIAMETER);
                Parameter? radiusParam = GetAssociatedParameter(c, BuiltInParameter.CONNECTOR_RADIUS);
                Parameter? angleParam = GetAssociatedParameter(c, BuiltInParameter.CONNECTOR_ANGLE);
                return new
                {
                    ConnectorId = c.Id,
                    DiameterParam = diameterParam,
                    RadiusParam = radiusParam,
                    AngleParam = angleParam,
                    Diameter = diameterParam is null ? 0 : diameterParam.AsDouble(),
                    Radius = radiusParam is null ? 0 : radiusParam.AsDouble(),
                    Angle = angleParam is null ? 0 : angleParam.AsDouble(),
                };
            }).OrderBy(c => c.ConnectorId).ToList();


            // The swap happens in the caller's open transaction.
            famInstance.Symbol = convertTo;


            int connId = 0;
            foreach (var originalParam in originalParameters)
            {
                connId++;
                Connector? con = ConnectionUtils.GetConnectors(famInstance).FirstOrDefault(con => con.Id == connId);
                if (con is null)
                {
                    continue;
                }

                // The new diameter comes from PipesDiametersFromTo keyed by the old diameter. If
                // there is no entry or the parameter is read-only, the connector keeps whatever
                // the new symbol gives it.
                if (originalParam.DiameterParam is not null)
                {
                    var testUnknown = GetAssociatedParameter(con, BuiltInParameter.CONNECTOR_DIAMETER);
                    if(PipesDiametersFromTo.TryGetValue(originalParam.Diameter, out var diameterNewValue) && 
                        testUnknown != null && !testUnknown.IsReadOnly)
                    {
                        testUnknown.Set(diameterNewValue);
                    }
                }
                if (originalParam.RadiusParam is not null)
                {
                    var testUnknown = GetAssociatedParameter(con, BuiltInParameter.CONNECTOR_RADIUS);
                    // A radius-driven connector is looked up by its doubled value, for example
                    // radius 0.25 becomes key 0.5, and the new diameter is halved before it is
                    // written to the radius parameter.
                    if (PipesDiametersFromTo.TryGetValue(originalParam.Radius * 2.0, out var diameterNewValue) && 
                        testUnknown != null && !testUnknown.IsReadOnly)
                    {
                        testUnknown.Set(diameterNewValue / 2.0);
                    }
                }
                if(originalParam.AngleParam is not null)
                {
                    // The angle is copied back unchanged, so bends keep their original angle after
                    // the swap.
                    var orAngle = GetAssociatedParameter(con, BuiltInParameter.CONNECTOR_ANGLE);
                    if(orAngle != null && !orAngle.IsReadOnly)
                    {
                        orAngle.Set(originalParam.Angle);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the family parameter linked to the given built-in connector parameter and returns
        /// the instance's parameter with the same definition. It returns null when there is no link
        /// or the id is not a ParameterElement. The direct cast throws if the connector info is not
        /// MEPFamilyConnectorInfo.
        /// </summary>
        private Parameter? GetAssociatedParameter(Connector con, BuiltInParameter connectorParameter)
        {
            Element owner = con.Owner;
            ElementId familyParameterId = ((MEPFamilyConnectorInfo)con.GetMEPConnectorInfo()).GetAssociateFamilyParameterId(new ElementId(connectorParameter));
            if (familyParameterId == ElementId.InvalidElementId)
            {
                return null;
            }

            if (owner.Document.GetElement(familyParameterId) is not ParameterElement parameterElement)
            {
                return null;
            }

            InternalDefinition definition = parameterElement.GetDefinition();
            return owner.get_Parameter(definition);
        }

        private bool IsMatchingCategory(FamilyInstance fi)
        {
            if (MatchingCategories.Contains(fi.Category.Id))
            {
                return true;
            }
            return false;
        }

        private void ThisDocument_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Ids are resolved in ActiveDoc. Only family instances in a matching category whose
            // part type is Transition are recorded.
            foreach (var element in e.GetAddedElementIds().Select(x => ActiveDoc.GetElement(x)).ToList())
            {
                if (element is FamilyInstance fi && IsMatchingCategory(fi) && InformationUtils.GetPartTypeFrom(fi) == PartType.Transition)
                {
                    AddedTransitions.Add(element.Id);
                }
            }
        }

        /// <summary>
        /// Attaches WarningSwallower as the failures preprocessor, asks Revit to clear failures
        /// after a rollback, and then returns the result of running the swallower on the current
        /// failures.
        /// </summary>
        private void AppEvent_FailuresProcessing_Handler(object sender, Autodesk.Revit.DB.Events.FailuresProcessingEventArgs args)
        {
            Autodesk.Revit.DB.FailuresAccessor fa = args.GetFailuresAccessor();

            WarningSwallower warningSwallower = new WarningSwallower();
            FailureHandlingOptions failOptions = fa.GetFailureHandlingOptions();
            failOptions.SetFailuresPreprocessor(warningSwallower);

            failOptions.SetClearAfterRollback(true);
            fa.SetFailureHandlingOptions(failOptions);

            args.SetProcessingResult(warningSwallower.PreprocessFailures(fa));
        }
    }
}

/*
 * Restores plumbing after pipes are switched to one selected pipe type: it retypes pipes, then
 * rebuilds elbows, transitions, tees and unions so that they connect again at the new sizes. Every
 * working list, the selection set, the old-to-new id map and the diameter map are shared by
 * reference with the TypeChangeProcess that creates this object, so all edits here are visible to
 * that process. Each restore method opens one Revit transaction per element and commits it through
 * WarningSwallower. RestoreTransitions finds neighbours that are gone through Replacements, which
 * RestoreBends and RestoreTransitions fill. Failures are logged and, for pipes and unions, added
 * to NonConvertedItemInfos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.App.Data;
using LantaNix.ErrorManagement;
using LantaNix.PipeTypeChange.Logic;
using LantaNix.PipeTypeChange.Translations;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;

namespace LantaNix.PipeTypeChange.Data;

/// <summary>
/// Works through the element-info lists one kind at a time. Each method deletes the old fitting and
/// creates a new one from the connectors of the surrounding pipes, or of short temporary pipes when
/// the neighbours are not pipes.
/// </summary>
public class ObjectRestorer
{
    private Document ActiveDoc { get; }
    private PipeType SelectedPipeType { get; }
    /// <summary>
    /// Set of fitting ids shared with the caller: each new fitting id is added, and the old id is
    /// removed once its transaction commits without being cancelled.
    /// </summary>
    public HashSet<ElementId> SelectedFamilies { get; set; }
    private FamilySymbolFinder FamilySymbolFinder { get; }
    private List<UnionInfo> UnionInfos { get; set; }
    private List<TeeInfo> TeeInfos { get; set; }
    private List<BendInfo> BendInfos { get; set; }
    private List<PipeInfo> PipeInfos { get; set; }
    private List<TransitionInfo> TransitionInfos { get; set; }
    /// <summary>
    /// Receives an entry for each pipe that kept its name or changed diameter, and for each pipe
    /// where a union fitting could not be inserted.
    /// </summary>
    public List<ErrorItemInfo> NonConvertedItemInfos { get; set; }
    private LogFile Log => Context.Current.LogFile;
    private IProgressDialogAbort ProgressWindow { get; set; }
    /// <summary>
    /// Starts at the process's value, but as an int it is a copy; increments made here do not reach
    /// the TypeChangeProcess.
    /// </summary>
    internal int Counter { get; set; }
    internal int TotalCount { get; set; }
    /// <summary>
    /// Maps the id of a deleted bend or transition to the id of the fitting created in its place.
    /// Later lookups use it to reach neighbours whose ids no longer exist.
    /// </summary>
    private Dictionary<ElementId, ElementId> Replacements { get; set; }
    /// <summary>
    /// Keyed by old diameters in internal units, not millimetres. Every lookup indexes it directly,
    /// so a connector diameter that is not an exact key throws KeyNotFoundException.
    /// </summary>
    private Dictionary<double, double> PipesDiametersFromTo { get; set; }


    /// <summary>
    /// All collections are taken by reference from the process, so additions and removals here
    /// change the process's own lists.
    /// </summary>
    public ObjectRestorer(TypeChangeProcess typeChangeProcess, PipeType selectedPipeType)
    {
        ActiveDoc = typeChangeProcess.ActiveDoc;
        SelectedPipeType = selectedPipeType;
        FamilySymbolFinder = typeChangeProcess.FamilySymbolFinder;

        UnionInfos = typeChangeProcess.UnionInfos;
        TeeInfos = typeChangeProcess.TeeInfos;
        BendInfos = typeChangeProcess.BendInfos;
        PipeInfos = typeChangeProcess.PipeInfos;
        TransitionInfos = typeChangeProcess.TransitionInfos;
        NonConvertedItemInfos = typeChangeProcess.NonConvertedItemInfos;
        SelectedFamilies = typeChangeProcess.SelectedFamilies;

        ProgressWindow = typeChangeProcess.ProgressWindow;
        Counter = typeChangeProcess.Counter;
        TotalCount = typeChangeProcess.TotalCount;
        Replacements = typeChangeProcess.Replacements;
        PipesDiametersFromTo = typeChangeProcess.PipesDiametersFromTo;
    }

    /// <summary>
    /// Progress only advances for pipes whose type actually changes. Missing pipes are skipped, and
    /// pipes already of the selected type are still checked for name and diameter below.
    /// </summary>
    public void RestorePipes()
    {
        Log.AppendLine("Pipe Types Conversion");

        foreach (var pipeInfo in PipeInfos)
        {
            if (ActiveDoc.GetElement(pipeInfo.Id) is not Pipe pipe) continue;

            // Kept in internal units because PipesDiametersFromTo is keyed that way; the
            // millimetre value is only used for the comparison and message below.
            var originalDiameter = pipe.Diameter;
            var originalDiameterMm =
                UnitConversionUtils.ConvertFromInternalUnits(pipe.Diameter, BelvodorUnit.Millimeters);
            var name = pipe.Name;

            if (pipe.PipeType.Id != SelectedPipeType.Id)
            {
                Log.AppendLine($"Converting Pipe  - {pipeInfo.Id} ");

                using var st = new Transaction(ActiveDoc, "change pipe type");
                st.Start();

                ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.ConvertingPipes, ++Counter, TotalCount);
                pipe.PipeType = SelectedPipeType;

                // Changing the type can snap the pipe to another size. The mapped size for the old
                // diameter is then set explicitly.
                if (pipe.Diameter != originalDiameter)
                {
                    pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(
                        PipesDiametersFromTo[originalDiameter]);
                }

                WarningSwallower.CommitWithOptions(st);
            }

            var newPipeName = name;
            var newDiameter = originalDiameterMm;
            // If the commit removed the pipe, the old name and diameter stand in for the new ones,
            // so only the name test below can flag it.
            if (pipe.IsValidObject)
            {
                newPipeName = pipe.Name;
                newDiameter = UnitConversionUtils.ConvertFromInternalUnits(pipe.Diameter, BelvodorUnit.Millimeters);
            }


            // A pipe whose name is unchanged and is not the selected type's name is counted as not
            // converted.
            if (name.Equals(newPipeName) && newPipeName != SelectedPipeType.Name)
            {
                Log.AppendLine($"NonConvertedItem  - {name} ");
                var newErrorInfo = new ErrorItemInfo(ErrorItemType.Pipe, pipeInfo.Id, newPipeName,
                    PipeTypeChangeDict.ConversionFailed,
                    isVerifiable: true);
                NonConvertedItemInfos.Add(newErrorInfo);
            }

            // Compared in millimetres, so any change is reported. For example 50.0 becoming 48.0
            // logs the DiameterChanged text followed by "50 --> 48".
            if (originalDiameterMm != newDiameter)
            {
                Log.AppendLine($"NonConvertedItem  - {newPipeName} ");

                var newErrorInfo = new ErrorItemInfo(ErrorItemType.Diameter, pipeInfo.Id, newPipeName,
                    PipeTypeChangeDict.DiameterChanged + Convert.ToInt32(originalDiameterMm) + " --> " +
                    Convert.ToInt32(newDiameter),
                    isVerifiable: true);
                NonConvertedItemInfos.Add(newErrorInfo);
            }
        }
    }

    /// <summary>
    /// Progress is advanced for every bend info, including ones that are then skipped.
    /// </summary>
    public void RestoreBends()
    {
        Log.AppendLine("Restoring Bends");

        foreach (var bendInfo in BendInfos)
        {
            ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.ConvertingFamilies, ++Counter, TotalCount);

            var bendInstance = ActiveDoc.GetElement(bendInfo.Id) as FamilyInstance;

            var newSymbol = FamilySymbolFinder.GetConvertToSymbol(bendInstance, out _);

            // Skips only when a target symbol exists and is already in use; a null symbol still
            // goes through the rebuild.
            if (newSymbol is not null && bendInstance.Symbol.Id == newSymbol.Id) continue;

            _ = ProgressWindow.AbortFlag;

            using var st = new Transaction(ActiveDoc, "restore bends");
            st.Start();
            var newId = ElementId.InvalidElementId;

            Log.AppendLine($"Removing reducers connected to element - {bendInfo.Id}");
            // Reducers attached to the bend are deleted and their far-side pipes take their place,
            // so the new elbow can connect pipe to pipe.
            foreach (var familyId in bendInfo.ConnectedFamilies)
            {
                var fi = ActiveDoc.GetElement(familyId) as FamilyInstance;
                if (fi.GetPartTypeFrom() != PartType.Transition) continue;

                var connectedPipes = fi.GetInterconnectedPipesFrom();
                if (connectedPipes.Count <= 0) continue;

                bendInfo.ConnectedPipes.AddRange(connectedPipes);
                ActiveDoc.Delete(familyId);
            }


            Log.AppendLine($"begin reinserting new bend - {bendInfo.Id}");
            // Only a bend between exactly two pipes is rebuilt; in all other cases the iteration
            // ends without a commit, so the reducer deletions above are not committed.
            if (bendInfo.ConnectedPipes.Count == 2)
            {
                _ = ProgressWindow.AbortFlag;

                var pipes = bendInfo.ConnectedPipes.Select(x => ActiveDoc.GetElement(x) as Pipe).ToList();
                Tuple<Connector, Connector> connectorTuple;
                // Stored pipe ids can point at deleted elements. The list is rebuilt from ids
                // still present plus the pipes now connected to the bend itself.
                if (pipes.Any(x => x == default))
                {
                    var middleConnectors = (ActiveDoc.GetElement(bendInfo.Id) as FamilyInstance)
                        .GetInterconnectedPipesFrom(); //  middle connectors
                    bendInfo.ConnectedPipes = bendInfo.ConnectedPipes
                        .Where(p => ActiveDoc.GetElement(p) != default)
                        .Union(middleConnectors)
                        .Distinct().ToList();
                    pipes = bendInfo.ConnectedPipes.Select(x => ActiveDoc.GetElement(x) as Pipe).ToList();

                    if (pipes.Count != 2) continue;
                }

                // The old bend is deleted first so that the nearest pipe ends are free for the new
                // elbow.
                ActiveDoc.Delete(bendInfo.Id);
                connectorTuple = pipes[0].GetClosestConnectorsFrom(pipes[1]);

                Log.AppendLine($"Creating new bend from - {bendInfo.Id}");
                try
                {
                    newId = ActiveDoc.Create
                        .NewElbowFitting(connectorTuple.Item1, connectorTuple.Item2)
                        .Id;
                    SelectedFamilies.Add(newId);

                    var status = WarningSwallower.CommitWithOptions(st);

                    // The old id leaves the selection only when the commit was not cancelled; the
                    // new id was already added before the commit.
                    if (!status.IsCancelled)
                    {
                        SelectedFamilies.Remove(bendInfo.Id);
                    }
                }
                catch (Exception ex)
                {
                    Log.AppendExceptionDetails(ex);
                }
            }


            // newId stays invalid unless an elbow was created, so only rebuilt bends get a
            // Replacements entry.
            if (newId != ElementId.InvalidElementId && newId != null)
            {
                Replacements[bendInfo.Id] = newId;
            }
        }
    }

    /// <summary>
    /// Handles three layouts by neighbour count: two pipes, one pipe plus one family or two
    /// families, and a single neighbour. Equal mapped sizes remove the transition instead of
    /// rebuilding it.
    /// </summary>
    public void RestoreTransitions()
    {
        Log.AppendLine("Restoring Transitions");

        // Iterates a snapshot, because the helpers below remove entries from and add entries to
        // TransitionInfos during the loop.
        foreach (var transitionInfo in TransitionInfos.ToList())
        {
            ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.ConvertingFamilies, ++Counter, TotalCount);

            if (ActiveDoc.GetElement(transitionInfo.Id) is not FamilyInstance transitionInstance) continue;

            var newSymbol = FamilySymbolFinder.GetConvertToSymbol(transitionInstance, out _);

            if (newSymbol is not null && transitionInstance.Symbol.Id == newSymbol.Id) continue;

            _ = ProgressWindow.AbortFlag;

            // Captured now because TryCreateNewTranstiion overwrites transitionInfo.Id with the
            // new fitting's id.
            var oldTransitionId = transitionInfo.Id;
            using var st = new Transaction(ActiveDoc, "restore transition");
            st.Start();
            var newId = ElementId.InvalidElementId;

            Log.AppendLine($"begin reinserting new transition - {transitionInfo.Id}");
            var systemTypeId = GetSystemTypeIdFromElementInfo(transitionInfo);
            // Two pipes: the transition is deleted and a new one is made straight between the pipe
            // ends, without temporary pipes.
            if (transitionInfo.ConnectedPipes.Count == 2)
            {
                _ = ProgressWindow.AbortFlag;

                var pipes = transitionInfo.ConnectedPipes.Select(x => ActiveDoc.GetElement(x) as Pipe).ToList();
                ActiveDoc.Delete(transitionInfo.Id);

                var connectorTuple = pipes[0].GetClosestConnectorsFrom(pipes[1]);
                if (connectorTuple != null && connectorTuple.Item1 != null && connectorTuple.Item1 != null)
                {
                    Log.AppendLine($"Pipe Diameter Equal after conversion transition removed- {transitionInfo.Id}");

                    // Larger and smaller connector diameters are mapped to their new sizes. For
                    // example, if 0.164 and 0.131 both map to 0.164, the difference is 0 and the
                    // pipes are joined instead.
                    var cons1Diameter = Math.Max(connectorTuple.Item1.Radius * 2, connectorTuple.Item2.Radius * 2);
                    var cons2Diameter = Math.Min(connectorTuple.Item1.Radius * 2, connectorTuple.Item2.Radius * 2);
                    //No error-> but still checking diameters equality again
                    if (PipesDiametersFromTo[cons1Diameter] - PipesDiametersFromTo[cons2Diameter] < 0.000001)
                    {
                        RemoveTransitionJoinPipes(transitionInfo, pipes);
                        WarningSwallower.CommitWithOptions(st);
                        continue;
                    }


                    Pipe tempPipe1 = null;
                    Pipe tempPipe2 = null;

                    // Both temporary pipes are null here, so the fitting is created directly on
                    // the two real pipes' connectors.
                    newId = TryCreateNewTranstiion(transitionInfo, st, newId, tempPipe1, tempPipe2, connectorTuple);
                }
            }

            // && binds tighter than ||, so this is (one pipe and one family) or (two families, any
            // pipes).
            if (transitionInfo.ConnectedPipes.Count == 1 && transitionInfo.ConnectedFamilies.Count == 1 ||
                transitionInfo.ConnectedFamilies.Count == 2)
            {
                _ = ProgressWindow.AbortFlag;

                ElementId e0Id = ElementId.InvalidElementId;
                ElementId e1Id = ElementId.InvalidElementId;

                if (transitionInfo.ConnectedFamilies.Count == 2)
                {
                    e0Id = transitionInfo.ConnectedFamilies.First();
                    e1Id = transitionInfo.ConnectedFamilies.Last();
                }
                else
                {
                    e0Id = transitionInfo.ConnectedPipes.First();
                    e1Id = transitionInfo.ConnectedFamilies.First();
                }

                var e0 = ActiveDoc.GetElement(e0Id);
                var e1 = ActiveDoc.GetElement(e1Id);

                // The first neighbour may have been replaced earlier. The other family of that
                // pipe is looked up and mapped through Replacements when that family was
                // replaced.
                if (e0 is null)
                {
                    var joinedPipe =
                        (from pipeTransInfo in PipeInfos
                            where pipeTransInfo.Id == e0Id
                            select pipeTransInfo.ConnectedFamilies).FirstOrDefault();

                    if (joinedPipe?.FirstOrDefault(id => id != transitionInfo.Id) is { } pipeParentBendId)
                    {
                        if (Replacements.TryGetValue(pipeParentBendId, out var replacedId))
                            pipeParentBendId = replacedId;
                        e0 = ActiveDoc.GetElement(pipeParentBendId);
                    }
                }

                // Deleted before the connector search so that the neighbours' nearest free
                // connectors face each other.
                ActiveDoc.Delete(transitionInfo.Id);

                var connectorTuple = e0.GetClosestConnectorsFrom(e1);
                // With no usable connector pair the transition stays deleted and nothing replaces
                // it.
                if (connectorTuple == null)
                {
                    WarningSwallower.CommitWithOptions(st);
                    continue;
                }

                var cons0Diameter = Math.Max(connectorTuple.Item1.Radius * 2, connectorTuple.Item2.Radius * 2);
                var cons1Diameter = Math.Min(connectorTuple.Item1.Radius * 2, connectorTuple.Item2.Radius * 2);

                if (PipesDiametersFromTo[cons0Diameter] - PipesDiametersFromTo[cons1Diameter] < 0.000001)
                {
                    ManageEqualSizes(transitionInfo);
                    WarningSwallower.CommitWithOptions(st);
                    continue;
                }


                // Temporary pipes need a system type; without one the transition is deleted and
                // not replaced.
                if (systemTypeId != ElementId.InvalidElementId)
                {
                    DrawTemporaryPipesForTransition(transitionInfo, systemTypeId, e1.ValidateLevelId(), connectorTuple,
                        out var tempPipe1, out var tempPipe2, out var consTemp);

                    newId = TryCreateNewTranstiion(transitionInfo, st, newId, tempPipe1, tempPipe2, consTemp);
                }
            }

            // Single neighbour: the connectors are read from the old transition itself, which must
            // still exist and have at least two connectors for ElementAt.
            if (transitionInfo.ConnectedFamilies.Count == 1 && transitionInfo.ConnectedPipes.Count == 0 ||
                transitionInfo.ConnectedFamilies.Count == 0 && transitionInfo.ConnectedPipes.Count == 1)
            {
                var element = ActiveDoc.GetElement(transitionInfo.Id);

                var cons = element.GetConnectors();
                var tupleCons = Tuple.Create(cons.ElementAt(0), cons.ElementAt(1));
                if (tupleCons == default)
                {
                    WarningSwallower.CommitWithOptions(st);
                    continue;
                }

                var cons0Diameter = Math.Max(tupleCons.Item1.Radius * 2, tupleCons.Item2.Radius * 2);
                var cons1Diameter = Math.Min(tupleCons.Item1.Radius * 2, tupleCons.Item2.Radius * 2);

                if (PipesDiametersFromTo[cons0Diameter] - PipesDiametersFromTo[cons1Diameter] < 0.000001)
                {
                    ManageEqualSizes(transitionInfo);
                    WarningSwallower.CommitWithOptions(st);
                    continue;
                }

                if (systemTypeId != ElementId.InvalidElementId)
                {
                    var levelIdPipe = element.ValidateLevelId();

                    DrawTemporaryPipesForTransition(transitionInfo, systemTypeId, levelIdPipe, tupleCons,
                        out var tempPipe1, out var tempPipe2, out var consTemp);

                    // Deleted only after the temporary pipes were drawn at its connector
                    // positions, so the new fitting lands where the old one was.
                    ActiveDoc.Delete(transitionInfo.Id);

                    newId = TryCreateNewTranstiion(transitionInfo, st, newId,
                        tempPipe1, tempPipe2, consTemp);
                }
            }


            // Keyed by the id captured before creation, since transitionInfo.Id now holds the new
            // id.
            if (newId != ElementId.InvalidElementId && newId != null)
            {
                Replacements[oldTransitionId] = newId;
            }
        }
    }

    /// <summary>
    /// Creates the fitting, removes the temporary pipes, updates the info and commits. On an
    /// exception only the log is written and the incoming newId is returned.
    /// </summary>
    private ElementId TryCreateNewTranstiion(TransitionInfo transitionInfo, Transaction st, ElementId newId,
        Pipe tempPipe1, Pipe tempPipe2, Tuple<Connector, Connector> consTemp)
    {
        try
        {
            Log.AppendLine($"Creating new transition from - {transitionInfo.Id}");
            // Read before the info's Id is overwritten below, so the old id can still be removed
            // from the selection.
            var oldId = transitionInfo.Id;
            newId = ActiveDoc.Create.NewTransitionFitting(consTemp.Item1, consTemp.Item2).Id;

            // The temporary pipes only supply connectors; once the fitting exists they are
            // deleted, leaving its ends free at those positions.
            if (tempPipe1 != null) ActiveDoc.Delete(tempPipe1.Id);

            if (tempPipe2 != null) ActiveDoc.Delete(tempPipe2.Id);


            if (newId != null && newId != ElementId.InvalidElementId)
            {
                var newTransInfo = new TransitionInfo();
                // newTransInfo refers to the same object as transitionInfo, so setting Id and
                // Connectors changes the caller's info. Appending it puts that object in the list
                // again, and both entries show the new id.
                newTransInfo = transitionInfo;
                newTransInfo.Id = newId;
                newTransInfo.Connectors =
                    (ActiveDoc.GetElement(newId) as FamilyInstance).GetInterConnectedConnectors();
                TransitionInfos.Add(newTransInfo);

                SelectedFamilies.Add(newId);
            }

            // The selection is swapped only when the commit was not cancelled.
            var status = WarningSwallower.CommitWithOptions(st);

            if (!status.IsCancelled)
            {
                SelectedFamilies.Remove(oldId);
            }
        }
        catch (Exception ex)
        {
            Log.AppendExceptionDetails(ex);
        }

        return newId;
    }

    /// <summary>
    /// The new tee is created before the old one is deleted. A missing connector array or a failed
    /// creation returns without committing, so the caller can roll back.
    /// </summary>
    private ElementId TryCreateNewTee(TeeInfo teeInfo, ElementId newId, Connector[] consInOrder, Transaction st,
        List<Pipe> tmpPipes = null)
    {
        Log.AppendLine($"Creating new Tee from - {teeInfo.Id}");

        try
        {
            if (consInOrder == null)
            {
                return newId;
            }

            newId = ConnectionUtils.CreateTeeFrom3OrderedConnectors(ActiveDoc, consInOrder[0], consInOrder[1],
                consInOrder[2]);

            if (newId == ElementId.InvalidElementId || newId == null)
            {
                return newId;
            }

            // The old tee stays until the new one exists, because the ordered connectors came from
            // pipes placed against it.
            ActiveDoc.Delete(teeInfo.Id);

            if (tmpPipes != null)
            {
                foreach (var tempPipe in tmpPipes)
                {
                    ActiveDoc.Delete(tempPipe.Id);
                }
            }

            var status = WarningSwallower.CommitWithOptions(st);

            // On success the info is moved to the new id. A cancelled commit reports an invalid id
            // so the caller treats it as not rebuilt.
            if (!status.IsCancelled)
            {
                SelectedFamilies.Add(newId);
                SelectedFamilies.Remove(teeInfo.Id);
                teeInfo.Id = newId;
            }
            else
            {
                newId = ElementId.InvalidElementId;
            }
        }
        catch (Exception ex)
        {
            Log.AppendExceptionDetails(ex);
        }

        return newId;
    }

    /// <summary>
    /// Used when both sides map to the same size: the transition is dropped from the list, deleted
    /// if still present, and its neighbours are relinked.
    /// </summary>
    private void ManageEqualSizes(TransitionInfo transitionInfo)
    {
        Log.AppendLine($"Equal sizes - Transition not needed -  {transitionInfo.Id}");

        TransitionInfos.Remove(transitionInfo);

        if (ActiveDoc.GetElement(transitionInfo.Id) != null)
        {
            ActiveDoc.Delete(transitionInfo.Id);
        }

        SecureContinuityOfConnection(transitionInfo);
    }

    /// <summary>
    /// Relinks what the removed transition joined. A pipe info matching its first pipe is tried
    /// first, then bends, tees, unions and other transitions, in that order; only the first match
    /// is updated.
    /// </summary>
    private void SecureContinuityOfConnection(TransitionInfo transitionInfo)
    {
        Log.AppendLine($"Update ElementInfos to secure continuity of connection -  {transitionInfo.Id}");

        if (PipeInfos.FirstOrDefault(pi => pi.Id == transitionInfo.ConnectedPipes.FirstOrDefault()) is { } pipeInfo)
        {
            PipeInfos.Remove(pipeInfo);
            // Assigns the transition's own list object, so later edits to either info's
            // ConnectedFamilies show in both.
            pipeInfo.ConnectedFamilies = transitionInfo.ConnectedFamilies;
            PipeInfos.Add(pipeInfo);
        }
        else if (BendInfos.FirstOrDefault(x => transitionInfo.ConnectedFamilies.Contains(x.Id)) != null)
        {
            RemoveElementFromElementInfos(transitionInfo, BendInfos.Cast<ElementInfo>());
        }
        else if (TeeInfos.FirstOrDefault(x => transitionInfo.ConnectedFamilies.Contains(x.Id)) != null)
        {
            RemoveElementFromElementInfos(transitionInfo, TeeInfos.Cast<ElementInfo>());
        }
        else if (UnionInfos.FirstOrDefault(x => transitionInfo.ConnectedFamilies.Contains(x.Id)) != null)
        {
            RemoveElementFromElementInfos(transitionInfo, UnionInfos.Cast<ElementInfo>());
        }
        else if (TransitionInfos.FirstOrDefault(x => transitionInfo.ConnectedFamilies.Contains(x.Id)) != null)
        {
            RemoveElementFromElementInfos(transitionInfo, TransitionInfos.Cast<ElementInfo>());
        }
    }

    /// <summary>
    /// Draws two pipes of the selected type, five internal length units long, starting at the given
    /// connector origins along the second connector's axis in opposite directions. Their facing
    /// ends, at the original positions, are returned in consTemp.
    /// </summary>
    private void DrawTemporaryPipesForTransition(TransitionInfo transitionInfo,
        ElementId systemId, ElementId levelId,
        Tuple<Connector, Connector> cons,
        out Pipe pipe1, out Pipe pipe2, out Tuple<Connector, Connector> consTemp)
    {
        Log.AppendLine($"Creating new transition using temp pipes - {transitionInfo.Id}");

        var e0Point = cons.Item1.Origin;
        var e1Point = cons.Item2.Origin;

        var v2 = cons.Item2.CoordinateSystem.BasisZ;

        var e0End = GetPointAtDistance(e0Point, -v2, 5);
        var e1End = GetPointAtDistance(e1Point, v2, 5);

        pipe1 = Pipe.Create(ActiveDoc, systemId, SelectedPipeType.Id, levelId, e0Point, e0End);
        // Each temporary pipe gets the mapped new size of the connector it starts from, so the
        // transition fitting is sized between the two new diameters.
        pipe1.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)
            .Set(PipesDiametersFromTo[cons.Item1.Radius * 2]);

        pipe2 = Pipe.Create(ActiveDoc, systemId, SelectedPipeType.Id, levelId, e1Point, e1End);
        pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)
            .Set(PipesDiametersFromTo[cons.Item2.Radius * 2]);

        consTemp = pipe1.GetClosestConnectorsFrom(pipe2);
    }

    /// <summary>
    /// For example, a transition T listing families [B, X], where B is a bend: B is found, T is
    /// removed from B's ConnectedFamilies and X is added. B's list is changed in place on the
    /// shared info object.
    /// </summary>
    private void RemoveElementFromElementInfos(ElementInfo elementInfo, IEnumerable<ElementInfo> elementInfos)
    {
        if (elementInfo.ConnectedFamilies.Count < 0) return;

        var tmpList = elementInfos.ToList();
        if (tmpList.FirstOrDefault((x => elementInfo.ConnectedFamilies.Contains(x.Id))) is { } tmpInfo)
        {
            tmpList.Remove(tmpInfo);
            // The far-side family is the first connected id other than the neighbour found; with
            // one neighbour it is null and nothing is added.
            var newId = elementInfo.ConnectedFamilies.Where((x => x != tmpInfo.Id)).FirstOrDefault();
            tmpInfo.ConnectedFamilies.Remove(elementInfo.Id);

            if (newId != null && newId != ElementId.InvalidElementId)
            {
                tmpInfo.ConnectedFamilies.Add(newId);
            }

            tmpList.Add(tmpInfo);
        }

        elementInfos = tmpList;
    }

    /// <summary>
    /// Merges the two pipes into one: pipe 0 takes over pipe 1's connectors and families, pipe 1 is
    /// deleted, and pipe 0 is stretched to span both outer ends. Both pipes must have entries in
    /// PipeInfos.
    /// </summary>
    private void RemoveTransitionJoinPipes(TransitionInfo transitionInfo, List<Pipe> pipes)
    {
        Log.AppendLine($"Equal sizes - Transition not needed -  {transitionInfo.Id}");

        TransitionInfos.Remove(transitionInfo);
        SelectedFamilies.Remove(transitionInfo.Id);

        // The two connectors farthest apart across both pipes are the outer ends. For pipes from 0
        // to 10 and from 10.2 to 20, these are the ends at 0 and 20.
        Tuple<Connector, Connector> tupleCons =
            pipes[0].GetConnectors().Union(pipes[1].GetConnectors()).GetFarthestConnectors();

        PipeInfo PipeInfo0 = PipeInfos.FirstOrDefault(pi => pi.Id == pipes[0].Id);
        PipeInfo PipeInfo1 = PipeInfos.FirstOrDefault(pi => pi.Id == pipes[1].Id);

        PipeInfo0.Connectors.AddRange(PipeInfo1.Connectors);
        PipeInfo0.ConnectedFamilies.AddRange(PipeInfo1.ConnectedFamilies);
        ActiveDoc.Delete(pipes[1].Id);

        pipes[0].AdjustMepCurve(tupleCons.Item1.Origin, tupleCons.Item2.Origin, disconnect: true);
    }

    /// <summary>
    /// Unlike bends, tees with no target symbol are skipped, and the abort flag stops further work
    /// on each remaining tee.
    /// </summary>
    public void RestoreTees()
    {
        Log.AppendLine("Restoring Tees");

        ElementId newId = null;
        foreach (var teeInfo in TeeInfos)
        {
            newId = ElementId.InvalidElementId;
            ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.ConvertingFamilies, ++Counter, TotalCount);

            if (ActiveDoc.GetElement(teeInfo.Id) is not FamilyInstance teeInstance) continue;

            var newSymbol = FamilySymbolFinder.GetConvertToSymbol(teeInstance, out _);

            if (newSymbol is null || teeInstance.Symbol.Id == newSymbol.Id) continue;

            if (ProgressWindow.AbortFlag) continue;

            using var st = new Transaction(ActiveDoc, "restore tees");
            st.Start();

            Log.AppendLine($"Removing reducers connected to element - {teeInfo.Id}");

            var systemTypeId = GetSystemTypeIdFromElementInfo(teeInfo);

            // Neighbouring reducers, and elbows on the branch near 45 or 135 degrees, are absorbed
            // so that the new tee can connect straight to three pipes.
            foreach (var fid in teeInfo.ConnectedFamilies)
            {
                if (ActiveDoc.GetElement(fid) is not FamilyInstance fi) continue;

                if (fi.GetPartTypeFrom() == PartType.Transition)
                {
                    if (TransitionInfos.Where(x => x.Id == fid).FirstOrDefault() is { } transitionInfo)
                    {
                        if (transitionInfo.ConnectedPipes.Count > 0)
                        {
                            teeInfo.ConnectedPipes.AddRange(transitionInfo.ConnectedPipes);
                            // The reducer is deleted and its info removed only when it contributed
                            // pipes, so the tee gains those pipes.
                            ActiveDoc.Delete(fid);
                            TransitionInfos.RemoveAll(x => x.Id == fid);
                        }
                    }
                }
                else if (fi.GetPartTypeFrom() == PartType.Elbow && fi.GetConnectors() != null)
                {
                    var bendCons = fi.GetConnectors();
                    var middleTeeCon = (ActiveDoc.GetElement(teeInfo.Id)).GetConnectors().ToList();
                    var closestCons = middleTeeCon.ClosestConnectorsFrom(fi);

                    // The tee connector with the highest connector Id is taken as the middle, or
                    // branch, connector.
                    var middleTeeConsWithMaxId = middleTeeCon.Aggregate((curMax, x) => (x.Id > curMax.Id ? x : curMax));
                    if (IsMiddleTeeConConnectedWithBend(bendCons, closestCons, middleTeeConsWithMaxId))
                    {
                        // AngleTo gives radians between the elbow's two connector axes. For
                        // example 0.785 converts to about 45 degrees and passes the 42 to 48
                        // window.
                        var degree = UnitConversionUtils.ConvertFromInternalUnits(
                            Math.Abs(bendCons.First().CoordinateSystem.BasisZ
                                .AngleTo(bendCons.Last().CoordinateSystem.BasisZ)),
                            BelvodorUnit.Degrees);

                        if ((degree is >= 42 and <= 48 || degree is >= 132 and <= 138) &&
                            BendInfos.Where(x => x.Id == fid).FirstOrDefault() is { } bendInfo)
                        {
                            teeInfo.ConnectedPipes.AddRange(bendInfo.ConnectedPipes);
                            // The elbow is deleted only once three pipes are known; its pipes stay
                            // in the list even when the count is not reached.
                            if (teeInfo.ConnectedPipes.Count == 3)
                            {
                                ActiveDoc.Delete(fid);
                                BendInfos.RemoveAll(x => x.Id == fid);
                            }
                        }
                    }
                }
            }

            List<Pipe> tmpPipes = [];

            // With fewer or more than three pipes, a short temporary pipe is drawn outward along
            // each tee connector and the new tee is made on those pipes.
            if (teeInfo.ConnectedPipes.Count != 3 && systemTypeId != ElementId.InvalidElementId)
            {
                Log.AppendLine($"Create tee from temp pipes - {teeInfo.Id}");
                var pipeCols = (ActiveDoc.GetElement(teeInfo.Id)).GetConnectors();

                foreach (var connector in pipeCols)
                {
                    var levelId = (ActiveDoc.GetElement(teeInfo.Id)).ValidateLevelId();

                    var point0 = connector.Origin;
                    var v2 = connector.CoordinateSystem.BasisZ;

                    var endPoint = GetPointAtDistance(point0, v2, 5);

                    var newPipe =
                        Pipe.Create(ActiveDoc, systemTypeId, SelectedPipeType.Id, levelId, point0, endPoint);
                    newPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)
                        .Set(PipesDiametersFromTo[connector.Radius * 2]);
                    tmpPipes.Add(newPipe);
                }

                if (tmpPipes.Any(x => x == default))
                {
                    st.RollBack();
                    continue;
                }

                // Indexes the first three temporary pipes, so the old tee must have at least three
                // connectors.
                var orderedCons =
                    tmpPipes[0].GetClosestConnectors(tmpPipes[1], tmpPipes[2]).ToList().GetTeeConnectorsInOrder();

                newId = TryCreateNewTee(teeInfo, newId, orderedCons, st, tmpPipes);

                // TryCreateNewTee may already have committed or rolled back; rolling back again is
                // avoided by checking HasEnded.
                if (newId == ElementId.InvalidElementId && (!st.HasEnded()))
                {
                    st.RollBack();
                    continue;
                }
            }


            // Only reached when three pipes were gathered, which also means the temporary-pipe
            // branch above did not run.
            if (teeInfo.ConnectedPipes.Count == 3)
            {
                if (ProgressWindow.AbortFlag) continue;

                var pipes = teeInfo.ConnectedPipes.Select(x => ActiveDoc.GetElement(x) as Pipe).ToList();
                if (pipes.Any(x => x == default))
                {
                    st.RollBack();
                    continue;
                }

                var orderedCons = pipes[0].GetClosestConnectors(pipes[1], pipes[2]).ToList().GetTeeConnectorsInOrder();

                newId = TryCreateNewTee(teeInfo, newId, orderedCons, st);

                if (newId == ElementId.InvalidElementId && (!st.HasEnded()))
                {
                    st.RollBack();
                }
            }
        }
    }

    /// <summary>
    /// Collects every live pipe from all unions once. For each union it splits the first pipe lying
    /// on the insertion point and puts a union fitting in the cut.
    /// </summary>
    public void RestoreUnions()
    {
        Log.AppendLine("Restoring Unions");

        var cons = new List<ElementId>();
        //When splitting the pipes first we collect all the ids of the joined pipes

        foreach (var unionInfo in UnionInfos)
        {
            foreach (var pipeid in unionInfo.ConnectedPipes)
            {
                if (ActiveDoc.GetElement(pipeid) != null)
                {
                    cons.Add(pipeid);
                }
            }
        }

        Log.AppendLine("Collecting pipes for Unions");
        cons = cons.Distinct().ToList();

        // One transaction per union; it is committed only when a union fitting was placed.
        foreach (var unionInfo in UnionInfos)
        {
            ProgressWindow.UpdateProgressInfo(PipeTypeChangeDict.ConvertingFamilies, ++Counter, TotalCount);

            _ = ProgressWindow.AbortFlag;

            using var st = new Transaction(ActiveDoc, "restore unions");
            st.Start();

            for (var i = 0; i < cons.Count; i++)
            {
                var pipeid = cons[i];

                if (ActiveDoc.GetElement(pipeid) != null)
                {
                    var pipe = ActiveDoc.GetElement(pipeid) as Pipe;
                    // Pipes whose closest point to the insertion point is 0.00328084 internal
                    // units away or more are skipped.
                    if (((pipe.Location as LocationCurve).Curve.Project(unionInfo.InsertionPoint).XYZPoint -
                         unionInfo.InsertionPoint).GetLength() >= 0.00328084)
                    {
                        continue;
                    }

                    try
                    {
                        var intersectionResult = (ActiveDoc.GetElement(pipeid) as Pipe).Location as LocationCurve;
                        var proj = intersectionResult.Curve.Project(unionInfo.InsertionPoint);

                        // Splits the pipe at the projected point. The original id keeps one piece
                        // and newId1 is the other piece.
                        var newId1 = PlumbingUtils.BreakCurve(ActiveDoc, pipeid, proj.XYZPoint);

                        var pipe1 = ActiveDoc.GetElement(newId1) as Pipe;

                        Log.AppendLine($"Creating union on pipe ID - {pipe.Id}");
                        var connectorTuple = pipe.GetClosestConnectorsFrom(pipe1);

                        ActiveDoc.Create.NewUnionFitting(connectorTuple.Item1, connectorTuple.Item2);
                        // The new piece becomes a candidate for later unions, since their
                        // insertion points may lie on it.
                        cons.Add(pipe1.Id);

                        WarningSwallower.CommitWithOptions(st);
                        // Only one union is placed per info, so scanning stops after the first
                        // successful split.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and recorded, and the scan goes on to the next
                        // candidate pipe.
                        Log.AppendExceptionDetails(ex);
                        Log.AppendLine($"NonConvertedItem  - {pipeid} ");
                        var newErrorInfo = new ErrorItemInfo(ErrorItemType.Family, pipeid, pipe.Name,
                            PipeTypeChangeDict.InsertionOfUnionFittingFailed,
                            isVerifiable: true);
                        NonConvertedItemInfos.Add(newErrorInfo);
                    }
                }
            }
        }
    }

    #region Functions

    /// <summary>
    /// Returns true only when the closest connector pair links the elbow to the given middle tee
    /// connector; any null input gives false.
    /// </summary>
    private static bool IsMiddleTeeConConnectedWithBend(IEnumerable<Connector> bendCons, Tuple<Connector, Connector>
        closestCons,
        Connector middleTeeCon)
    {
        var result = false;

        if (middleTeeCon == null || bendCons == null || closestCons == null) return result;

        // Works out which item of the pair belongs to the elbow by owner id, then compares the
        // other item with the middle connector.
        if (closestCons.Item1.Owner.Id == bendCons.First().Owner.Id)
        {
            if (middleTeeCon.Id == closestCons.Item2.Id)
                result = true;
        }
        else
        {
            if (middleTeeCon.Id == closestCons.Item1.Id)
                result = true;
        }

        return result;
    }

    /// <summary>
    /// Looks in order at the info's own system id, its connected pipes' infos, and its connected
    /// families' infos in bend, union, tee and transition lists. The first valid id wins, and
    /// InvalidElementId is returned when none is found.
    /// </summary>
    private ElementId GetSystemTypeIdFromElementInfo(ElementInfo info)
    {
        if (info.SystemId != null && info.SystemId != ElementId.InvalidElementId)
        {
            return info.SystemId;
        }

        foreach (var pipeId in info.ConnectedPipes)
        {
            var pipeInfo = PipeInfos.FirstOrDefault(x => x.Id == pipeId);
            if (pipeInfo == null) continue;

            if (pipeInfo.SystemId != null && pipeInfo.SystemId != ElementId.InvalidElementId)
            {
                return pipeInfo.SystemId;
            }
        }

        foreach (var familyId in info.ConnectedFamilies)
        {
            var elemntInfo = (((BendInfos.Cast<ElementInfo>()
                    .Concat(UnionInfos))
                .Concat(TeeInfos))
                .Concat(TransitionInfos)).FirstOrDefault(x => x.Id == familyId);

            if (elemntInfo == null) continue;

            if (elemntInfo.SystemId != null && elemntInfo.SystemId != ElementId.InvalidElementId)
            {
                return elemntInfo.SystemId;
            }
        }

        return ElementId.InvalidElementId;
    }

    /// <summary>
    /// Normalises the vector before scaling, so only its direction counts. For example, start
    /// (0,0,0), vector (0,0,2) and distance 5 give (0,0,5). The vector must not be zero-length.
    /// </summary>
    public static XYZ GetPointAtDistance(XYZ start, XYZ vector, double distance)
    {
        return start + vector * distance / vector.GetLength();
    }

    #endregion
}

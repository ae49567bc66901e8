/*
 * Turns the ids chosen in a TypeChangeProcess into info records per element kind: pipes from the
 * merged pipe and conduit ids, and unions, elbows, tees and transitions from the family ids. Each
 * Manage method rescans its source ids on its own, reads only the document, and returns a fresh
 * list, so the methods can run in any order. A family lands in the list for its part type alone,
 * and ids of other part types are skipped. Every record takes its SystemId from the piping system
 * type parameter.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.ErrorManagement;
using LantaNix.PipeTypeChange.Logic;
using LantaNix.Utilities;

namespace LantaNix.PipeTypeChange.Data;

public class InfosCollector
{
    public InfosCollector(TypeChangeProcess typeChangeProcess, PipeType selectedPipeType)
    {
        ActiveDoc = typeChangeProcess.ActiveDoc;
        // Union is deferred: it drops duplicate ids and reads both source collections again on
        // each enumeration, which the ToList in ManagePipes snapshots.
        SelectedCurves = typeChangeProcess.SelectedPipes.Union(typeChangeProcess.SelectedConduits);
        SelectedFamilies = typeChangeProcess.SelectedFamilies;
        SelectedPipeType = selectedPipeType;
    }

    private Document ActiveDoc { get; }
    public IEnumerable<ElementId> SelectedCurves { get; }
    public IEnumerable<ElementId> SelectedFamilies { get; }
    public PipeType SelectedPipeType { get; }
    private LogFile Log => Context.Current.LogFile;

    /// <summary>
    /// Each union record holds its id, location point, connected pipes and system id; connectors
    /// and connected families are not gathered for unions.
    /// </summary>
    public List<UnionInfo> ManageUnions()
    {
        Log.AppendLine("Managing Unions");

        var unions = new List<UnionInfo>();
        foreach (var selectedFamilyId in SelectedFamilies.ToList())
        {
            var familyInstance = ActiveDoc.GetElement(selectedFamilyId) as FamilyInstance;
            // Only union fittings pass; other families in the selection are left for the other
            // Manage methods.
            if (familyInstance.GetPartTypeFrom() != PartType.Union) continue;
            Log.AppendLine($"Collecting Union - {familyInstance.Symbol.FamilyName} - {selectedFamilyId}");
            var locationPoint = familyInstance.Location as LocationPoint;
            var unionInfo = new UnionInfo
            {
                Id = selectedFamilyId,
                InsertionPoint = locationPoint.Point,
                ConnectedPipes = familyInstance.GetInterconnectedPipesFrom(),
                SystemId = familyInstance.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId()
            };
            unions.Add(unionInfo);
        }

        return unions;
    }

    public List<PipeInfo> ManagePipes()
    {
        Log.AppendLine("Managing Pipes");

        var pipes = new List<PipeInfo>();
        foreach (var selectedCurveId in SelectedCurves.ToList())
        {
            // Conduits in SelectedCurves are filtered out here, so only Pipe elements yield a
            // PipeInfo.
            if (ActiveDoc.GetElement(selectedCurveId) is not Pipe) continue;
            if (ActiveDoc.GetElement(selectedCurveId) is not Pipe pipe) continue;
            Log.AppendLine($"Collecting Pipe - {selectedCurveId}");

            // A pipe record holds its connected families and connectors but no connected pipes,
            // since the fittings' records carry the pipe links.
            var pipeInfo = new PipeInfo
            {
                Id = selectedCurveId,
                ConnectedFamilies = pipe.GetInterconnectedFamiliesFromPipe(),
                Connectors = pipe.GetInterConnectedConnectorsFromPipes(),
                SystemId = pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId()
            };
            pipes.Add(pipeInfo);
        }

        return pipes;
    }

    /// <summary>
    /// Same scan as ManageTees and ManageTranstions, differing only in the part type kept: ids that
    /// are not family instances are skipped first, then anything that is not an elbow.
    /// </summary>
    public List<BendInfo> ManageBends()
    {
        Log.AppendLine("Managing Bends");

        var bends = new List<BendInfo>();
        foreach (var selectedFamilyId in SelectedFamilies.ToList())
        {
            if (ActiveDoc.GetElement(selectedFamilyId) is not FamilyInstance familyInstance) continue;
            if (familyInstance.GetPartTypeFrom() != PartType.Elbow) continue;
            Log.AppendLine($"Collecting Bend - {selectedFamilyId}");

            var bendInfo = new BendInfo
            {
                ConnectedPipes = familyInstance.GetInterconnectedPipesFrom(),
                ConnectedFamilies = familyInstance.GetInterconnectedFamiliesFrom(),
                Id = selectedFamilyId,
                Connectors = familyInstance.GetInterConnectedConnectors(),
                SystemId = familyInstance.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId()
            };
            bends.Add(bendInfo);
        }

        return bends;
    }

    /// <summary>
    /// Keeps only tee fittings, with their connected pipes, families, connectors and system id.
    /// </summary>
    public List<TeeInfo> ManageTees()
    {
        var tees = new List<TeeInfo>();
        Log.AppendLine("Managing Tees");

        foreach (var selectedFamilyId in SelectedFamilies.ToList())
        {
            if (ActiveDoc.GetElement(selectedFamilyId) is not FamilyInstance familyInstance) continue;
            if (familyInstance.GetPartTypeFrom() != PartType.Tee) continue;
            Log.AppendLine($"Collecting Tee - {selectedFamilyId}");

            var teeInfo = new TeeInfo
            {
                Id = selectedFamilyId,
                ConnectedPipes = familyInstance.GetInterconnectedPipesFrom(),
                ConnectedFamilies = familyInstance.GetInterconnectedFamiliesFrom(),
                SystemId = familyInstance.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId(),
                Connectors = familyInstance.GetInterConnectedConnectors()
            };
            tees.Add(teeInfo);
        }

        return tees;
    }

    /// <summary>
    /// Keeps only transition fittings, filled the same way as bends and tees.
    /// </summary>
    public List<TransitionInfo> ManageTranstions()
    {
        Log.AppendLine("Managing Bends");
        
        var transitions = new List<TransitionInfo>();
        foreach (var selectedFamilyId in SelectedFamilies.ToList())
        {
            if (ActiveDoc.GetElement(selectedFamilyId) is not FamilyInstance familyInstance) continue;
            if (familyInstance.GetPartTypeFrom() != PartType.Transition) continue;
            Log.AppendLine($"Collecting Transition - {selectedFamilyId}");

            var transitionInfo = new TransitionInfo
            {
                ConnectedPipes = familyInstance.GetInterconnectedPipesFrom(),
                ConnectedFamilies = familyInstance.GetInterconnectedFamiliesFrom(),
                Id = selectedFamilyId,
                Connectors = familyInstance.GetInterConnectedConnectors(),
                SystemId = familyInstance.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId()
            };
            transitions.Add(transitionInfo);
        }

        return transitions;
    }
}

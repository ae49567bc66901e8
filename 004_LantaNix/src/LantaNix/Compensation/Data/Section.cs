/*
 * Finds the whole straight pipe run that a given pipe belongs to, then the run's two outermost
 * connectors. It walks from pipe to pipe, both where pipes touch directly and through union
 * fittings. The constructor first fills PipeIds and UnionIds, then GetBorderPoints. That order
 * matters, because the border search reads every connector of the collected elements.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;

namespace LantaNix.Compensation.Data
{
    public class Section
    {
        #region properties
        public Document ActiveDoc { get; }
        public List<ElementId> PipeIds { get; set; }
        public List<ElementId> UnionIds { get; set; }
        public Connector StartConnector { get; set; }
        public Connector EndConnector { get; set; }
        private LogFile Log => Context.Current.LogFile;
        #endregion

        #region constructors
        public Section(ElementId pipeId, Document activeDoc)
        {

            this.ActiveDoc = activeDoc;
            SelectEntireStraightPipeRun(pipeId);
            GetBorderPoints();
        }


        public void SelectEntireStraightPipeRun(ElementId elId)
        {
            Log.AppendLine("Section - determine section from pipe");
            // If the id is not a pipe, PipeIds and UnionIds stay unassigned.
            if (!(ActiveDoc.GetElement(elId) is Pipe pipe)) return;
            PipeIds = new List<ElementId>() { pipe.Id };
            UnionIds = new List<ElementId>();
            // PipeIds grows inside this loop, so each newly found pipe gets visited in turn. The
            // Contains checks below keep a pipe from being added twice, which lets the walk end.
            for (var i = 0; i < PipeIds.Count; i++)
            {
                foreach (Connector connector in (ActiveDoc.GetElement(PipeIds[i]) as Pipe).ConnectorManager.Connectors)
                {
                    var pipeAfterCoupler = GetPipeAfterCoupler(connector,out var union);
                    if (union != null&&!UnionIds.Contains(union.Id)) {UnionIds.Add(union.Id);Log.AppendLine($"Section - Union {union.Id}"); }
                    if(pipeAfterCoupler != null&&!PipeIds.Contains(pipeAfterCoupler.Id)) { PipeIds.Add(pipeAfterCoupler.Id); Log.AppendLine($"Section - Union {pipeAfterCoupler.Id}"); }

                }
            }
        }

        private Pipe GetPipeAfterCoupler(Connector fromConnector,out FamilyInstance union)
        {
            union = null;
            if (!fromConnector.IsConnected) return null;
            // The connector on the far side, belonging to the neighbouring element.
            Connector toConnector = fromConnector.AllRefs.Cast<Connector>().First(x => x.Owner.Id != fromConnector.Owner.Id);
            var owner = toConnector.Owner;
            // A pipe joined directly, with no fitting between, belongs to the same run.
            if (owner is Pipe) return owner as Pipe;
            if (!(owner is FamilyInstance fi)) return null;
            // Only families with this part type value are passed through. Any other fitting ends
            // the run on this side.
            if (fi.Symbol.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE).AsInteger() != 13) { return null; }
            union = fi;
            var conns = fi.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Where(x => x.Id != toConnector.Id);
            // The fitting is passed through only when it has exactly one other connector. A
            // fitting with more branches stops the walk.
            if (conns.Count() > 1) return null;
            // From that other connector, the first connected pipe is taken. The result is null
            // when the connector is free or leads to no pipe.
            toConnector = conns.FirstOrDefault()?.AllRefs.Cast<Connector>().FirstOrDefault(x => x.Owner is Pipe);
            if (toConnector == null) return null;
            owner = toConnector.Owner;
            if (owner is Pipe) return owner as Pipe;
            return null;
        }

        private void GetBorderPoints()
        {
            Log.AppendLine("Section - border Points");
            // Connectors of every pipe and union in the run are compared. The farthest pair
            // becomes the run's start and end.
            var tuple = ConnectionUtils.GetFarthestConnectors(AllSectionConnectors());
            StartConnector = tuple.Item1;
            EndConnector = tuple.Item2;
        }

        private List<Connector> AllSectionConnectors()
        {
            var connectors = new List<Connector>();
            foreach (var id in PipeIds)
            {
                var p = ActiveDoc.GetElement(id) as Pipe;
                connectors.AddRange(p.ConnectorManager.Connectors.Cast<Connector>());
            }
            foreach (var id in UnionIds)
            {
                var p = ActiveDoc.GetElement(id) as FamilyInstance;
                connectors.AddRange(p.MEPModel.ConnectorManager.Connectors.Cast<Connector>());
            }
            return connectors;
        }


        #endregion
    }
}

/*
 * Turns the selected pipes into runs and redraws each run long enough to need compensation.
 * MakeSections groups the selected ids into Sections, then MakeCompensedSections handles each
 * qualifying section. First it builds a CompensedSection. Then, in a transaction, it deletes the
 * run's pipes and unions and draws straight pieces, U-loops and elbows in their place, joined
 * again to the neighbouring connectors. The CompensedSection has to exist before the deletion,
 * because it reads positions and linked connectors from the elements being removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using LantaNix.ErrorManagement;

namespace LantaNix.Compensation.Data
{
    public class SectionCollection
    {
        #region propertion
        /// <summary>
        /// Holds only the sections that met the length threshold and were redrawn.
        /// </summary>
        public List<CompensedSection> CompensedSections { get; set; } = new List<CompensedSection>();
        public List<Section> Sections { get; set; } = new List<Section>();
        public Document ActiveDoc { get; set; }
        private LogFile Log => Context.Current.LogFile;
        #endregion

        #region constructors
        public SectionCollection(List<ElementId> selectedPipes, IUserInput userInput, Document activeDoc)
        {
            ActiveDoc = activeDoc;
            MakeSections(selectedPipes);
            MakeCompensedSections(Sections, userInput);
        }

        private void MakeSections(List<ElementId> selectedPipes)
        {
            Log.AppendLine("Make Sections");
            for (var i = 0; i < selectedPipes.Count; i++)
            {
                var id = selectedPipes[i];
                // A selected pipe already found inside an earlier section is skipped. Selecting
                // several pipes of one run therefore yields a single section.
                if (Sections.Where(x => x.PipeIds.Contains(id)).FirstOrDefault() == null)
                {
                    var section = new Section(id, ActiveDoc);
                    Sections.Add(section);
                }
            }
            
        }

        private void MakeCompensedSections(List<Section> sections, IUserInput userInput)
        {
            Log.AppendLine("Make CompensedSections");
            foreach (var section in sections)
            {
                // Both sides are rounded to 5 decimals, so a run exactly as long as the defined
                // length still qualifies. Shorter runs are left as they are.
                if(Math.Round(section.StartConnector.Origin.DistanceTo(section.EndConnector.Origin), 5) >= Math.Round(userInput.InternalUnitDefinedLength, 5))
                {
                    var compensedSection = new CompensedSection(CreatePipeInfo(section), section.StartConnector, section.EndConnector, userInput);
                    CompensedSections.Add(compensedSection);
                    // Each qualifying section is deleted and drawn again in its own committed transaction.
                    DeleteSectionItemsFromDocument(section, compensedSection);
                }
            }
            Log.AppendLine($"Sections = {sections.Count} ");
            Log.AppendLine($"CompensedSections = {CompensedSections.Count}");
        }

        private PipeInfo CreatePipeInfo(Section section)
        {
            Log.AppendLine("CreatePipeInfo");
            // The redrawn run takes its type, system, level and diameter from the first pipe in
            // PipeIds only.
            var pipe = ActiveDoc.GetElement(section.PipeIds.First()) as Pipe;
            var pipeInfo = new PipeInfo();
            pipeInfo.Name = pipe.Name;
            pipeInfo.PipeTypeId = pipe.PipeType.Id;
            pipeInfo.SystemId = pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId();
            pipeInfo.LevelId = pipe.ReferenceLevel.Id;
            pipeInfo.Diameter = pipe.Diameter;
            Log.AppendLine("Name = " + pipeInfo.Name);
            Log.AppendLine($"PipeTypeId = {pipe.PipeType.Id}");
            Log.AppendLine($"Diameter = {pipe.Diameter} ");
            return pipeInfo;
        }

        public void DeleteSectionItemsFromDocument(Section section, CompensedSection compensedSection)
        {
            Log.AppendLine("Delete items from Document");
            // Deletion and drawing share one transaction, so they are committed together.
            using (Transaction t = new Transaction(ActiveDoc, "DrawUShape"))
            {
                t.Start();
                var allIds = new List<ElementId>();
                allIds.AddRange(section.PipeIds);
                allIds.AddRange(section.UnionIds);
                // The null check skips ids that no longer resolve to an element in the document.
                foreach (var item in allIds) { if (ActiveDoc.GetElement(item) != null) ActiveDoc.Delete(item); }
                DrawCompensedSection(compensedSection);
                t.Commit();
            }
        }

        /// <summary>
        /// Draws the run again from its start point: a straight piece, then a U-loop (arm out, width
        /// along the run, arm back), and so on up to the last straight piece, which ends at the end
        /// point. The loops stand out sideways and level; beside a vertical run they stand out along
        /// X. Consecutive pipes are joined with the pipe type's elbows, and the ends with the
        /// connectors the run was joined to.
        /// </summary>
        private void DrawCompensedSection(CompensedSection compensedSection)
        {
            Log.AppendLine("Draw CompensedSection");
            var pipeInfo = compensedSection.PipeInfo;
            // The side direction is along × Z. For a run along +X, (1,0,0) × (0,0,1) = (0,−1,0),
            // so the loops stand out toward −Y.
            var along = (compensedSection.XYZEndConnector - compensedSection.XYZStartConnector).Normalize();
            var side = along.CrossProduct(XYZ.BasisZ);
            side = side.IsZeroLength() ? XYZ.BasisX : side.Normalize();
            var arm = side * compensedSection.Ushape.ArmLengthFeet;
            var width = along * compensedSection.Ushape.WidthFeet;

            var points = new List<XYZ> { compensedSection.XYZStartConnector };
            // Each loop adds three points after its straight piece, and the loop breaks after the
            // last piece. With 2 loops and 3 pieces that gives 1 + 3 + 2·3 = 10 points, so 9
            // pipes.
            for (var i = 0; i < compensedSection.CountShortPipes; i++)
            {
                points.Add(points.Last() + along * compensedSection.PipeLengthShort);
                if (i == compensedSection.CountUshapes) break;
                points.Add(points.Last() + arm);
                points.Add(points.Last() + width);
                points.Add(points.Last() - arm);
            }

            Pipe previous = null;
            for (var i = 1; i < points.Count; i++)
            {
                // Pipe.Create takes no diameter, so it is set right after creation.
                var pipe = Pipe.Create(ActiveDoc, pipeInfo.SystemId, pipeInfo.PipeTypeId, pipeInfo.LevelId, points[i - 1], points[i]);
                pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(pipeInfo.Diameter);
                // Connector 0 is used as each pipe's start and 1 as its end. The first pipe is
                // joined to the start neighbour, and each later pipe gets an elbow to the one
                // before it.
                if (previous == null) ConnectTo(pipe.ConnectorManager.Lookup(0), compensedSection.StartConnectorTo);
                else ActiveDoc.Create.NewElbowFitting(previous.ConnectorManager.Lookup(1), pipe.ConnectorManager.Lookup(0));
                previous = pipe;
            }
            // The last pipe's end goes to the end neighbour. ConnectTo does nothing when that link
            // is null.
            ConnectTo(previous.ConnectorManager.Lookup(1), compensedSection.EndConnectorTo);
        }

        private static void ConnectTo(Connector connector, Connector connectorTo)
        {
            if (connectorTo != null) connector.ConnectTo(connectorTo);
        }

        #endregion
    }
}

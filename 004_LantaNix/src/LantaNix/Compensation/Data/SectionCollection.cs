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

        /// <summary>
        /// A pipe already inside an earlier section is skipped, so a run with several selected
        /// pipes is built once. The first selected pipe of a run seeds it.
        /// </summary>
        private void MakeSections(List<ElementId> selectedPipes)
        {
            Log.AppendLine("Make Sections");
            for (var i = 0; i < selectedPipes.Count; i++)
            {
                var id = selectedPipes[i];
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
                // Length between the end connectors in internal units. Both sides are rounded to 5
                // decimals so a run drawn at exactly the limit still qualifies.
                if(Math.Round(section.StartConnector.Origin.DistanceTo(section.EndConnector.Origin), 5) >= Math.Round(userInput.InternalUnitDefinedLength, 5))
                {
                    // Built before the deletion below because it reads the section's connectors.
                    var compensedSection = new CompensedSection(CreatePipeInfo(section), section.StartConnector, section.EndConnector, userInput);
                    CompensedSections.Add(compensedSection);
                    // Each qualifying section is deleted in its own committed transaction.
                    DeleteSectionItemsFromDocument(section);
                }
            }
            Log.AppendLine($"Sections = {sections.Count} ");
            Log.AppendLine($"CompensedSections = {CompensedSections.Count}");
        }

        /// <summary>
        /// All properties come from the seed pipe, the first id in PipeIds.
        /// </summary>
        private PipeInfo CreatePipeInfo(Section section)
        {
            Log.AppendLine("CreatePipeInfo");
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

        public void DeleteSectionItemsFromDocument(Section section)
        {
            Log.AppendLine("Delete items from Document");
            using (Transaction t = new Transaction(ActiveDoc, "DrawUShape"))
            {
                t.Start();
                var allIds = new List<ElementId>();
                allIds.AddRange(section.PipeIds);
                allIds.AddRange(section.UnionIds);
                // Ids no longer in the document are skipped.
                foreach (var item in allIds) { if (ActiveDoc.GetElement(item) != null) ActiveDoc.Delete(item); }
                t.Commit();
            }
        }

        #endregion
    }
}

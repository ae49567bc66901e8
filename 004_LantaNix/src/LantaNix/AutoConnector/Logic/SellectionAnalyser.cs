/*
 * Checks a two-element selection and classifies how it can be joined. Analyse sets three public
 * results in order: whether at least one element passes ValidationUtils.ValidateContent, whether
 * every element has connectors, and which KindOfConnection the pair of element types implies. The
 * command reads these results afterwards and stops at the first failing one, so Analyse must run
 * before they are read.
 */
using LantaNix.AutoConnector.Data;
using LantaNix.ErrorManagement;

using Autodesk.Revit.DB;
using LantaNix.Utilities;

namespace LantaNix.AutoConnector.Logic {
    public class SellectionAnalyser {
        /// <summary>
        /// Starts true and is only ever set to false, so an empty list counts as having connectors.
        /// </summary>
        public bool ElementsHaveConnectors { get; set; } = true;
        public List<SelectedElement> SelectedElements { get; set; }
        public Document ActiveDoc { get; set; }
        /// <summary>
        /// Starts false; one element passing validation is enough to set it.
        /// </summary>
        public bool IsManufacturerValidated { get; set; }
        /// <summary>
        /// Keeps its initial value when the two types match no known pairing.
        /// </summary>
        public KindOfConnection IdentifiedKindOfConnection { get; set; }
        private LogFile Log
        {
            get
            {
                return Context.Current.LogFile;
            }
        }
        
        public SellectionAnalyser(List<SelectedElement> selectedElements, Document activeDoc) {
            SelectedElements = selectedElements;
            ActiveDoc = activeDoc;
        }

        public void Analyse() {
            //Execute all set checks                     
            SetIsManufacturerValidated(SelectedElements, ActiveDoc);
            SetElementsHaveConnectors(SelectedElements, ActiveDoc);
            SetIdentifiedKindOfConnection(SelectedElements);
        }

        /// <summary>
        /// Stops at the first element that passes, with Log.AppendLine handed over as the logging
        /// callback.
        /// </summary>
        private void SetIsManufacturerValidated(List<SelectedElement> selectedElements, Document activeDoc) {
            foreach(SelectedElement selectedElement in selectedElements) {
                if(ValidationUtils.ValidateContent(activeDoc.GetElement(selectedElement.Id), Log.AppendLine)) {
                    IsManufacturerValidated = true;
                    break;
                }
            }
            Log.AppendLine($"IsManufacturerValidated = {IsManufacturerValidated}");
        }

        private void SetElementsHaveConnectors(List<SelectedElement> selectedElements, Document activeDoc) {
            foreach(SelectedElement selectedElement in selectedElements) {
                // The first element whose connector collection has no items clears the flag and
                // ends the loop.
                if(!(activeDoc.GetElement(selectedElement.Id).GetConnectors() is var x && x.Count() != 0)) {
                    ElementsHaveConnectors = false;
                    break;
                }
            }
            Log.AppendLine($"ElementsHaveConnectors = {ElementsHaveConnectors}");
        }

        /// <summary>
        /// Reads indexes 0 and 1, so the list must hold at least two entries; their order does not
        /// change the result. Example: Duct and FamilyInstance miss the first list, which lacks
        /// Duct, and match the second, giving FamilyAndDuct, while Pipe and Duct match neither.
        /// </summary>
        private void SetIdentifiedKindOfConnection(List<SelectedElement> selectedElements) {
            Log.AppendLine("Start identifying connection");
            if(selectedElements[0].ElementType == SelectedElementType.Other ||
                selectedElements[1].ElementType == SelectedElementType.Other) {
                return;
            }
            // Same-type pairs map directly; a type outside the three named ones falls to default
            // and sets nothing.
            if(selectedElements[0].ElementType == selectedElements[1].ElementType) {
                switch(selectedElements[0].ElementType) {
                    case (SelectedElementType.FamilyInstance): {
                        IdentifiedKindOfConnection = KindOfConnection.BothFamilies;
                        break;
                    }
                    case (SelectedElementType.Duct): {
                        IdentifiedKindOfConnection = KindOfConnection.BothDucts;
                        break;
                    }
                    case (SelectedElementType.Pipe): {
                        IdentifiedKindOfConnection = KindOfConnection.BothPipes;
                        break;
                    }
                    default: {
                        break;
                    }
                };
            } else {
                List<SelectedElementType> analyser = new List<SelectedElementType>() { SelectedElementType.Pipe, SelectedElementType.FamilyInstance };
                if(analyser.Contains(selectedElements[0].ElementType) && analyser.Contains(selectedElements[1].ElementType)) {
                    IdentifiedKindOfConnection = KindOfConnection.FamilyAndPipe;
                }
                analyser.Clear();
                analyser = new List<SelectedElementType>() { SelectedElementType.Duct, SelectedElementType.FamilyInstance };
                if(analyser.Contains(selectedElements[0].ElementType) && analyser.Contains(selectedElements[1].ElementType)) {
                    IdentifiedKindOfConnection = KindOfConnection.FamilyAndDuct;
                }
            }
            Log.AppendLine($"IdentifiedKindOfConnection = {IdentifiedKindOfConnection}");
        }
    }
}

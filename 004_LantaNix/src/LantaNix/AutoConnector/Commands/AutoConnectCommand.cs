/*
 * Runs a Revit command that asks the user to pick two elements, checks them and joins them.
 * RealExecute first calls TryCollectSelectedElements, which returns the accepted picks, each a
 * pipe, duct or family instance. Only a list of exactly two goes on to SellectionAnalyser. Its
 * three flags are tested in order, and a failing one ends the command with a dialog and Cancelled.
 * ConnectionMaker then does the modelling inside its own transaction, and any exception raised
 * during analysis or connection is passed to ErrorHandler and reported as Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using LantaNix.AutoConnector.Data;
using LantaNix.AutoConnector.Logic;
using LantaNix.AutoConnector.Translations;
using LantaNix.ErrorManagement;
using LantaNix.Utilities;

namespace LantaNix.AutoConnector.Commands {
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for the command, which is why
    /// ConnectionMaker starts and commits its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class AutoConnectCommand : AbstractCommand {
        /// <summary>
        /// The command that runs now, set when RealExecute starts.
        /// </summary>
        public static AutoConnectCommand? CurrentInstance { get; set; }
        /// <summary>
        /// Reads the log from Context.Current on every access, so entries go to whatever log file
        /// the context holds at that moment.
        /// </summary>
        private LogFile Log
        {
            get
            {
                return Context.Current.LogFile;
            }
        }
        /// <summary>
        /// Returns Succeeded only after all three analyser checks pass and the connection routine
        /// runs. A pick list of any size other than two, such as after the user cancels a pick,
        /// gives Cancelled without a dialog.
        /// </summary>
        public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            CurrentInstance = this;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document activeDoc = uidoc.Document;

            // Called outside the try block because it catches its own exceptions and returns
            // whatever it has collected so far.
            var selectedElements = TryCollectSelectedElements(commandData);                             //Collecting Primary and Secondary Elements

            try {

                if(selectedElements.Count == 2) {
                    var sellectionAnalyser = new SellectionAnalyser(selectedElements, activeDoc);
                    sellectionAnalyser.Analyse();

                    // The checks run in this order, so a selection that fails several of them
                    // shows only the first failing check's message.
                    if(sellectionAnalyser.IsManufacturerValidated == false) {
                        TaskDialog.Show(AutoConnectDict.DirectConnector, AutoConnectDict.SelectionDoesnTContainBelvodorElement);         //Check if Selected any Belvodor element
                        return Result.Cancelled;
                    }
                    if(sellectionAnalyser.ElementsHaveConnectors == false) {
                        TaskDialog.Show(AutoConnectDict.DirectConnector, AutoConnectDict.SelectedElementSHasNoConnectors);           //Check if Selected element Has connectors
                        return Result.Cancelled;
                    }
                    if(sellectionAnalyser.IdentifiedKindOfConnection == KindOfConnection.Other) {
                        TaskDialog.Show(AutoConnectDict.DirectConnector, AutoConnectDict.ConnectionMethodNotIdentified);           //Check if any connection method was identified
                        return Result.Cancelled;
                    }

                    // The list order is passed on unchanged, and in the linear-element routines
                    // the second element is the one moved onto the first.
                    var connectionMaker = new ConnectionMaker(sellectionAnalyser.IdentifiedKindOfConnection,
                                                              selectedElements, activeDoc);
                    connectionMaker.ConnectUsingConnectionMethod();
                    return Result.Succeeded;
                }
                return Result.Cancelled;
            } catch(Exception ex) {
                ErrorHandler.HandleError(ex);
                return Result.Failed;
            }
        }

        /// <summary>
        /// Lets the user pick two elements one after another and returns those accepted. Any
        /// exception, including the one Revit raises when a pick is cancelled, ends collection and
        /// returns the partial list.
        /// </summary>
        private List<SelectedElement> TryCollectSelectedElements(ExternalCommandData commandData) {
            List<SelectedElement> selectedElements = new List<SelectedElement>();
            try {
                Log.AppendLine("Start selecting elements");
                var ui = commandData.Application.ActiveUIDocument.Selection;
                Document activeDoc = commandData.Application.ActiveUIDocument.Document;

                var reference = ui.PickObject(ObjectType.Element, AutoConnectDict.PleaseSelectFirtsObjectToConnect);
                var element = SelectedElement.ValidateSelectedElement(reference, activeDoc);
                // A pick that is not a family instance, pipe or duct yields null and is not added,
                // leaving the list short so the command cancels.
                if(element != null) {
                    Log.AppendLine($"{activeDoc.GetElement(element.Id).Name} - Type {element.ElementType} - {element.Id}");
                    selectedElements.Add(element);
                }
                var reference1 = ui.PickObject(ObjectType.Element, AutoConnectDict.PleaseSelectSecondObjectToConnect);
                var element1 = SelectedElement.ValidateSelectedElement(reference1, activeDoc);

                //Unable to choose second one elemet from first connection set
                if(element1 == null) {
                    // The catch below turns this into a return of the list holding at most the
                    // first element.
                    throw new ArgumentNullException();
                }

                // Gathers the owner ids of every element already attached to the second element's
                // connected connectors.
                var element1Connectors = activeDoc.GetElement(element1.Id).GetConnectors();
                List<ElementId> passedConnectedElementIds = new List<ElementId>();

                foreach(var connector in element1Connectors.Where(x => x.IsConnected == true)) {
                    var connectedTo = connector.GetConnectorConnectedWith();
                    passedConnectedElementIds.Add(connectedTo.Owner.Id);
                }
                var test = passedConnectedElementIds.Contains(selectedElements[0].Id);
                // The second element is kept only if it differs from the first and is not already
                // directly connected to it; otherwise the list stays at one entry and the command
                // cancels. If the first pick was rejected, indexing the empty list throws and the
                // catch returns it empty.
                if(element1 != null && selectedElements[0].Id != element1.Id && !test) {
                    Log.AppendLine($"{activeDoc.GetElement(element1.Id).Name} - Type {element1.ElementType} - {element1.Id}");
                    selectedElements.Add(element1);
                }
                return selectedElements;
            } catch(Exception) {
                return selectedElements;
            }
        }
    }
}

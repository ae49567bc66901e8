namespace LantaNix.Prefab
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using LantaNix.ErrorManagement;
    using LantaNix.Prefab.Translations;
    using LantaNix.Utilities;
    using LantaNix.Utilities.Exceptions;
    using LantaNix.Utilities.GUI;

    /// <summary>
    /// Belvodor prefab command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CreatePrefabCommand : AbstractCommand
    {
        /// <summary>
        /// Gets or sets the <see cref="Autodesk.Revit.DB.AssemblyInstance"/> that was selected before running the command.
        /// </summary>
        private AssemblyInstance AssemblyInstance { get; set; }

        /// <summary>
        /// Gets the <see cref="Autodesk.Revit.DB.Document"/> that the command operates on.
        /// </summary>
        private Document Doc => Context.Current.Doc;

        /// <summary>
        /// Gets or sets a list of element ids that are stored in <see cref="Autodesk.Revit.UI.Selection.Selection"/> upon
        /// choosing the command.
        /// </summary>
        private IList<ElementId> SelIds { get; set; }

        /// <inheritdoc/>
        public override Result RealExecute(ExternalCommandData cmdData, ref string msg, ElementSet elems)
        {
            // The selection is captured before validation so the catch block can restore it;
            // ValidateContext may replace SelIds with the members of a selected assembly.
            Selection selection = cmdData.Application.ActiveUIDocument.Selection;
            IList<ElementId> selIds = this.SelIds = selection.GetElementIds().ToList();
            IProgressDialogAbort pda = null;

            try
            {
                // Every transaction opened by the steps below belongs to this group, so Assimilate
                // merges them into a single undo entry, and leaving the using block without
                // Assimilate discards them all.
                using (TransactionGroup tg = new TransactionGroup(CurrentContext.Doc, "Create Belvodor Prefab"))
                {
                    tg.Start();

                    // Must run first: it rejects family documents, empty selections and unsaved
                    // projects, and it sets AssemblyInstance, which later steps use to choose
                    // between creating and expanding an assembly.
                    this.ValidateContext();

                    // Reset selection after the selected elements may have been adjusted to reflect what can be found within
                    // an assembly.
                    selection.SetElementIds(selIds);

                    pda = CurrentContext.IProgDialogA = ProgWindowWrapper.DisplayProgWindow(PrefabDict.ProcessingSelection, true);

                    SelectionInfo selInfo = new SelectionInfo(this.SelIds, this.AssemblyInstance);
                    selInfo.Initialize();

                    // The progress window is hidden while the question is shown. Answering No
                    // rethrows the exception, and the catch block treats that as a silent cancel.
                    if (selInfo.UnavailableItemsDetected)
                    {
                        pda.Hide();
                        PFUnavailableItemsException ex = new PFUnavailableItemsException();
                        TaskDialogResult result = GuiUtils.ShowWarningDialogYesNo(
                            PrefabDict.InvalidInput,
                            $"{ex.Message}{Environment.NewLine}{Environment.NewLine}" +
                            $"{PrefabDict.WouldYouLikeToContinuePreparingPrefabAnyway}");

                        if (result == TaskDialogResult.No)
                        {
                            throw ex;
                        }

                        pda.UnHide();
                    }

                    selInfo.CreateSchedule();

                    BelvodorPrefab wPrefab = new BelvodorPrefab(selInfo, this.AssemblyInstance);

                    // The value only holds if no branch runs. Both branches assign it through
                    // their out parameter.
                    bool createNewSheet = true;
                    if (this.AssemblyInstance == null)
                    {
                        wPrefab.CreateBelvodorAssembly(out createNewSheet);
                    }
                    else
                    {
                        wPrefab.ExpandExistingAssembly(out createNewSheet);
                    }

                    // Project parameters are set after the assembly exists, whether it is new or
                    // expanded, and before any sheet is made.
                    wPrefab.SetUpProjectParameters();

                    if (createNewSheet)
                    {
                        wPrefab.CreateAndEmbedPrefabStorage();
                        wPrefab.CrateAndTagAssemblySheet();
                    }

                    // The group is assimilated before views are switched, so changing the active
                    // view and closing views are not part of the merged transaction.
                    tg.Assimilate();
                    pda.Close();

                    if (wPrefab.PrefabViewSheet != null)
                    {
                        CurrentContext.UIDoc.ActiveView = wPrefab.PrefabViewSheet;
                    }

                    wPrefab.ClosePrefabViews();
                }

                return Result.Succeeded;
            }
            catch (Exception)
            {
                // If the command is cancelled the selection of the selected elements may have been adjusted to reflect member
                // ids in an existing assembly. Because of this the selection is reset when the command is cancelled.
                selection.SetElementIds(selIds);

                if (pda != null)
                {
                    pda.Close();
                }

                // Let Revit handle routine disruptions.
                try
                {
                    // Rethrowing inside a nested try lets each exception type be filtered with the
                    // original stack intact. Only exceptions outside the listed types return
                    // Failed; every other case returns Cancelled.
                    throw;
                }
                catch (ProcessAbortedByUserException)
                {
                }
                catch (PFUnavailableItemsException)
                {
                }
                catch (PFInvalidSelectionException ex)
                {
                    GuiUtils.ShowWarningDialog(PrefabDict.InvalidInput, ex.Message);
                }
                catch (ProjectParametersSetFailureException ex)
                {
                    GuiUtils.ShowWarningDialog(PrefabDict.Error, ex.Message);
                }
                catch (InvalidInputException ex)
                {
                    GuiUtils.ShowWarningDialog(PrefabDict.InvalidInput, ex.Message);
                }
                catch (PFCreateAssemblyFailureException ex)
                {
                    GuiUtils.ShowWarningDialog(PrefabDict.InvalidInput, ex.Message);
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleError(ex);
                    return Result.Failed;
                }

                return Result.Cancelled;
            }
        }

        /// <summary>
        /// Determines if the document is valid, if the selection is valid and if the file has been saved.
        /// </summary>
        private void ValidateContext()
        {
            CurrentContext.LogFile.AppendLine("Analyzing selection and document");
            if (this.Doc.IsFamilyDocument)
            {
                throw new InvalidInputException(PrefabDict.TheDocumentIsNotAProjectToolWorksOnlyInProjects);
            }

            if (this.IsSelectionEmpty())
            {
                throw new InvalidInputException(PrefabDict.PleaseSelectElementsForPrefabbingBeforeRunningTheTool);
            }

            if (this.IsFilePathEmpty())
            {
                throw new InvalidInputException(PrefabDict.PleaseSaveThisProjectBeforeProceeding);
            }

            // An assembly selection whose user declines new views and sheet leaves SelIds and
            // AssemblyInstance unchanged, so the command then works on the assembly element
            // itself.
            if (this.IsSelectionAssembly(out bool createNewSheet))
            {
                if (createNewSheet)
                {
                    this.AssemblyInstance = (AssemblyInstance)this.Doc.GetElement(this.SelIds[0]);
                    this.SelIds = this.AssemblyInstance.GetMemberIds().ToList();
                }
            }

            CurrentContext.LogFile.AppendLine("Selection and document okay");
        }

        /// <summary>
        /// Determines if the selection is an assembly and if it is, does the user wish to prefab it.
        /// </summary>
        /// <param name="createNewSheet"> If there is an assembly selected this is used
        /// to determine whether or not the user wants a new view and sheet to be created for it.</param>
        /// <returns>If there is an assembly selected.</returns>
        private bool IsSelectionAssembly(out bool createNewSheet)
        {
            createNewSheet = false;
            // Indexing [0] relies on IsSelectionEmpty having already rejected an empty list.
            Element e = this.Doc.GetElement(this.SelIds[0]);
            // The non-short-circuit & evaluates both sides; e was already fetched above. Only a
            // single selected AssemblyInstance counts.
            if (this.SelIds.Count == 1 & e is Autodesk.Revit.DB.AssemblyInstance)
            {
                if (TaskDialog.Show(
                        PrefabDict.BelvodorPrefab,
                        PrefabDict.YouHaveSelectedAnAssemblyWouldYouLikeToAddNewViewsAndSheetToIt,
                        TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No) == TaskDialogResult.Yes)
                {
                    createNewSheet = true;
                }
                else
                {
                    createNewSheet = false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if anything has been selected.
        /// </summary>
        /// <returns>If the selection is empty.</returns>
        private bool IsSelectionEmpty()
        {
            if (this.SelIds.Count == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the document has been saved.
        /// </summary>
        /// <returns>if the document has been saved.</returns>
        private bool IsFilePathEmpty()
        {
            // A project that has never been saved has an empty PathName.
            if (this.Doc.PathName == String.Empty)
            {
                return true;
            }

            return false;
        }
    }
}

using System;
using System.Linq;
using System.Windows;
using LantaNix.ErrorManagement;
using LantaNix.App;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.Statistics;
using LantaNix.Utilities;
using LantaNix.Utilities.GUI;

namespace LantaNix
{
    /// <summary>
    /// Base for every ribbon command: Execute switches culture, runs Initialize, then RealExecute
    /// only if Initialize returned true, and finalizes stats and context by result.
    /// </summary>
    public abstract class AbstractCommand : IExternalCommand
    {
        /// <summary>
        ///     The actual command to perform. This is run in the Execute override, while Initialize has already been executed.
        /// </summary>
        /// <param name="commandData"> The command data passed down by the Revit interface. </param>
        /// <param name="message"> The message that will be passed back to the Revit interface, in the case of warning or error. </param>
        /// <param name="elements"> The elements that will be returned to the Revit interface in the case of selection. </param>
        /// <returns> The result of this command (Succeded, Canceled or Failed). </returns>
        public abstract Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements);

        /// <summary>
        /// The current context, set at the start of Execute.
        /// </summary>
        protected Context CurrentContext => Context.Current;

        /// <summary>
        ///     Initializer for IExternalCommand components.
        /// </summary>
        /// <param name="cmdData"> The command data that has information from the current state of Revit.  </param>
        protected bool InitializeAndCheckContext(ExternalCommandData cmdData)
        {
            // set current context - important, must return true if context was set and Finalize must be called if false
            Context.Current = Context.SetCurrentContext(cmdData);

            // The class name of the concrete command is the key used for statistics and the log
            // file name.
            var cmdName = GetType().Name;

            // abort if context is not valid 
            if (!ValidateContext()) return false;

            //Statistics - general template
            StatsLogger.SubmitAssumedFailureRun(cmdName);

            // The log file is only created after validation passes, so a rejected command never
            // gets one.
            Context.Current.LogFile = LogFile.InitializeLogFile(cmdName);

            return true;
        }

        /// <summary>
        /// Context for commands that need no open document: no account or model content checks run,
        /// and the assumed-failure stat is sent before the context exists.
        /// </summary>
        protected void InitialzieNonDocumentContext()
        {
            var cmdName = GetType().Name;
            //Statistics - general template
            StatsLogger.SubmitAssumedFailureRun(cmdName);

            Context.Current = Context.SetCurrentContextLite(cmdName);
        }

        /// <summary>
        /// Finalizes before clearing the context, because FinalizeCurrentContext is reached through
        /// Context.Current.
        /// </summary>
        private void FinalizeWithSuccess()
        {
            CurrentContext.FinalizeCurrentContext();
            StatsLogger.SubmitSuccessfulRun(GetType().Name);
            Context.Current = null;
        }

        private void FinalizeWithCancel()
        {
            // The context may already be null here when Initialize failed and Execute cleared it,
            // hence the guard.
            if (CurrentContext != null) CurrentContext.FinalizeCurrentContext();
            // A cancel is reported as a successful run, so cancelled commands never stay recorded
            // as assumed failures.
            StatsLogger.SubmitSuccessfulRun(GetType().Name);
            Context.Current = null;
        }

        /// <summary>
        /// Nothing is finalized on failure: the assumed-failure stat sent at start stays as the
        /// record and Context.Current is left set.
        /// </summary>
        private void FinalizeWithFailure()
        {
        }

        /// <summary>
        ///     Executed before RealExecute, gets/sets some reusable context, and checks for invalid conditions. Can be overriden.
        /// </summary>
        /// <param name="commandData"> The command data passed into the Execute command, by the Revit interface. </param>
        /// <returns> True if we can proceed to RealExecute, False if we are not able to proceed or want to abort. </returns>
        protected virtual bool Initialize(ExternalCommandData commandData)
        {
            // The selection is saved and restored around initialization so checks run during
            // context setup leave the user's selection as it was.
            var activeElementIds = commandData.Application.ActiveUIDocument.Selection.GetElementIds();
            var result = InitializeAndCheckContext(commandData);
            commandData.Application.ActiveUIDocument.Selection.SetElementIds(activeElementIds);
            return result;
        }

        /// <summary>
        /// The standard Execute method, called by UI. Command behaviors differ based on the IExternalCommand implementation.
        /// This base implementation calls Initialize to setup the critical model components for each operation.
        /// </summary>
        /// <param name="commandData"> The command data that has information from the current state of Revit.  </param>
        /// <param name="message"> If we are not successful, we can return a message to the UI. </param>
        /// <param name="elements"> If we are not successful, we can also return elements that caused the exceptions. </param>
        /// <returns> The result of the command (Successful, Failed, Canceled). The command is Finalized soon afterwards. </returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Stays Cancelled when Initialize returns false, so that path ends in
            // FinalizeWithCancel with a null context.
            Result result = Result.Cancelled;
            var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            var currentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Set customized culture
                System.Threading.Thread.CurrentThread.CurrentCulture = AppSettings.CurrentCulture;
                // The UI culture is set too, so resource lookups during the command use the
                // add-in's language and not Revit's.
                System.Threading.Thread.CurrentThread.CurrentUICulture = AppSettings.CurrentCulture;


                // Initialize command operations
                if (Initialize(commandData))
                    result = RealExecute(commandData, ref message, elements);
                else
                {
                    //Statistics - general template
                    Context.Current.FinalizeCurrentContext();
                    Context.Current = null;
                }

                // Finalize command operations
                switch (result)
                {
                    case Result.Failed:
                        FinalizeWithFailure();
                        break;
                    case Result.Succeeded:
                        FinalizeWithSuccess();
                        break;
                    case Result.Cancelled:
                        FinalizeWithCancel();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handled here and not rethrown, so Revit receives the last
                // assigned result, Cancelled if RealExecute threw.
                ErrorManagement.ErrorHandler.HandleError(ex);
            }
            finally
            {
                // Restores the caller's culture even after an exception, since Revit's thread is
                // shared with other add-ins.
                System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = currentUICulture;
            }
            return result;
        }


        /// <summary>
        /// Validate the context, note that this is often reset to false for cancels 
        /// </summary>
        private bool ValidateContext()
        {
            // check if command is available - AbstractBonusCmd's might not be available
            if (this is AbstractBonusCmd && !(this as AbstractBonusCmd).IsActivated()) return false;

            // check account
            if (!CheckAcccountStatus()) return false;

            //Check if content is present in the model
            if (!IsCurrentContextValid()) return false;

            return true;
        }

        private bool CheckAcccountStatus()
        {
            // An inactive account shows its reason to the user and blocks every document-based
            // command.
            if (AppAccount.AppIsActivated) return true;

            AppAccount.DisplayInactivationReasonMessage();
            return false;
        }

        private bool IsCurrentContextValid()
        {
            var result = true;
            if (!IsBelvodorContentLoaded())
            {

                // Modal window; the command stops once it closes, whatever the user did in it.
                new ManufacturerDetectionWindow().ShowDialog();
                //Revert selection;
                result = false;
            }

            // Selection is read back and reapplied after the detection window.
            UIDocument uiActiveDocument = CurrentContext.UIApp.ActiveUIDocument;
            var elementIds = CurrentContext.UIDoc.Selection.GetElementIds();
            uiActiveDocument.Selection.SetElementIds(elementIds);
            return result;
        }

        //If adding something new, check that is present in the schedule
        private bool IsBelvodorContentLoaded()
        {
            return BelvodorSchedullableFieldsExist(CurrentContext.UIDoc.Document);
        }

        /// <summary>
        /// Content counts as loaded only when both region-specific shared parameters appear as
        /// schedulable fields. A temporary schedule is created to list them and rolled back, so the
        /// model is left unchanged.
        /// </summary>
        private static bool BelvodorSchedullableFieldsExist(Document activeDoc)
        {
            var belvodorParamCount = 0;
            using (Transaction t = new Transaction(activeDoc, "Check schedule fields"))
            {
                t.Start();
                // An INVALID category gives a multi-category schedule, whose fields cover shared
                // parameters from all categories.
                var schedule = ViewSchedule.CreateSchedule(activeDoc, new ElementId(BuiltInCategory.INVALID));
                var definition = schedule.Definition;

                GetRegionParameterGuids(out var par1, out var par2);

                foreach (var field in definition.GetSchedulableFields())
                {
                    var id = field.ParameterId;
                    SharedParameterElement par = null;
                    // Negative ids are built-in parameters and cannot be SharedParameterElements,
                    // so they are skipped.
                    if (id.Value > 0)
                    {
                        par = activeDoc.GetElement(id) as SharedParameterElement;
                        if (par != null)
                        {
                            if (par.GuidValue == par1)
                            {
                                belvodorParamCount++;
                            }
                            if (par.GuidValue == par2)
                            {
                                belvodorParamCount++;
                            }
                        }
                    }
                }
                t.RollBack();
            }

            // Exactly 2 is needed; a GUID matched by more than one field could lift the count past
            // 2 and fail the check.
            if (belvodorParamCount == 2) return true;
            return false;
        }

        /// <summary>
        /// Latam models are checked by catalogue code and description; every other region by
        /// catalog code and EAN code.
        /// </summary>
        private static void GetRegionParameterGuids(out Guid par1, out Guid par2)
        {
            if (AppSettings.BelvodorGroupLocation == BelvodorGroupLocation.Latam)
            {
                par1 = Constants.BelvodorParameters["Catalogue Code"];
                par2 = Constants.BelvodorParameters["Product Description"];
                return;
            }
            par1 = Constants.BelvodorParameters["catalog_code"];
            par2 = Constants.BelvodorParameters["EAN_code"];
        }
    }
}

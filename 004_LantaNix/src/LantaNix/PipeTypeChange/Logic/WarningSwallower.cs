/*
 * Commits a Revit transaction through a failures preprocessor that logs each failure message,
 * deletes or resolves certain warnings, and picks commit or rollback. CommitWithOptions attaches a
 * new WarningSwallower to the transaction's options, commits, and returns that swallower so the
 * caller can read IsCancelled afterwards. PreprocessFailures runs during that Commit call. Any
 * warning not matched by id, or any error, turns the outcome into a rollback. The extension method
 * lets callers write tx.CommitWithOptions().
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using LantaNix.ErrorManagement;

namespace LantaNix.PipeTypeChange.Logic
{
    public class WarningSwallower : IFailuresPreprocessor
    {
        /// <summary>
        /// Set to true only by PreprocessFailures when it chooses rollback; it is meaningful once
        /// CommitWithOptions has returned.
        /// </summary>
        public bool IsCancelled { get; set; }
        public static WarningSwallower CommitWithOptions(Transaction tx)
        {
            // create the failure handling options, with suppression turned on
            FailureHandlingOptions options = tx.GetFailureHandlingOptions();
            options.SetClearAfterRollback(true);

            // create the preprocessor, and hook it up
            WarningSwallower swallower = new WarningSwallower();
            // The preprocessor must be on the options before Commit, because Revit calls
            // PreprocessFailures while committing.
            options.SetFailuresPreprocessor(swallower);

            // run!
            tx.Commit(options);
            return swallower;
        }

        /// <summary>
        /// Looked up on each use, so it writes to whichever log Context.Current holds at that
        /// moment.
        /// </summary>
        private LogFile Log => Context.Current.LogFile;

        public FailureProcessingResult PreprocessFailures(FailuresAccessor a)
        {
            IList<FailureMessageAccessor> failures = a.GetFailureMessages();
            // With no messages, Continue lets the commit go ahead unchanged.
            if (failures.Count == 0)
            {
                return FailureProcessingResult.Continue;
            }

            // Stays true unless a failure reaches one of the last two branches. One
            // CustomFittingCreated plus one InaccurateLine commits, but adding one unmatched
            // warning rolls back.
            bool bCommit = true;
            foreach (FailureMessageAccessor failure in failures)
            {
                Log.AppendLine("Managing Warning - " + failure.GetDescriptionText());
                FailureDefinitionId failureDefId = failure.GetFailureDefinitionId();
                // Branches are tried in order, so failures matched by id never reach the generic
                // severity checks below.
                if (failureDefId == BuiltInFailures.FamilyFailures.CustomFittingCreated)
                {
                    Log.AppendLine("Delete Warning");
                    a.DeleteWarning(failure);
                }
                else if (failureDefId == BuiltInFailures.FamilyFailures.FamilyConnectorDeletedWarning)
                {
                    Log.AppendLine("Delete Warning");
                    a.DeleteWarning(failure);
                }
                else if (failureDefId == BuiltInFailures.PipingFailures.DuctPipeModified)
                {
                    Log.AppendLine("Resolve failure");
                    // This failure is resolved rather than deleted, and the commit can still
                    // proceed.
                    a.ResolveFailure(failure);
                }
                else if (failureDefId.Guid == new Guid("9833e258-1f18-408d-a41f-9de241cf8ffe"))
                {
                    // Rather than list all the previously handled warnings - just inspect the guid
                    Log.AppendLine("Delete Warning");
                    a.DeleteWarning(failure);
                }
                else if (failureDefId == BuiltInFailures.InaccurateFailures.InaccurateLine)
                {
                    // this warning stalls the process when modifying a bend; deleting it is the only way through
                    Log.AppendLine("Delete Warning");
                    a.DeleteWarning(failure);
                }
                else if (failure.GetSeverity() == FailureSeverity.Warning)
                {
                    Log.AppendLine("Delete Warning");
                    // Unmatched warnings are deleted but still force a rollback.
                    bCommit = false;
                    a.DeleteWarning(failure);
                }
                else if (failure.GetSeverity() == FailureSeverity.Error)
                {
                    Log.AppendLine("Error - commit false");
                    // Errors are neither deleted nor resolved; only the outcome changes. Failures
                    // of any other severity pass through with no action.
                    bCommit = false;
                }
            }

            if (bCommit)
            {
                Log.AppendLine("ProceedWithCommit");
                return FailureProcessingResult.ProceedWithCommit;
            }
            else
            {
                Log.AppendLine("ProceedWithRollBack");
                // Set before returning so the caller of CommitWithOptions sees the rollback.
                IsCancelled = true;
                return FailureProcessingResult.ProceedWithRollBack;
            }
        }
    }

    public static class TransactionExtensions
    {
        /// <summary>
        /// Commits the transaction through a WarningSwallower; see WarningSwallower.CommitWithOptions.
        /// </summary>
        public static WarningSwallower CommitWithOptions(this Transaction tx)
        {
            return WarningSwallower.CommitWithOptions(tx);
        }
    }
}

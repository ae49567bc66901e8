/*
 * Hooks a failure preprocessor into a Revit transaction and raises a flag when a reported failure
 * matches one of two known assembly-type failure ids. Callers get an instance through GetInstance,
 * run the transaction, then read CanMergeWithExistingAssemblyType. The preprocessor itself never
 * removes or resolves any failure.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using LantaNix.Prefab.Translations;

namespace LantaNix.Prefab
{
    /// <summary>
    /// Handle failures from changes made on the prefab side
    /// </summary>
    internal class MultiInstancePrefabFailurePreprocessor : IFailuresPreprocessor
    {
        //Allow editing prefab to inherit another type if needed
        public bool CanMergeWithExistingAssemblyType { get; set; }

        //the know errors from prefab edit
        private Dictionary<Guid, string> _expectedFailures =
            new()
            {
                { new Guid("16f356e5-5432-452c-acce-4592ee79a910"), PrefabDict.EditsCausedTheLastInstanceOfAnAssemblyTypeToBeDeletedTheAssemblyTypeWasRemovedFromTheProjectBrowser},
                { new Guid("e69208f0-ef97-4d85-a6e0-6d656613930c"), PrefabDict.EditsCausedAnAssemblyToMatchAnExistingAssemblyTypeAndInheritANewName}
            };

        /// <summary>
        /// Private, so the only way to obtain an instance is GetInstance, which also registers it
        /// on a transaction.
        /// </summary>
        private MultiInstancePrefabFailurePreprocessor()
        {
        }
        public static MultiInstancePrefabFailurePreprocessor GetInstance(Transaction editingTr)
        {
            MultiInstancePrefabFailurePreprocessor assemblyFailureHandler = new MultiInstancePrefabFailurePreprocessor();
            // The options are read, given the preprocessor and written back to the transaction, so
            // the preprocessor applies to that transaction's failures.
            FailureHandlingOptions failureHandlingOptions = editingTr.GetFailureHandlingOptions();
            failureHandlingOptions.SetFailuresPreprocessor(assemblyFailureHandler);
            editingTr.SetFailureHandlingOptions(failureHandlingOptions);
            return assemblyFailureHandler;
        }

        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
        {
            foreach (FailureMessageAccessor failure in failuresAccessor.GetFailureMessages())
            {
                var failureGuid = failure.GetFailureDefinitionId().Guid;

                // Once one known failure is seen, the flag is set and the loop stops. The flag is
                // never reset to false here, so it stays true for later runs of the same instance.
                if (_expectedFailures.Keys.Any(x => x == failureGuid))
                {
                    CanMergeWithExistingAssemblyType = true;
                    break;
                }
            }

            return FailureProcessingResult.Continue;
        }
    }
}

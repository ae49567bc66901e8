/*
 * Runs one modeless error list window per process, kept in static fields that all service
 * instances share. ShowErrorListWindow builds the show and ignore external events and the window
 * only when no window is open. It then starts a loop that wakes every 250 ms. The loop closes the
 * window once the active document's title no longer matches the original. Otherwise it rereads the
 * stored report and pushes its items to the view model through the window's dispatcher. Closing
 * the window clears the static reference, and that ends the loop. FinalizeModelessWindow closes
 * the window and drops the stored document and application.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.App.Data;
using LantaNix.App.GUI;
using LantaNix.App.Interfaces;
using LantaNix.ErrorManagement;
using LantaNix.App.Logic;
using System.Threading;

namespace LantaNix.App.Services
{
    internal class ErrorListWindowService : IErrorListWindowService
    {
        /// <summary>
        /// Null means no window is open. Both the polling loop and Shown read this field.
        /// </summary>
        static ErrorListWindow ErrorWindow;
        public bool Shown => ErrorWindow != null;
        static Document ActiveDocOrigin { get; set; }
        static UIApplication UIApp { get; set; }
        static InMemoryLog Logger { get; set; }

        public void Close()
        {
            FinalizeModelessWindow();
        }
        public void ShowErrorListWindow(Document activeDoc, string windowName, JsonReportStorage storage, List<ErrorItemInfo> warnings, InMemoryLog logger)
        {
            try
            {
                // A call made while a window is open does nothing, and its items and storage are
                // ignored.
                if (ErrorWindow == null)
                {
                    Logger = logger;
                    ActiveDocOrigin = activeDoc;
                    // The application is reached through a UIDocument wrapping the document. The
                    // title check later depends on it.
                    UIApp = new UIDocument( activeDoc).Application;

                    logger.AppendLine("Create show Handler");
                    var handler = new ShowErrorItemHandler();

                    logger.AppendLine("Create ignore Handler");
                    var ignoreHandler = new IgnoreErrorItemHandler(storage);

                    logger.AppendLine("Create show external event");
                    var exShowEvent = ExternalEvent.Create(handler);

                    logger.AppendLine("Create ignore external event");
                    var exIgnoreEvent = ExternalEvent.Create(ignoreHandler);

                    ErrorWindow = new ErrorListWindow(windowName, warnings, exShowEvent, handler, exIgnoreEvent, ignoreHandler);
                    // This handler clears the static window reference when the window closes.
                    ErrorWindow.Closed += TypeChangeErrorWindow_Closed;
                    ErrorWindow.Show();

                    // CheckForPendingDatabaseChanges is async void. This thread runs it only up to
                    // its first await, and later iterations continue on pool threads.
                    Thread checkForPendingChangesThread = new Thread(x => CheckForPendingDatabaseChanges(activeDoc, storage, exShowEvent, logger));
                    checkForPendingChangesThread.Start();
                }
            }
            catch (Exception exc)
            {
                // Any failure while setting up is logged, the log is saved, and any window already
                // created is closed.
                logger.AppendExceptionDetails(exc);
                Logger.Save();
                FinalizeModelessWindow();
            }
        }

        public void UpdateList(List<ErrorItemInfo> warnings)
        {
            DispatcherUpdate(warnings);
        }

        private static void DispatcherUpdate(List<ErrorItemInfo> warnings)
        {
            // Returns early when no window is open, so the update is dropped.
            var dispatcher = ErrorWindow?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }

            // Invoke blocks until the UI thread has applied the items. The second null check
            // covers a window that closed in the meantime.
            dispatcher.Invoke(() => { ErrorWindow?.ErrorWindowViewModel.UpdateCollections(warnings); });
        }

        private static async void CheckForPendingDatabaseChanges(Document activeDoc, JsonReportStorage storage, ExternalEvent externalEvent, InMemoryLog logger)
        {
            logger.AppendLine("CheckForPendingDatabaseChanges");
            try
            {
                // The loop ends once the window's Closed handler has set the field to null.
                while (ErrorWindow != null)
                {
                    // For example, switching to a document with another title makes this true, and
                    // the window is closed.
                    if (await IsShowingContextInvalid(activeDoc))
                    {
                        logger.AppendLine("Documents nulll or titles differ");
                        FinalizeModelessWindow();
                        break;
                    }

                    // While the show event is still pending, this pass skips rereading the report.
                    if (!externalEvent.IsPending)
                    {
                        logger.AppendLine("Assigning NonConvertedItemInfos report from json to View Model");
                        // ReadFrom also validates the items, so stale entries never reach the
                        // window.
                        SingleJsonReportStorage jsonReportStorage = storage.ReadFrom(activeDoc);
                        if (jsonReportStorage != null && ErrorWindow != null)
                        {
                            DispatcherUpdate(jsonReportStorage.ErrorItemInfos);
                        }
                    }

                    await Task.Delay(250);
                }
            }
            catch (Exception exc)
            {
                logger.AppendExceptionDetails(exc);
                Logger.Save();
                FinalizeModelessWindow();
            }
        }

        /// <summary>
        /// Checks up to three times, waiting 100 ms after each failed check. It returns true only
        /// if all three checks fail, so a brief mismatch is tolerated.
        /// </summary>
        static async Task<bool> IsShowingContextInvalid(Document activeDoc)
        {
            var invalid = true;
            for (int i = 0; i < 3; i++)
            {
                invalid =
                    UIApp.ActiveUIDocument == null || activeDoc == null ||
                    ActiveDocOrigin.Title != UIApp.ActiveUIDocument.Document.Title;
                if (!invalid) break;
                await Task.Delay(100);
            }

            return invalid;
        }

        private static void TypeChangeErrorWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the field here is what stops the polling loop and lets a new window be
            // shown.
            ErrorWindow.Closed -= TypeChangeErrorWindow_Closed;
            ErrorWindow = null;
        }

        public static void FinalizeModelessWindow()
        {
            if (Logger != null) Logger.AppendLine("FinalizeModelessWindow");
            if (ErrorWindow != null)
            {
                // Close is sent through the window's dispatcher because this method is also called
                // from the polling loop, which is off the UI thread.
                ErrorWindow.Dispatcher.Invoke(() => { ErrorWindow.Close(); });
            }
            else
            {
                ErrorWindow = null;
            }
            ActiveDocOrigin = null;
            UIApp = null;
        }
    }
}

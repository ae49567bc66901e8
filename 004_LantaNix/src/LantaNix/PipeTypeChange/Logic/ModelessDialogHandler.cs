/*
 * Keeps one shared error-list window service for the pipe type change command, creating it on
 * first show and reusing it afterwards. Callers show it with the report storage and the
 * unconverted items, can check its visibility, and close it when the command ends.
 */
using System;
using Autodesk.Revit.DB;
using LantaNix.App.Interfaces;
using LantaNix.ErrorManagement;
using LantaNix.App.Data;
using System.Collections.Generic;
using LantaNix.PipeTypeChange.Translations;
using LantaNix.App.Services;

namespace LantaNix.PipeTypeChange.Logic
{
    public static class ModelessDialogHandler
    {
        /// <summary>
        /// Stays null until the first show, which WindowVisible reports as hidden.
        /// </summary>
        private static IErrorListWindowService TypeChangeErrorWindow { get; set; }
        public static InMemoryLog Logger { get; set; }
        
        public static bool WindowVisible {
            get
            {
                if (TypeChangeErrorWindow == null)
                {
                    return false;
                }
                else
                {
                    return TypeChangeErrorWindow.Shown;
                }
            }
        }

        public static void ShowTypeChangeErrorWindow(JsonReportStorage storage, List<ErrorItemInfo> nonConvertedItemInfos, Document activeDoc)
        {
            try
            {
                // A fresh log is started on every show and passed to the window service.
                Logger = InMemoryLog.InitializeLogFile(nameof(ModelessDialogHandler), activeDoc);

                // Reusing the existing service keeps a second window from being created.
                if (TypeChangeErrorWindow == null)
                {
                    Logger.AppendLine("Create TypeChangeErrorWindow");
                    TypeChangeErrorWindow = new ErrorListWindowService();
                }

                Logger.AppendLine("Show TypeChangeErrorWindow");
                TypeChangeErrorWindow.ShowErrorListWindow(activeDoc, PipeTypeChangeDict.ChangeTypeWindowName, storage, nonConvertedItemInfos, Logger);
            }
            catch (Exception ex)
            {
                // Failures are written to the log and saved instead of being rethrown.
                Logger.AppendExceptionDetails(ex);
                Logger.Save();
            }
        }

        /// <summary>
        /// Close the modeless window, if it's still open at the end of the command.
        /// </summary>
        public static void FinalizeModelessWindow()
        {
            // Does nothing if the window was never shown; the service is kept for reuse.
            TypeChangeErrorWindow?.Close();
        }
    }
}

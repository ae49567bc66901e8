/*
 * Opens a fixed tutorial web address in the system's default handler from a Revit command. It
 * overrides Initialize so that no document, account or content checks run. The result it returns
 * goes back to the base Execute, which picks the finalization step.
 */
using System;
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LantaNix.ErrorManagement;

namespace LantaNix.Tutorials
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class TutorialsCmd : AbstractCommand
    {
        public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                //Open webPage
                string url = "https://www.youtube.com/watch?v=j-MucvLBPuY&list=PLIV5trAlfeK4dvOwQwRqyUSlb1NNLd7th";
                // UseShellExecute = true hands the address to the shell, which opens it with the
                // registered default browser instead of trying to start it as an executable.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
                return Result.Failed;
            }
        }
        /// <summary>
        /// Skips the base selection save and restore and all validation, records the run and sets a
        /// lightweight context, then always lets RealExecute proceed.
        /// </summary>
        protected override bool Initialize(ExternalCommandData commandData)
        {
            InitialzieNonDocumentContext();
            return true;
        }
    }

}

/*
 * The command removes the BelvodorSchema extensible-storage data from every Family in the active
 * document. It skips document validation in the same way as the other lightweight commands. Three
 * internal static helpers exercise dialogs by hand: the manufacturer detection window, the wrapped
 * progress window with its abort handling, and the abort-capable progress window driven directly.
 */
using Autodesk.Revit.DB;
using System.Threading;
using System.Threading.Tasks;
using LantaNix.Utilities;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using LantaNix.Communication;
using LantaNix.ErrorManagement;
using LantaNix.Utilities.GUI;
using LantaNix.Utilities.Exceptions;

namespace LantaNix.Utilities
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DebugCommand : AbstractCommand
    {
        public override Result RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Each family gets its own "Hide" transaction, so each removal is committed on its own
            // before the next family is handled.
            var collector = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document);
            foreach (var element in collector.OfClass(typeof(Family)).ToElements())
            {
                if (element is Family family)
                {
                    using (Transaction t = new Transaction(commandData.Application.ActiveUIDocument.Document, "Hide"))
                    {
                        t.Start();
                        // Deletes the entity of that schema stored on the family element.
                        family.DeleteEntity(BelvodorEStorageManager.BelvodorSchema);
                        t.Commit();
                    }
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Only records the run and sets a lightweight context, so the command runs even when the
        /// model lacks the scheduled content checks.
        /// </summary>
        protected override bool Initialize(ExternalCommandData commandData)
        {
            InitialzieNonDocumentContext();
            return true;
        }


        /// <summary>
        /// Constructs and closes the window without showing it, which only exercises its
        /// construction.
        /// </summary>
        internal static void TestWindow()
        {
            var win = new ManufacturerDetectionWindow();
            win.Close();

        }

        internal static void TestProgDialog()
        {
            var prog = ProgWindowWrapper.DisplayProgWindow(Translations.UtilitiesDict.SomeProcess, true);

            // The first pass sends text only; the second passes i out of 10 for a progress value.
            // Reading AbortFlag after an abort throws, which ends both passes.
            try
            {
                for (var i = 0; i < 10; i++)
                {
                    if (prog.AbortFlag) break;

                    prog.UpdateProgressInfo(Translations.UtilitiesDict.SomeIndeterminateProcess + i);
                    Thread.Sleep(200);
                }

                for (var i = 0; i < 10; i++)
                {
                    if (prog.AbortFlag) break;

                    prog.UpdateProgressInfo(Translations.UtilitiesDict.SomeDeterminateProcess + i, i, 10);
                    Thread.Sleep(200);
                }
            }
            catch (ProcessAbortedByUserException)
            {
            }

            // Reached both after the loops finish and after an abort exception is swallowed, so
            // the window is closed in either case.
            prog.Close();
        }

        internal static void TestProgDialogStdThread()
        {
            // Updates the view model text five times with blocking 1.5 s waits on the calling
            // thread, about 7.5 s in all, before closing.
            var prog = new ProgressWindowAbort(true);
            prog.Show();

            for (var i = 0; i < 5; i++)
            {
                prog.VModel.ProgInfo = Translations.UtilitiesDict.Info + i;
                Task.Delay(1500).Wait();
            }

            prog.Close();
        }



    }
}

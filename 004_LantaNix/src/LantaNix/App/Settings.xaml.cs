#region Namespaces

using System;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
#endregion

namespace LantaNix.App;


/// <summary>
/// Command. Called from External application pointing to command
/// From Type RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
/// Show main revit Settings WPF window. Example of handling all errors in one place.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class Settings : AbstractCommand
{

    /// <summary>
    /// The real execution of given command.
    /// </summary>
    /// <param name="cmdData">Current commandData</param>
    /// <param name="msg">The message of possible error during execution</param>
    /// <param name="elems">Elements from external command</param>
    /// <returns>Revit enumrator</returns>
    public override Result RealExecute(ExternalCommandData cmdData, ref string msg, ElementSet elems)
    {
        // The reference is declared outside try so the catch can reach a window that is already
        // built.
        SettingsDialog settigsWindow = null;
        try
        {
            // SettingsDialog is created inside try so errors in its constructor go to the shared
            // handler.
            settigsWindow = new SettingsDialog();
            settigsWindow.ShowDialog();

            // The context is finalized only on the success path. The catch does not call this.
            Context.Current.FinalizeCurrentContext();

            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            //Ensure that the modal window is destroyd if the settings ui is open, and an exception destroys
            // the settings ui.
            if (settigsWindow != null)
            {
                // Closing here keeps a modal window from staying open after an error tore down its
                // contents.
                settigsWindow.Close();
            }
            // The error goes to the shared handler, and Revit gets Failed rather than the
            // exception.
            ErrorManagement.ErrorHandler.HandleError(ex);
            return Result.Failed;
        }
    }

    protected override bool Initialize(ExternalCommandData commandData)
    {
        InitialzieNonDocumentContext();
        return true;
    }
}

/// <summary>
/// Command. Called from External application pointing to command
/// From Type RealExecute(ExternalCommandData commandData, ref string message, ElementSet elements)
/// Show main revit Settings WPF window with the About tab selected. Example of handling all errors in one place.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public class PluginVersion : AbstractCommand
{

    /// <summary>
    /// The real execution of given command.
    /// </summary>
    /// <param name="cmdData">Current commandData</param>
    /// <param name="msg">The message of possible error during execution</param>
    /// <param name="elems">Elements from external command</param>
    /// <returns>Revit enumrator</returns>
    public override Result RealExecute(ExternalCommandData cmdData, ref string msg, ElementSet elems)
    {

        // This follows Settings.RealExecute step for step; the only difference is the About tab
        // being selected first.
        SettingsDialog settigsWindow = null;
        try
        {
            settigsWindow = new SettingsDialog();

            // The tab has to be chosen before ShowDialog, which blocks until the window closes.
            settigsWindow.SettingsTabbs.SelectedItem = settigsWindow.AboutTab;
            settigsWindow.ShowDialog();

            Context.Current.FinalizeCurrentContext();

            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            //Ensure that the modal window is destroyd if the settings ui is open, and an exception destroys
            // the settings ui.
            if (settigsWindow != null)
            {
                settigsWindow.Close();
            }
            ErrorManagement.ErrorHandler.HandleError(ex);
            return Result.Failed;
        }
    }

    protected override bool Initialize(ExternalCommandData commandData)
    {
        InitialzieNonDocumentContext();
        return true;
    }
}

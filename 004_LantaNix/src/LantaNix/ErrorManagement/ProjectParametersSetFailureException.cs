/*
 * Reports that the project parameters could not be set up. The parameterless constructor reads its
 * message from ErrorManagementDict and records it in the current context's log file. The
 * message-taking constructors pass their text through unchanged and write no log entry.
 */
using Autodesk.Revit.UI;
using System;
using LantaNix.ErrorManagement.Translations;

namespace LantaNix.ErrorManagement;

public class ProjectParametersSetFailureException : ApplicationException
{
    private static string GetMessage()
        => ErrorManagementDict.ProjectParametersCouldNotBeSetUp;

    public ProjectParametersSetFailureException() : base(GetMessage())
    {
        Context.Current.LogFile.AppendLine(GetMessage());
    }

    public ProjectParametersSetFailureException(string message) : base(message)
    {
    }

    public ProjectParametersSetFailureException(string message, Exception inner) : base(message, inner)
    {
    }
}

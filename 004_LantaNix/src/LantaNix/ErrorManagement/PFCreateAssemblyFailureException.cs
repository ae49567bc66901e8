/*
 * Reports that an assembly could not be created. The parameterless constructor takes its message
 * from ErrorManagementDict and appends it to Context.Current.LogFile; the constructors that take a
 * message skip logging.
 */
using LantaNix.ErrorManagement.Translations;
using System;

namespace LantaNix.ErrorManagement;

public class PFCreateAssemblyFailureException : ApplicationException
{
    private static string GetMessage()
        => ErrorManagementDict.AssemblyCouldNotBeCreated;

    public PFCreateAssemblyFailureException() : base(GetMessage())
    {
        Context.Current.LogFile.AppendLine(GetMessage());
    }

    public PFCreateAssemblyFailureException(string message) : base(message)
    {
    }

    public PFCreateAssemblyFailureException(string message, Exception inner) : base(message, inner)
    {
    }
}

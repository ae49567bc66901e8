/*
 * Selection error for a selection that already contains assemblies. Being a
 * PFInvalidSelectionException, it is caught with the other selection errors. The parameterless
 * constructor logs the translated message once; the other constructors do not log.
 */
using LantaNix.ErrorManagement.Translations;
using System;

namespace LantaNix.ErrorManagement;

public class PFSelectionContainsAssembliesException : PFInvalidSelectionException
{
    private static string GetMessage()
        => ErrorManagementDict.SpecifiedSelectionContainsOneOrMoreAssemblies;

    public PFSelectionContainsAssembliesException() : base(GetMessage())
    {
        Context.Current.LogFile.AppendLine(GetMessage());
    }

    public PFSelectionContainsAssembliesException(string message) : base(message)
    {
    }

    public PFSelectionContainsAssembliesException(string message, Exception inner) : base(message, inner)
    {
    }
}

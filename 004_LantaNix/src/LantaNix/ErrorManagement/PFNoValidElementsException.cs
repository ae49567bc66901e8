/*
 * Selection error for a selection from which no assembly can be built. Only the parameterless
 * constructor appends its translated message to the context log; it passes that message to the
 * base constructor, which does not log it again.
 */
using LantaNix.ErrorManagement.Translations;
using System;

namespace LantaNix.ErrorManagement;

public class PFNoValidElementsException : PFInvalidSelectionException
{
    private static string GetMessage()
        => ErrorManagementDict.AssemblyCannotBeMadeFromTheSelectedElements;

    public PFNoValidElementsException() : base(GetMessage())
    {
        Context.Current.LogFile.AppendLine(GetMessage());
    }

    public PFNoValidElementsException(string message) : base(message)
    {
    }

    public PFNoValidElementsException(string message, Exception inner) : base(message, inner)
    {
    }
}

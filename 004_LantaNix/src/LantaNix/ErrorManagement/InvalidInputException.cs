/*
 * Signals invalid starting conditions. Only the parameterless constructor uses the translated
 * default message and writes it to the current context's log file; the other constructors neither
 * log nor translate.
 */
using System;
using LantaNix.ErrorManagement.Translations;

namespace LantaNix.ErrorManagement;

public class InvalidInputException : ApplicationException
{
    private static string GetMessage()
        => ErrorManagementDict.StartingConditionsAreInvalidToRunTheProgram;

    public InvalidInputException() : base(GetMessage())
    {
        Context.Current.LogFile.AppendLine(GetMessage());
    }

    public InvalidInputException(string message) : base(message)
    {
    }

    public InvalidInputException(string message, Exception inner) : base(message, inner)
    {
    }
}

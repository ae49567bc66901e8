/*
 * Selection error raised when part of the selection already belongs to another assembly. It
 * derives from PFInvalidSelectionException, so handlers of that base type catch it too. Only the
 * parameterless constructor logs its translated message.
 */
using LantaNix.ErrorManagement.Translations;
using System;

namespace LantaNix.ErrorManagement;

public class PFElementsBelongToAssemblyException : PFInvalidSelectionException
{
    private static string GetMessage()
        => ErrorManagementDict.PartOfTheSelectionAlreadyBelongsToAnotherAssemblyPleaseChangeTheSelection;

    public PFElementsBelongToAssemblyException() : base(GetMessage())
    {
        Context.Current.LogFile.AppendLine(GetMessage());
    }

    public PFElementsBelongToAssemblyException(string message) : base(message)
    {
    }

    public PFElementsBelongToAssemblyException(string message, Exception inner) : base(message, inner)
    {
    }
}

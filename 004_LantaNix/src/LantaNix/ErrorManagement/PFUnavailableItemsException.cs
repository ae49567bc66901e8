/*
 * Selection error for items that seem to need design validation, such as an eccentricity check,
 * first. Only the parameterless constructor takes the translated message and appends it to
 * Context.Current.LogFile.
 */
using LantaNix.ErrorManagement.Translations;
using System;

namespace LantaNix.ErrorManagement;

public class PFUnavailableItemsException : PFInvalidSelectionException
{
    private static string GetMessage()
        => ErrorManagementDict.SpecifiedSelectionSeemToContainItemsThatRequireDesignValidationIECheckingEccentricity;

    public PFUnavailableItemsException() : base(GetMessage())
    {
        Context.Current.LogFile.AppendLine(GetMessage());
    }

    public PFUnavailableItemsException(string message) : base(message)
    {
    }

    public PFUnavailableItemsException(string message, Exception inner) : base(message, inner)
    {
    }
}

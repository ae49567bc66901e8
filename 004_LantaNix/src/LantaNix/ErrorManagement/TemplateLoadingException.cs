/*
 * Reports that the template file could not be loaded into the project. Only the parameterless
 * constructor uses the translated message and appends it to the context log; the others do not
 * log.
 */
using LantaNix.ErrorManagement.Translations;
using System;

namespace LantaNix.ErrorManagement;

public class TemplateLoadingException : ApplicationException
{
    private static string GetMessage()
        => ErrorManagementDict.UnableToLoadTemplateFileToTheProject;

    public TemplateLoadingException() : base(GetMessage())
    {
        Context.Current.LogFile.AppendLine(GetMessage());
    }

    public TemplateLoadingException(string message) : base(message)
    {
    }

    public TemplateLoadingException(string message, Exception inner) : base(message, inner)
    {
    }
}

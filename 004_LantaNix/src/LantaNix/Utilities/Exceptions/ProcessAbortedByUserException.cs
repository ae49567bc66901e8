/*
 * Exception for a process the user stopped. With no arguments it carries a fixed default message;
 * otherwise it passes the given message and inner exception on to ApplicationException.
 */
using System;

namespace LantaNix.Utilities.Exceptions;

public class ProcessAbortedByUserException : ApplicationException
{
    private static string GetMessage()
    {
        return "Process aborted by user.";
    }

    public ProcessAbortedByUserException() : base(GetMessage())
    {
    }

    public ProcessAbortedByUserException(string message) : base(message)
    {
    }

    public ProcessAbortedByUserException(string message, Exception inner) : base(message, inner)
    {
    }
}

/*
 * Common base for the selection errors, so one catch can handle them all. Unlike its subclasses,
 * its parameterless constructor has no default message and writes nothing to the log.
 */
using System;

namespace LantaNix.ErrorManagement;

public class PFInvalidSelectionException : ApplicationException
{
    public PFInvalidSelectionException()
    {
    }

    public PFInvalidSelectionException(string message) : base(message)
    {
    }

    public PFInvalidSelectionException(string message, Exception inner) : base(message, inner)
    {
    }
}

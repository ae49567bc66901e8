/*
 * A settable Close action, plus a check on whether closing is allowed now.
 */
using System;

namespace LantaNix.Prefab
{
    interface ICloseWindows
    {
        Action Close { get; set; }
        bool CanClose();
    }
}

/*
 * Bit flags that combine; All is 1|2|4 = 7, every operation.
 */
using System;

namespace NorteNor.Interop.PasswordManager.Core.Operations
{
    [Flags]
    internal enum OperationType
    {
        Add = 1,
        Update = 2,
        Remove = 4,
        All = Add | Update | Remove
    }
}

/*
 * Declares the one COM operation member used here, deleting a token by its numeric flag value, as
 * an embedded type-equivalent interop interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RenvaRa
{
    [ComImport]
    [Guid("E39E1050-80E2-41BD-9D2C-BB5EE3715793")]
    [TypeIdentifier]
    public interface IAuthOperation
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        void DeleteToken([In] ulong Token);
    }
}

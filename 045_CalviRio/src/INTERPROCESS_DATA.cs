/*
 * Pairs a 16-byte class GUID with a 32-bit action code, 20 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace CalviRio
{
    [ComVisible(false)]
    public struct INTERPROCESS_DATA
    {
        public Guid classId; // 16 bytes
        [MarshalAs(UnmanagedType.U4)]
        public uint uAction;
    }
}

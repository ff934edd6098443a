using System;
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo
{
    /// <summary>
    /// Win32 LUID. A class, so Marshal.PtrToStructure can fill a boxed instance in place.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(false)]
    public class LUID
    {
        public uint LowPart;
        public int HighPart;
    }

    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(false)]
    public struct LUID_AND_ATTRIBUTES
    {
        public LUID Luid;
        public uint Attributes;
    }

    /// <summary>
    /// Win32 TOKEN_PRIVILEGES: a count followed by that many LUID_AND_ATTRIBUTES.
    /// </summary>
    [ComVisible(false)]
    public class TOKEN_PRIVILEGES
    {
        public LUID_AND_ATTRIBUTES[] Privileges;

        public TOKEN_PRIVILEGES(int iCount)
        {
            Privileges = new LUID_AND_ATTRIBUTES[iCount];
        }

        /// <summary>
        /// A new HGlobal block in the native layout; the caller frees it with FreeHGlobal.
        /// </summary>
        public IntPtr UnmanagedData
        {
            get
            {
                IntPtr p = Marshal.AllocHGlobal(4 + Privileges.Length * 12);
                Marshal.WriteInt32(p, Privileges.Length);
                for (int i = 0; i < Privileges.Length; i++)
                {
                    LUID luid = Privileges[i].Luid ?? new LUID();
                    Marshal.WriteInt32(p, 4 + i * 12, (int)luid.LowPart);
                    Marshal.WriteInt32(p, 8 + i * 12, luid.HighPart);
                    Marshal.WriteInt32(p, 12 + i * 12, (int)Privileges[i].Attributes);
                }
                return p;
            }
        }
    }
}

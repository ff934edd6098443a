/*
 * Copies a SecureString into an ordinary managed string by marshaling it to unmanaged Unicode
 * memory, reading that memory back, then zeroing and freeing it.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace NorteNor.Interop.Core
{
    public static class Extensions
    {
        public static string ToUnicodeString(this SecureString secureString)
        {
            var unmanagedString = System.IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // Runs even when the read throws, so the plain-text buffer is cleared.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
    }
}

/*
 * Compares two SecureString values by content. After reference, null and length checks, it copies
 * both into unmanaged BSTRs. It then compares them one 16-bit character at a time and zeroes and
 * frees both buffers in finally, even when the loop returns early.
 */
using System.Runtime.InteropServices;

namespace System.Security
{
    /// <summary>
    /// Methods to work with <see cref="SecureString"/>.
    /// </summary>
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Компарирует <see cref="SecureString"/> с другой <see cref="SecureString"/>.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="secureString">String compared to current string.</param>
        /// <returns><see cref="bool"/> indicating equality of strings.</returns>
        public static bool IsEqualTo(this SecureString source, SecureString secureString)
        {
            // Covers both arguments being null as well as the same instance.
            if (ReferenceEquals(source, secureString))
            {
                return true;
            }
            if (source == null && secureString != null)
            {
                return false;
            }
            if (source != null && secureString == null)
            {
                return false;
            }
            // Both are non-null here, and unequal lengths rule out a match without copying either
            // string.
            if (source.Length != secureString.Length)
            {
                return false;
            }

            var valuePtr1 = IntPtr.Zero;
            var valuePtr2 = IntPtr.Zero;

            try
            {
                valuePtr1 = Marshal.SecureStringToBSTR(source);
                valuePtr2 = Marshal.SecureStringToBSTR(secureString);

                // Each BSTR character is two bytes, so the byte offset steps by 2; for Length 3 it
                // reads offsets 0, 2 and 4.
                for (int i = 0; i < source.Length * 2; i += 2)
                {
                    var value1 = Marshal.ReadInt16(valuePtr1, i);
                    var value2 = Marshal.ReadInt16(valuePtr2, i);

                    if (value1 != value2)
                    {
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                // The zero checks cover a conversion that threw before its pointer was assigned.
                if (valuePtr2 != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(valuePtr2);
                }
                if (valuePtr1 != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(valuePtr1);
                }
            }
        }
    }
}

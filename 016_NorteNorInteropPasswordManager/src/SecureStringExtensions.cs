using System;
using System.Runtime.InteropServices;
using System.Security;

namespace NorteNor.Interop.PasswordManager
{
	internal static class SecureStringExtensions
	{
		public static string ToUnicodeString(this SecureString secureString)
		{
			IntPtr unmanagedString = IntPtr.Zero;
			try
			{
				// The unmanaged copy is zeroed and freed in the finally block even when
				// marshalling fails; the returned managed string stays in memory.
				unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
				return Marshal.PtrToStringUni(unmanagedString);
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
			}
		}
	}
}

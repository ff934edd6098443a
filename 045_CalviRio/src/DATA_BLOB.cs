/*
 * Describes an unmanaged buffer: cbData bytes starting at pbData.
 */
using System;
using System.Runtime.InteropServices;

namespace AlleLio.GalraRo
{
	[ComVisible(false)]
	public struct DATA_BLOB
	{
		[MarshalAs(UnmanagedType.U4)]
		public int		cbData;
		public IntPtr	pbData;
	}
}

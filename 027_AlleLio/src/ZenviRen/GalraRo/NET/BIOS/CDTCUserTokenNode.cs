/*
 * Plain data record for one user token entry, with public fields for identity, old and new
 * authentication data, reader name and keyboard layout.
 */
using System.Security;

namespace ZenviRen.GalraRo.NET.BIOS
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class CDTCUserTokenNode
	{
		public string sTokenName;
		public string sUserName;
		public string sSID;
		public string sNTDomain;
		public string sOldAuthData;
		public string sNewAuthData;
		public string sNewAuthBase64Data;
		public byte[] abyAuthData;
		public string sJavaCardReaderName;
		public uint uKeyboardLayout;
	}
}

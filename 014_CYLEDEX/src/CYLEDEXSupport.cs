using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
namespace CYLEDEX
{
	/// <SUMMARY>
	/// Interface to manipulate the UserID class
	/// </SUMMARY>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IUserID : IIdentifiable
	{
		new Guid	ID	{ get; set; }
		new String	GetStringID();
		new Int32	SetStringID( String szID );
	}

	/// <SUMMARY>
	/// Interface to manipulate the WorkstationStorageDataID class
	/// </SUMMARY>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWorkstationStorageDataID : IStorageDataID, IIdentifiable
	{
		new Guid	ID	{ get; set; }
		new String	GetStringID();
		new Int32	SetStringID( String szID );
		new String	Name	{ get; set; }
	}

	/// <SUMMARY>
	/// Interface to manipulate the WorkstationEnumSpec class
	/// </SUMMARY>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWorkstationEnumSpec : IEnumSpec
	{
		WorkstationEnumSpec.SortColumnEnum	SortBy	{ get; set; }
		GroupID	EnumByGroup	{ get; set; }
	}

	/// <SUMMARY>
	/// Interface to read the WorkstationLockInfo class
	/// </SUMMARY>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWorkstationLockInfo
	{
		DateTime	LastChanged	{ get; set; }
		WorkstationLockStatus	LockStatus	{ get; set; }
		Int64	GetLastChanged();
	}

	/// <SUMMARY>
	/// Role a privileged (console) user connects in
	/// </SUMMARY>
	[DataContract]
	[ComVisible(true)]
	public enum ConnectionRole : int
	{
		[EnumMember]
		Administrator	= 0,
		[EnumMember]
		Delegate		= 1,
	}

	/// <SUMMARY>
	/// HRESULT values returned to COM scripts
	/// </SUMMARY>
	public enum HRESULT : int
	{
		S_OK	= 0,
	}

	/// <SUMMARY>
	/// Text to bytes and back for the data blobs
	/// </SUMMARY>
	public static class Encoders
	{
		public static byte[] GetBytes(String szData)
		{
			return System.Text.Encoding.UTF8.GetBytes(szData);
		}

		public static String GetString(byte[] Data)
		{
			return System.Text.Encoding.UTF8.GetString(Data);
		}
	}

	/// <SUMMARY>
	/// CRC-32 (IEEE 802.3) of a byte array
	/// </SUMMARY>
	public class CRC32
	{
		public UInt32 CrcValue { get; private set; }

		public byte[] ComputeHash(byte[] Data)
		{
			UInt32 crc = 0xFFFFFFFF;
			foreach (byte b in Data)
			{
				crc ^= b;
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			CrcValue = ~crc;
			return BitConverter.GetBytes(CrcValue);
		}
	}
}

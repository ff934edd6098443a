/*
 * Declares the IDispatch COM contract for data stored for a user: its identity, a hash, a byte
 * payload with string and Base64 accessor pairs, metadata and the owning user.
 */
using System;
using System.Runtime.InteropServices;
namespace CYLEDEX
{
	#region INTERFACE IUserStorageData
	/// <SUMMARY>
	/// Interface to manipulate the UserStorageData class
	/// </SUMMARY>
	[Guid("61A1BB22-D3FB-47f8-B418-46051E9C6430")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IUserStorageData : IStorageData,IStorageDataID,IIdentifiable,IHashed,IDataContainer
	{
		/// <summary>
		/// Members of the base interfaces are restated here because COM export does not carry
		/// base-interface members into a derived interface.
		/// </summary>
		Guid			ID	{ get; set; }
		String			Name	{ get; set; }
		String			Hash	{ get; set; }
		Byte[]			Data	{ get; set; }
		Int32			SetDataString( String szData );
		String			GetDataString();
		Int32			SetDataBase64( String szData );
		String			GetDataBase64();

		String			Description	{ get; set; }
		Int64			GetLastUpdated();
		Int32			Flag	{ get; set; }
		Int32			DataSize	{ get; set; }
		UserID			OwnerUserID	{ get; set; }
	}
	#endregion
}

/*
 * Identifies a user storage item to COM clients by Guid, by string form and by name.
 */
using System;
using System.Runtime.InteropServices;
namespace CYLEDEX
{
	#region INTERFACE IUserStorageDataID
	/// <SUMMARY>
	/// Interface to manipulate the UserStorageDataID class
	/// </SUMMARY>
	[Guid("6A38E45F-66D5-4222-B776-ED40350931C7")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IUserStorageDataID : IStorageDataID,IIdentifiable
	{
		/// <summary>
		/// Restated from the base interfaces, which COM export does not flatten.
		/// </summary>
		Guid			ID	{ get; set; }
		String			GetStringID();
		Int32			SetStringID( String szID );
		String			Name	{ get; set; }
	}
	#endregion
}

/*
 * Declares the IDispatch COM contract for data stored for a workstation; its members match
 * IUserStorageData except that the owner is a WorkstationID.
 */
using System;
using System.Runtime.InteropServices;
namespace CYLEDEX
{
	#region INTERFACE IWorkstationStorageData
	/// <SUMMARY>
	/// Interface to manipulate the WorkstationStorageData class
	/// </SUMMARY>
	[Guid("386CC4B9-11EF-4bc3-B771-35A820D447E0")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IWorkstationStorageData : IStorageData,IStorageDataID,IIdentifiable,IHashed,IDataContainer
	{
		/// <summary>
		/// Members inherited from the listed bases are declared again so that COM clients bound to
		/// this interface can reach them.
		/// </summary>
		Guid				ID	{ get; set; }
		String				Name	{ get; set; }
		String				Hash	{ get; set; }
		Byte[]				Data	{ get; set; }
		Int32				SetDataString( String szData );
		String				GetDataString();
		Int32				SetDataBase64( String szData );
		String				GetDataBase64();

		String				Description	{ get; set; }
		Int64				GetLastUpdated();
		Int32				Flag	{ get; set; }
		Int32				DataSize	{ get; set; }
		WorkstationID			OwnerWSID	{ get; set; }
	}
	#endregion
}

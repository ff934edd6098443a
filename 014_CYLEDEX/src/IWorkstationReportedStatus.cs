/*
 * Declares the IDispatch COM contract for a status that a workstation reports: its identity, a
 * settable HResult, a last-update time and a read-only comment.
 */
using System;
using System.Runtime.InteropServices;
namespace CYLEDEX
{
	#region INTERFACE IWorkstationReportedStatus
	/// <SUMMARY>
	/// Interface to manipulate the WorkstationReportedStatus class
	/// </SUMMARY>
	[Guid("5B81C703-117B-4bc2-B882-B0C1EF457D69")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface IWorkstationReportedStatus : IStatusContainer,IWorkstationID,IIdentifiable
	{
		Guid	ID	{ get; set; }
		String	GetStringID();
		Int32	SetStringID( String szID );
		/// <summary>
		/// Held as Int32, the width of a COM HRESULT.
		/// </summary>
		Int32	HResult	{ get; set; }
		Int64	GetLastUpdated();
		String	Comment	{ get; }
	}
	#endregion
}
